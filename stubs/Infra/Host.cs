// Stand-in for what the Sylano VSN host sets up for every module: the process flags, the shared
// icons and the translations (a key is its own translation here).
using System.Drawing;

namespace Sylano.VSN.Infra
{
    public static class Helper
    {
        /// <summary>Set by the host when this process is the controlling one.</summary>
        public static bool PilotProcess { get; set; }

        /// <summary>Set by the host when this process renders walls.</summary>
        public static bool UnitProcess { get; set; }
    }

    public static class Icons
    {
        public static Bitmap Device { get; } = new Bitmap(32, 32);
        public static Bitmap Head { get; } = new Bitmap(32, 32);
    }
}

namespace Sylano.VSN.Infra.Localization
{
    public static class TranslateEngine
    {
        public static string GetString(string dictionary, string key) => key;
    }
}

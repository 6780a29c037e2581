using System.Drawing;

namespace Sylano.VSN.Cave.Properties
{
    /// <summary>
    /// The plugins' icons, embedded as Properties/NAME.png (blank placeholders until the art comes).
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap Calibration => Load("Calibration");
        internal static Bitmap DTrackManager => Load("DTrackManager");
        internal static Bitmap ProximityWarning => Load("ProximityWarning");
        internal static Bitmap VRPNManager => Load("VRPNManager");

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream("Sylano.VSN.Cave.Properties." + name + ".png"));
        }
    }
}

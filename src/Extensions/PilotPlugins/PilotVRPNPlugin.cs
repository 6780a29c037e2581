/*
 * Keeps a list of VRPN item configurations in a view model, edited only through the advanced view.
 * The settings section stores them as flat keys: a count, then one set of keys per item under an
 * "item.N." prefix. Loading clears the list and rebuilds it in index order. Saving writes the
 * count and the items back under the same keys. Startup and shutdown do no work.
 */
using System.Drawing;
using System.Linq;
using Sylano.Math3D;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Properties;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.View;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Infra.Service;

namespace Sylano.VSN.Cave.Extensions.PilotPlugins
{
    internal class PilotVRPNPlugin : IPilotGeneralPlugin, IPilotPlugin, IPilotUISupplier
    {
        #region IPilotGeneralPlugin Members

        /// <summary>
        /// Each per-item key is appended to the item prefix, for example "item.2.name"; only
        /// Key_Count stands alone.
        /// </summary>
        private const string Key_Count = "count";
        private const string Key_Name = "name";
        private const string Key_TrackerServer = "trackerServer";
        private const string Key_TrackerSensor = "trackerSensor";
        private const string Key_TrackerOrientation = "trackerOrientation";
        private const string Key_TrackerHorizon = "trackerHorizon";
        private const string Key_AnalogServer = "analogServer";
        private const string Key_ButtonServer = "buttonServer";
        private const string Key_PosAdjust = "posAdjust";
        private const string Key_OrAdjust = "orAdjust";
        private const string Key_Average = "averager";

        public string Name => "VRPN Manager";

        private PilotVRPNVM _viewModel = new PilotVRPNVM();

        public void LoadSettings(ISettingsSection section)
        {
            // Cleared first so loading replaces the current list instead of appending to it.
            _viewModel.Clear();
            // A missing count loads zero items.
            int count = section.GetValue(Key_Count, 0);
            for (int index = 0; index < count; index++)
            {
                string key = $"item.{index}.";
                // Missing keys fall back to empty name and tracker server, sensor 0, orientation 0
                // (Y_UP), identity horizon, null analog and button servers, zero adjustments and
                // averager 0.
                VRPNItemConfig item = new VRPNItemConfig()
                {
                    Name = section.GetValue(key + Key_Name, string.Empty),
                    TrackerServer = section.GetValue(key + Key_TrackerServer, string.Empty),
                    TrackerSensor = section.GetValue(key + Key_TrackerSensor, 0),
                    TrackerOrientation = (TrackedItemOrientation)section.GetValue(key + Key_TrackerOrientation, 0),
                    TrackerHorizon = section.GetMatrix4(key + Key_TrackerHorizon, Matrix4.Identity),
                    AnalogServer = section.GetValue<string>(key + Key_AnalogServer, null),
                    ButtonServer = section.GetValue<string>(key + Key_ButtonServer, null),
                    PositionAdjust = section.GetVector3(key + Key_PosAdjust, Vector3.Zero),
                    OrientationAdjust = section.GetVector2(key + Key_OrAdjust, Vector2.Zero),
                    AverageItems = section.GetValue(key + Key_Average, 0)
                };
                _viewModel.AddItem(item);
            }
        }

        public void SaveSettings(ISettingsSection section)
        {
            // Cast requires every entry in Items to be a PilotVRPNItemVM. The query is lazy, so it
            // is enumerated once by Count and again by the loop.
            var configList = _viewModel.Items.Cast<PilotVRPNItemVM>().Select(item => item.Model);
            // The count is written so LoadSettings knows how many prefixes to read.
            section.SetValue(Key_Count, configList.Count());
            int index = 0;
            foreach (var item in configList)
            {
                // Post-increment numbers items from 0, the same numbering LoadSettings reads.
                string key = $"item.{index++}.";
                section.SetValue(key + Key_Name, item.Name);
                section.SetValue(key + Key_TrackerServer, item.TrackerServer);
                section.SetValue(key + Key_TrackerSensor, item.TrackerSensor);
                // Saved as its int value to match the cast on load.
                section.SetValue(key + Key_TrackerOrientation, (int)item.TrackerOrientation);
                section.SetMatrix4(key + Key_TrackerHorizon, item.TrackerHorizon);
                section.SetValue(key + Key_AnalogServer, item.AnalogServer);
                section.SetValue(key + Key_ButtonServer, item.ButtonServer);
                section.SetVector3(key + Key_PosAdjust, item.PositionAdjust);
                section.SetVector2(key + Key_OrAdjust, item.OrientationAdjust);
                section.SetValue(key + Key_Average, item.AverageItems);
            }
        }

        #endregion

        #region IPilotUISupplier Members

        public string DisplayName => TranslateEngine.GetString("VSNCave", "STR_PilotVRPNPlugin");

        public Bitmap DisplayIcon => Resources.VRPNManager;

        public PluginCategory Category => PluginCategory.Standard;

        /// <summary>
        /// No quick view is offered for this plugin.
        /// </summary>
        public object QuickConfigView => null;

        public object AdvancedConfigView => new VRPNAdvancedView() { DataContext = _viewModel };

        public void ViewClosed()
        {
            //none
        }

        #endregion

        #region IPilotPlugin members

        public void Startup()
        {
            // Noting to do on startup
        }

        public void Shutdown()
        {
            // Noting to do on shutdown
        }

        #endregion
    }
}

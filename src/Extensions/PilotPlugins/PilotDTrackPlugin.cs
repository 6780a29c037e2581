/*
 * Keeps DTrack tracking settings in a flat settings section and shows them in an advanced view
 * bound to one view model. LoadSettings rebuilds the view model's items from keys
 * "item.{i}.<field>", for i from 0 up to the stored count, and SaveSettings writes the port, count
 * and items in the same layout. Startup, Shutdown and ViewClosed do nothing.
 */
using Sylano.Math3D;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Cave.Model;
using System.Linq;
using System.Windows;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Infra.Service;
using System;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Cave.View;

namespace Sylano.VSN.Cave.Extensions.PilotPlugins
{
    /// <summary>
    /// Plugin for managing the DTrack devices.
    /// </summary>
    /// <seealso cref="Sylano.VSN.Infra.Interfaces.Extension.IPilotPlugin" />
    class PilotDTrackPlugin : IPilotGeneralPlugin, IPilotUISupplier
    {
        /// <summary>
        /// The single view model holds the port and the items, and both settings methods and the
        /// advanced view share it.
        /// </summary>
        private PilotDTrackVM _viewModel = new PilotDTrackVM();

        #region IPilotPlugin

        public string Name { get { return "DTrack Manager"; } }

        /// <summary>
        /// The count and port keys sit at the top of the section, while the remaining keys are
        /// per-item suffixes placed after a prefix.
        /// </summary>
        const string Key_Count = "count";

        const string Key_Index = "index";
        const string Key_Name = "name";
        const string Key_Port = "port";

        const string Key_TrackerOrientation = "trackerOrientation";
        const string Key_Type = "type";
        const string Key_PosAdjust = "posAdjust";
        const string Key_OrAdjust = "orAdjust";
        const string Key_Average = "averager";

        /// <summary>
        /// Load plugin-specific configuration.
        /// </summary>
        /// <param name="section">The section where to load parameters</param>
        public void LoadSettings(ISettingsSection section)
        {
            // Clearing first means a load replaces the current items instead of adding to them.
            _viewModel.Clear();

            // Missing keys fall back to defaults: a count of 0 loads no items, and the port
            // becomes 5000.
            var count = section.GetValue(Key_Count, 0);
            _viewModel.Port = section.GetValue(Key_Port, 5000);

            for (int i = 0; i < count; i++)
            {
                // For example, item 2's name is read from "item.2.name".
                var prefix = string.Format("item.{0}.", i);
                // Enum fields are stored as int and cast back, defaulting to Y_UP and Body when
                // missing. Vectors default to zero.
                var item = new DTrackItemConfig()
                {
                    Name = section.GetValue(prefix + Key_Name, string.Empty),
                    Index = section.GetValue(prefix + Key_Index, 0),
                    TrackerOrientation = (TrackedItemOrientation)section.GetValue(prefix + Key_TrackerOrientation, (int)TrackedItemOrientation.Y_UP),
                    Type = (Types)section.GetValue(prefix + Key_Type, (int)Types.Body),
                    PositionAdjust = section.GetVector3(prefix + Key_PosAdjust, Vector3.Zero),
                    OrientationAdjust = section.GetVector2(prefix + Key_OrAdjust, Vector2.Zero),
                    AverageItems = section.GetValue(prefix + Key_Average, 0)
                };
                _viewModel.AddItem(item);
            }
        }

        /// <summary>
        /// Save plugin-specific configuration.
        /// </summary>
        /// <param name="section">The section where to store parameters</param>
        public void SaveSettings(ISettingsSection section)
        {
            section.SetValue(Key_Port, _viewModel.Port);

            // data is a lazy query, so Count() and the foreach below each walk Items, in the same
            // order.
            var data = _viewModel.Items.Cast<PilotDTrackItemVM>().Select(item => item.Model);
            section.SetValue(Key_Count, data.Count());

            int count = 0;
            foreach (var item in data)
            {
                // count++ numbers the items from 0 in enumeration order, which matches the
                // prefixes LoadSettings reads.
                var prefix = string.Format("item.{0}.", count++);
                section.SetValue(prefix + Key_Name, item.Name);
                section.SetValue(prefix + Key_Index, item.Index);
                section.SetValue(prefix + Key_TrackerOrientation, (int)item.TrackerOrientation);
                section.SetValue(prefix + Key_Type, (int)item.Type);
                section.SetVector3(prefix + Key_PosAdjust, item.PositionAdjust);
                section.SetVector2(prefix + Key_OrAdjust, item.OrientationAdjust);
                section.SetValue(prefix + Key_Average, item.AverageItems);
            }
        }

        #endregion

        #region IPilotUISupplier

        public string DisplayName { get { return TranslateEngine.GetString("VSNCave", "STR_PilotDTrackPlugin"); } }
        public System.Drawing.Bitmap DisplayIcon { get { return Properties.Resources.DTrackManager; } }
        public PluginCategory Category { get { return PluginCategory.Device; } }
        public object QuickConfigView { get { return null; } }
        /// <summary>
        /// Each read creates a new advanced view bound to the shared view model; there is no quick
        /// view.
        /// </summary>
        public object AdvancedConfigView { get { return new View.DTrackAdvancedView() { DataContext = _viewModel }; } }
        public void ViewClosed() { }

        #endregion

        #region IExtension

        public void Startup() { }

        public void Shutdown() { }
        #endregion
    }

}

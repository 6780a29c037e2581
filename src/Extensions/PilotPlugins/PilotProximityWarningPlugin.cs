/*
 * Drives a proximity warning for the tracked head. While the view model is active, a 20 ms timer
 * finds the distance from a point near the head to the nearest window plane. It maps that distance
 * into a 0 to 1 value between the configured maximum and minimum distances. It then sends that
 * value with the configured colour to every window. The view model holds the settings, is saved
 * and loaded through the settings section, and is the DataContext of both configuration views, so
 * UI edits reach the next tick.
 */
using System;
using System.Windows.Controls;
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Cave.Packeting.ProximityWarning;
using Sylano.VSN.Cave.Properties;
using Sylano.VSN.Cave.View;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.ClassExtensions;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Application;
using Sylano.VSN.Infra.Interfaces.Communication;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Infra.Model;
using Sylano.VSN.Infra.Service;

using System.Drawing;
using System.Timers;
using Sylano.Math3D;
using Sylano.Math3D.Stereo;


namespace Sylano.VSN.Cave.Extensions.PilotPlugins
{
    internal class PilotProximityWarningPlugin : IPilotGeneralPlugin, IPilotPlugin, IPilotUISupplier
    {
        #region Private attributes

        /// <summary>
        /// Supplies the ConnectWindows flag and the head and window state read on each tick.
        /// </summary>
        private IAppCore Core { get; set; }
        private IPacketExchanger PacketExchanger { get; set; }

        private readonly ProximityWarningVM _viewModel = new ProximityWarningVM();
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so ticks can run while the
        /// UI is editing the view model.
        /// </summary>
        private readonly Timer _timer = new Timer(20);

        #endregion

        #region Constructor

        public PilotProximityWarningPlugin(IApplication application, IPacketExchanger packetExchanger)
        {
            Core = application.Core;
            PacketExchanger = packetExchanger;

            _timer.Elapsed += (s, e) => ComputeHeadWindowsDistances();

            // The timer runs only while the view model is active; Shutdown stops it and Startup
            // starts it again if the view model is still active.
            _viewModel.ActiveChanged += (s, e) =>
            {
                if (_viewModel.Active)
                    _timer.Start();
                else
                    _timer.Stop();
            };
        }

        #endregion

        #region IPilotGeneralPlugin methods

        public string Name => "Proximity warning";

        public void SaveSettings(ISettingsSection section)
        {
            _viewModel.ObjectToSettings(section);
        }

        public void LoadSettings(ISettingsSection section)
        {
            section.SettingsToObject(_viewModel);
        }

        #endregion

        #region IPilotPlugin methods

        public void Startup()
        {
            _timer.Enabled = _viewModel.Active;
        }

        public void Shutdown()
        {
            _timer.Stop();
        }

        #endregion

        #region IPilotUISupplier members

        public string DisplayName => TranslateEngine.GetString("VSNCave", "STR_ProximityWarningPlugin");

        public Bitmap DisplayIcon => Resources.ProximityWarning;

        public PluginCategory Category => PluginCategory.Standard;

        /// <summary>
        /// Each read builds a new view, and every view is bound to the one view model that the
        /// timer reads.
        /// </summary>
        public object QuickConfigView => new ProximityWarningQuickView() { DataContext = _viewModel };

        public object AdvancedConfigView => new ProximityWarningAdvancedView() { DataContext = _viewModel };

        public void ViewClosed()
        {
            //none
        }

        #endregion

        #region PilotPlugin methods

        private void ComputeHeadWindowsDistances()
        {
            // While windows are not connected the tick returns early and sends nothing, but the
            // timer keeps running.
            if (!Core.ConnectWindows)
                return;

            var infos = Core.State.Head;
            // The measured point is the head origin shifted 0.015 units along the head basis W
            // axis.
            Vector3 O = infos.HeadInShuttle.O + 0.015f * infos.HeadInShuttle.W;
            // Starts at float.MaxValue so the first window always lowers it; with no windows it
            // stays there, but the send loop below then has nothing to send to.
            float distance = float.MaxValue;

            foreach (Window window in Core.State.Windows)
            {
                WindowInShuttle windowBasis = new WindowInShuttle();
                windowBasis.Init(window.BottomLeftCorner, window.WidthVector, window.HeightVector);

                // Each window's plane uses the W axis and origin of a basis built from its
                // bottom-left corner and its width and height vectors.
                Plane plane = new Plane(windowBasis.Basis.W, windowBasis.Basis.O);
                float dist = plane.DistanceTo(O);
                distance = Math.Min(distance, dist);
            }
            // A negative minimum is clamped to zero, so it maps like a head touching the plane.
            distance = Math.Max(0f, distance);

            // The distance is mapped linearly and clamped, then inverted: with MinDistance 0.2 and
            // MaxDistance 1.0, a distance of 0.6 gives (0.6-1.0)/(0.2-1.0)=0.5 and a value of 0.5.
            // A distance of 1.0 or more gives 1, and 0.2 or less gives 0.
            var normalized = 1f - Math.Max(0f, Math.Min(1f, (distance - _viewModel.MaxDistance) / (_viewModel.MinDistance - _viewModel.MaxDistance)));
            foreach(var window in Core.State.Windows)
            {
                // Every window gets its own packet carrying the same value and colour.
                PacketExchanger.SendPacketToWindow(window, new PacketApply()
                {
                    color = _viewModel.ColorValue.ToRaw(),
                    value = normalized
                });
            }
        }
        #endregion
    }
}

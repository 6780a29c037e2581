/*
 * Registers the cave's pilot-side tracking and plugin types, but only when Helper.PilotProcess is
 * true; otherwise the module registers nothing, and its initialization step is empty. The tracking
 * backends come in two groups, VRPN and DTrack, and each group registers a preload, a head
 * manipulator and a device manipulator under one shared name. Each pilot plugin class is then
 * registered against three plugin interfaces under its own name, so a lookup by that name through
 * any of those interfaces resolves to the same class.
 */
using Sylano.VSN.Cave.Extensions.PilotPlugins;
using Sylano.VSN.Cave.Manipulators;
using Sylano.VSN.Infra;
using Sylano.VSN.Infra.ClassExtensions;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Prism.Ioc;
using Prism.Modularity;

namespace Sylano.VSN.Cave.Modules
{
    public class CavePilotModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // This guard comes before any registration, so a process where the flag is false gets
            // none of these types.
            if (!Helper.PilotProcess)
                return;

            // This name ties the three VRPN manipulator registrations together and is kept
            // separate from the VRPNManager plugin name below.
            var geometryPluginName = "VRPN";
            containerRegistry.RegisterNamedSingleton<IManipulatorsPreload, VRPNManipulatorsPreload>(geometryPluginName);
            containerRegistry.RegisterNamedSingleton<IHeadManipulator, VRPNHeadManipulator>(geometryPluginName);
            containerRegistry.RegisterNamedSingleton<IDeviceManipulator, VRPNDeviceManipulator>(geometryPluginName);

            var vrpnManagerPluginName = "VRPNManager";
            containerRegistry.RegisterNamedSingleton<IPilotPlugin, PilotVRPNPlugin>(vrpnManagerPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotGeneralPlugin, PilotVRPNPlugin>(vrpnManagerPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotUISupplier, PilotVRPNPlugin>(vrpnManagerPluginName);

            var dtrackPluginName = "DTrack";
            containerRegistry.RegisterNamedSingleton<IManipulatorsPreload, DTrackManipulatorsPreload>(dtrackPluginName);
            containerRegistry.RegisterNamedSingleton<IHeadManipulator, DTrackHeadManipulator>(dtrackPluginName);
            containerRegistry.RegisterNamedSingleton<IDeviceManipulator, DTrackDeviceManipulator>(dtrackPluginName);

            var dtrackManagerPluginName = "DTrackManager";
            containerRegistry.RegisterNamedSingleton<IPilotPlugin, PilotDTrackPlugin>(dtrackManagerPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotGeneralPlugin, PilotDTrackPlugin>(dtrackManagerPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotUISupplier, PilotDTrackPlugin>(dtrackManagerPluginName);

            // The name Calibration is also the one CaveUnitModule uses for its warp plugin.
            var warpingPluginName = "Calibration";
            containerRegistry.RegisterNamedSingleton<IPilotPlugin, PilotCalibrationPlugin>(warpingPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotGeneralPlugin, PilotCalibrationPlugin>(warpingPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotUISupplier, PilotCalibrationPlugin>(warpingPluginName);

            var proximityWarningPluginName = "ProximityWarning";
            containerRegistry.RegisterNamedSingleton<IPilotPlugin, PilotProximityWarningPlugin>(proximityWarningPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotGeneralPlugin, PilotProximityWarningPlugin>(proximityWarningPluginName);
            containerRegistry.RegisterNamedSingleton<IPilotUISupplier, PilotProximityWarningPlugin>(proximityWarningPluginName);
        }
    }
}

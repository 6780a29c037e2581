/*
 * Registers the unit-side render plugins for calibration warping and proximity warning, only when
 * Helper.UnitProcess is true. Each class is registered as both IRenderPlugin and IUnitRenderPlugin
 * under one name, and those names match the ones the pilot module uses for its counterpart
 * plugins.
 */
using Sylano.VSN.Cave.Extensions.UnitPlugins;
using Sylano.VSN.Infra;
using Sylano.VSN.Infra.ClassExtensions;
using Sylano.VSN.Infra.Interfaces.Extension;
using Prism.Ioc;
using Prism.Modularity;

namespace Sylano.VSN.Cave.Modules
{
    public class CaveUnitModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Without the flag, the module contributes no types at all.
            if (!Helper.UnitProcess)
                return;

            var warpingPluginName = "Calibration";
            containerRegistry.RegisterNamedSingleton<IRenderPlugin, UnitCalibrationWarpPlugin>(warpingPluginName);
            containerRegistry.RegisterNamedSingleton<IUnitRenderPlugin, UnitCalibrationWarpPlugin>(warpingPluginName);

            var proximityWarningPluginName = "ProximityWarning";
            containerRegistry.RegisterNamedSingleton<IRenderPlugin, UnitProximityWarningPlugin>(proximityWarningPluginName);
            containerRegistry.RegisterNamedSingleton<IUnitRenderPlugin, UnitProximityWarningPlugin>(proximityWarningPluginName);
        }
    }
}

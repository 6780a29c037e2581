/*
 * Registers the warping and apply packet types with the packet exchanger once the container is
 * ready.
 */
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Cave.Packeting.ProximityWarning;
using Sylano.VSN.Infra.Interfaces.Communication;
using Prism.Ioc;
using Prism.Modularity;

namespace Sylano.VSN.Cave.Modules
{
    public class CaveCommonModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The exchanger is resolved in OnInitialized because Prism calls it only after every
            // module's RegisterTypes has run.
            var packetExchanger = containerProvider.Resolve<IPacketExchanger>();
            packetExchanger.RegisterPacket<PacketWarping>();
            packetExchanger.RegisterPacket<PacketApply>();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}

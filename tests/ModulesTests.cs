/*
 * Builds a Host for each pairing of the pilot and unit process flags, then checks by name in the
 * container which plugins and manipulators the three cave modules registered. A name that should
 * be absent must make Resolve throw. Host sets static process flags, so this runs inside the Host
 * collection.
 */
using Prism.Unity;
using Sylano.VSN.Cave.Modules;
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Cave.Packeting.ProximityWarning;
using Sylano.VSN.Infra;
using Sylano.VSN.Infra.Interfaces.Application;
using Sylano.VSN.Infra.Interfaces.Communication;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Sylano.VSN.Infra.Model;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    [Collection("Host")]
    public class ModulesTests
    {
        [Fact]
        public void EachModuleRegistersItsPluginsForItsOwnProcess()
        {
            // Pilot only: the pilot plugins and both kinds of manipulator resolve, while the unit
            // render plugin does not.
            var host = new Host(pilot: true, unit: false);
            Assert.Equal("Calibration manager", host.Container.Resolve<IPilotPlugin>("Calibration").Name);
            Assert.Equal("Proximity warning", host.Container.Resolve<IPilotGeneralPlugin>("ProximityWarning").Name);
            Assert.Equal("VRPN Head Manipulator", host.Container.Resolve<IHeadManipulator>("VRPN").Name);
            Assert.Equal("DTrack Interaction Manipulator", host.Container.Resolve<IDeviceManipulator>("DTrack").Name);
            Assert.Equal("DTrack Head Manipulator", host.Container.Resolve<IHeadManipulator>("DTrack").Name);
            Assert.ThrowsAny<System.Exception>(() => host.Container.Resolve<IUnitRenderPlugin>("Calibration"));

            // Unit only: the unit render plugin resolves and the pilot plugin does not.
            host = new Host(pilot: false, unit: true);
            Assert.NotNull(host.Container.Resolve<IUnitRenderPlugin>("ProximityWarning"));
            Assert.ThrowsAny<System.Exception>(() => host.Container.Resolve<IPilotPlugin>("Calibration"));

            // With neither flag set, nothing process-specific resolves, yet the common module's
            // packets can still be sent.
            host = new Host(pilot: false, unit: false);
            Assert.ThrowsAny<System.Exception>(() => host.Container.Resolve<IUnitRenderPlugin>("Calibration"));
            Assert.ThrowsAny<System.Exception>(() => host.Container.Resolve<IHeadManipulator>("VRPN"));

            // The common module registers both packets, so sending them succeeds.
            var window = new Window(1920, 1080);
            // There is no assertion; sending must simply not throw.
            host.Exchanger.SendPacketToWindow(window, new PacketWarping());
            host.Exchanger.SendPacketToWindow(window, new PacketApply());
        }
    }
}

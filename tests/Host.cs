using Prism.Modularity;
using Prism.Unity;
using Sylano.Math3D;
using Sylano.VSN.Cave.Modules;
using Sylano.VSN.Infra;
using Sylano.VSN.Infra.Interfaces.Application;
using Sylano.VSN.Infra.Interfaces.Communication;
using Sylano.VSN.Infra.Model;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    /// <summary>
    /// The host's part, as the example plays it: a three-wall CAVE of 1920x1080 walls, the modules
    /// run through a container. Tests that set the process flags or the trackers run one at a time.
    /// </summary>
    internal class Host
    {
        public Application Application { get; } = new Application();
        public PacketExchanger Exchanger { get; } = new PacketExchanger();
        public UnityContainerExtension Container { get; } = new UnityContainerExtension();

        public Host(bool pilot = true, bool unit = true)
        {
            Helper.PilotProcess = pilot;
            Helper.UnitProcess = unit;
            Application.State.Windows.Add(Wall(new Vector3(-1.5f, 0, -1.5f), new Vector3(3, 0, 0)));
            Application.State.Windows.Add(Wall(new Vector3(-1.5f, 0, 1.5f), new Vector3(0, 0, -3)));
            Application.State.Windows.Add(Wall(new Vector3(1.5f, 0, -1.5f), new Vector3(0, 0, 3)));

            Container.RegisterInstance<IApplication>(Application);
            Container.RegisterInstance<IPacketExchanger>(Exchanger);
            var modules = new IModule[] { new CaveCommonModule(), new CavePilotModule(), new CaveUnitModule() };
            foreach (var module in modules)
                module.RegisterTypes(Container);
            foreach (var module in modules)
                module.OnInitialized(Container);
        }

        /// <summary>Equal to the thousandth, as Vector3 prints.</summary>
        public static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.ToString(), actual.ToString());
        }

        private static Window Wall(Vector3 bottomLeft, Vector3 width)
        {
            return new Window(1920, 1080) { BottomLeftCorner = bottomLeft, WidthVector = width, HeightVector = new Vector3(0, 1.6875f, 0) };
        }
    }

    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }
}

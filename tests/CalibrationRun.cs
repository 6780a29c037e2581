using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Devices;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Rendering;
using Sylano.VSN.Infra.Model;
using Sylano.VSN.Infra.Packeting.Render;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    /// <summary>
    /// The calibration plugins as the host creates them, with a gamepad fed one status a tick: each
    /// handled tick ends with the overlay packet, so Feed waits for it.
    /// </summary>
    internal class CalibrationRun
    {
        private readonly CalibrationVM _viewModel;
        private int _packets;

        public Host Host { get; } = new Host();
        public Window[] Windows => Host.Application.State.Windows.ToArray();
        public IUnitRenderPlugin Unit { get; }
        public RecordingRenderer Renderer { get; } = new RecordingRenderer();
        public PacketWarping Last { get; private set; }
        public int WindowWarpings { get; private set; }

        public CalibrationRun()
        {
            Unit = Host.Container.Resolve<IUnitRenderPlugin>("Calibration");
            Unit.CompositerExtensions.Single().Init(Renderer);
            var plugin = Host.Container.Resolve<IPilotPlugin>("Calibration");
            _viewModel = (CalibrationVM)plugin.GetType().GetField("_viewModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);
            // Last, so a packet has reached the unit when Feed sees it.
            Host.Exchanger.RegisterReceiver(this);
        }

        public CalibrationWarpMode Mode => (CalibrationWarpMode)Last.mode;

        /// <summary>What the Warp button of the quick view runs.</summary>
        public void Warp() => _viewModel.WarpCommand.Execute(null);

        public void TakeWarping(PacketWarping packet)
        {
            Last = packet;
            Interlocked.Increment(ref _packets);
        }

        public void TakeWindowWarping(PacketWindowWarping packet) => WindowWarpings++;

        public void Feed(GamepadStatus status)
        {
            int before = _packets;
            GamepadDevice.Queue(status);
            Assert.True(SpinWait.SpinUntil(() => _packets > before, 2000), "the tick was not handled");
        }

        /// <summary>A button pressed on one tick, released on the next, when it counts.</summary>
        public void Click(Action<GamepadStatus> press)
        {
            var status = new GamepadStatus();
            press(status);
            Feed(status);
            Feed(new GamepadStatus());
        }

        public void Stick(float x, float y) => Feed(new GamepadStatus { LeftThumbX = x, LeftThumbY = y });

        public void Start()
        {
            GamepadDevice.Queue(new GamepadStatus { IsButtonStart = true });
            // The background is restored last of what a test sees.
            Assert.True(SpinWait.SpinUntil(() => Host.Application.AppliedRenderConfigurations.Count == 2, 2000), "calibration did not finish");
        }
    }
}

/*
 * Checks the proximity warning from both sides. The pilot plugin loads and saves settings and,
 * while active, sends PacketApply packets, which a receiver on the exchanger counts. The unit
 * plugin's single compositer extension draws into a recording renderer. Tests move the head in the
 * application state and poll Frame until the drawing catches up, since the pilot side works on
 * ticks of its own.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using Sylano.Math3D;
using Sylano.VSN.Cave.Packeting.ProximityWarning;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Rendering;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    [Collection("Host")]
    public class ProximityWarningTests
    {
        private readonly Host _host = new Host();
        private readonly IPilotPlugin _pilot;
        private readonly IUnitRenderPlugin _unit;
        private readonly RecordingRenderer _renderer = new RecordingRenderer();
        private readonly Receiver _sent = new Receiver();

        public ProximityWarningTests()
        {
            _pilot = _host.Container.Resolve<IPilotPlugin>("ProximityWarning");
            _unit = _host.Container.Resolve<IUnitRenderPlugin>("ProximityWarning");
            _unit.CompositerExtensions.Single().Init(_renderer);
            _host.Exchanger.RegisterReceiver(_sent);
        }

        private class Receiver
        {
            public int Count;

            /// <summary>
            /// Interlocked keeps the count right when Take runs on a thread other than the test's.
            /// </summary>
            public void Take(PacketApply packet) => Interlocked.Increment(ref Count);
        }

        /// <summary>
        /// Reads the plugin's private field by reflection, so renaming that field breaks these
        /// tests.
        /// </summary>
        private ProximityWarningVM ViewModel => (ProximityWarningVM)_pilot.GetType().GetField("_viewModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_pilot);

        /// <summary>Head at z, looking along -Z: it is measured 1.5 cm behind, along W.</summary>
        private void HeadAt(float z) => _host.Application.State.Head.HeadInShuttle = new Basis3(Vector3.XAxis, Vector3.YAxis, Vector3.ZAxis, new Vector3(0, 1.6f, z - 0.015f));

        /// <summary>
        /// Each call clears earlier draws, lets the unit plugin configure itself, then renders the
        /// first wall, the front wall at z = -1.5, and returns a copy of what was drawn.
        /// </summary>
        private Draw[] Frame()
        {
            _renderer.Draws.Clear();
            _unit.ConfigureRender();
            _unit.CompositerExtensions.Single().Render(_renderer, _host.Application.State.Windows[0].ScreenViewport);
            return _renderer.Draws.ToArray();
        }

        [Fact]
        public void AHeadNearAWallShowsTheGridOnEveryWall()
        {
            var section = new SettingsSection();
            section.SetVector3("color", new Vector3(1, 0, 0));
            HeadAt(-1.5f + 0.35f);          // 35 cm from the front wall: halfway from 55 to 15 cm
            _pilot.LoadSettings(section);

            Assert.True(SpinWait.SpinUntil(() => Frame().Length > 0, 2000));
            var draws = Frame();
            Assert.Equal(10, draws.Length);
            // The fade runs from 55 cm down to 15 cm, so at 35 cm alpha is (0.55 - 0.35) / (0.55 -
            // 0.15) = 0.5.
            var color = (Vector4)draws[0].Uniforms["color"];
            Assert.Equal(new Vector3(1, 0, 0), new Vector3(color.X, color.Y, color.Z));
            Assert.Equal(0.5f, color.W, 3);
            Assert.Equal(BlendState.StraightAlpha, draws[0].Parameters.BlendState);
            Assert.Equal(new Vector4(0.2f, 0, 0.2f, 1), draws[1].Uniforms["data"]);

            HeadAt(-1.5f + 0.05f);          // nearer than 15 cm: the full grid, and no more
            float Alpha() => ((Vector4)Frame()[0].Uniforms["color"]).W;
            // Alpha stops at 1 however near the head comes.
            Assert.True(SpinWait.SpinUntil(() => Alpha() > 0.9f, 2000));
            Assert.Equal(1f, Alpha(), 3);
            // Switched off so the plugin stops sending once the test ends.
            ViewModel.Active = false;
        }

        [Fact]
        public void SettingsLoadWithDefaultsAndSaveBackWithTheHexColor()
        {
            ViewModel.Active = false;
            _pilot.LoadSettings(new SettingsSection { Values = { ["active"] = false, ["minDistance"] = 0.8f } });
            // The section held no color, so the default comes out.
            Assert.Equal("#004CFF", ViewModel.Color);

            ViewModel.Color = "#FF8000";
            var saved = new SettingsSection();
            _pilot.SaveSettings(saved);
            // Saving writes the hex color back as a vector: green 80 is 128, which gives 128 /
            // 255.
            Assert.Equal(new Vector3(1, 128 / 255f, 0), saved.GetVector3("color", Vector3.Zero));
            Assert.Equal(0.8f, saved.GetValue("minDistance", 0f));
            // maxDistance, absent from the loaded section, saves at its default.
            Assert.Equal(0.15f, saved.GetValue("maxDistance", 0f));
            Assert.False(saved.GetValue("active", true));
        }

        [Fact]
        public void AFarHeadDrawsNothingAndActiveOffSendsNothing()
        {
            HeadAt(-1.5f + 0.2f);
            _pilot.LoadSettings(new SettingsSection());
            Assert.True(SpinWait.SpinUntil(() => Frame().Length > 0, 2000));
            // At the centre the head is 1.5 m from each wall, beyond the fade, so nothing is
            // drawn.
            HeadAt(0);
            Assert.True(SpinWait.SpinUntil(() => Frame().Length == 0, 2000));

            ViewModel.Active = false;
            int sent;
            // Waits until the count holds over 100 ms, so a send already under way is not taken
            // for a new one.
            do
            {
                sent = _sent.Count;
                Thread.Sleep(100);
            } while (_sent.Count != sent);  // a tick still running sends once more
            // Bringing the head near again neither sends nor draws while the warning is inactive.
            HeadAt(-1.5f + 0.2f);
            Thread.Sleep(100);
            Assert.Equal(sent, _sent.Count);
            Assert.Empty(Frame());
        }
    }
}

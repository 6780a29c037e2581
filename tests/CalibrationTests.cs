/*
 * Drives the calibration plugins through CalibrationRun, which feeds gamepad ticks that pick a
 * warp mode and move the corners of three walls, on a viewport that the expected numbers put at
 * 1920 by 1080. Each test starts calibration with Warp and ends it with Start, which waits until
 * the background configuration has been applied twice. The checks cover the corners the windows
 * hold, the outline that the unit draws and the warpings committed when calibration ends.
 */
using System.Linq;
using Sylano.Math3D;
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Infra.Packeting;
using Xunit;

namespace Sylano.VSN.Cave.Tests
{
    /// <summary>
    /// The xUnit collection makes these tests run one at a time with the rest of Host, since every
    /// run feeds the static GamepadDevice queue.
    /// </summary>
    [Collection("Host")]
    public class CalibrationTests
    {
        /// <summary>
        /// The two outline colours the draws are checked against: the first draw is Blue and the
        /// last is Yellow.
        /// </summary>
        private static readonly Vector3 Yellow = new Vector3(1, 1, 0.2f), Blue = new Vector3(0.2f, 0.2f, 1);

        [Fact]
        public void TheGamepadWarpsTheWallsAndTheUnitDrawsTheOutline()
        {
            var run = new CalibrationRun();
            // The gradient start is set before Warp, so after Start the last applied configuration
            // can be checked to hold it again.
            var background = run.Host.Application.WindowsRenderConfiguration;
            background.OverwriteBackgroundGradientStart = new Vector3(0.1f, 0.2f, 0.3f);

            run.Warp();
            // Warp sends one window warping per wall, three here, and Start sends three more,
            // which gives the 6 checked later.
            Assert.Equal(3, run.WindowWarpings);
            // While calibrating, the first applied configuration overrides the background with a
            // zero gradient start.
            Assert.True(run.Host.Application.AppliedRenderConfigurations[0].OverwriteBackgroundEnabled);
            Assert.Equal(Vector3.Zero, run.Host.Application.AppliedRenderConfigurations[0].OverwriteBackgroundGradientStart);

            run.Stick(1, 0);                                // Global: the left corners move, the right stay inside
            run.Click(s => s.IsButtonY = true);             // Top
            run.Click(s => s.IsDirectionalPadDown = true);  // one pixel down
            run.Click(s => s.IsButtonB = true);             // TopRight
            run.Stick(-1, -1);                              // five pixels left and down

            var window = run.Windows[0];
            // Traced from the viewport corners: the Global stick moves both left corners to x 5
            // while the right ones stay at 1920, Top with the pad brings both top corners to y 1,
            // and TopRight then goes from (1920, 1) to (1915, 6).
            Assert.Equal(new Vector2(5, 1), window.TopLeftWarping);
            Assert.Equal(new Vector2(1915, 6), window.TopRightWarping);
            Assert.Equal(new Vector2(5, 1080), window.BottomLeftWarping);
            Assert.Equal(new Vector2(1920, 1080), window.BottomRightWarping);

            run.Unit.ConfigureRender();
            run.Unit.CompositerExtensions.Single().Render(run.Renderer, window.ScreenViewport);
            var draws = run.Renderer.Draws;
            // Ten draws of the outline; the first carries the top-left and top-right corners, (5,
            // 1) and (1915, 6), divided by 1920 and 1080.
            Assert.Equal(10, draws.Count);
            Assert.Equal(new Vector4(5 / 1920f, 1 / 1080f, 1915 / 1920f, 6 / 1080f), draws[0].Uniforms["data"]);
            Assert.Equal(Blue, draws[0].Uniforms["color"]);
            Assert.Equal(Yellow, draws[9].Uniforms["color"]);
            var corner = (Vector4)draws[6].Uniforms["data"];
            // Draw 6 is centred in x on the top-right corner: the mean of its X and Z equals 1915
            // / 1920 to five decimals.
            Assert.Equal(1915 / 1920f, (corner.X + corner.Z) / 2, 5);

            run.Start();
            var committed = run.Host.Application.AppliedWarpings[window];
            Assert.Equal(1915, committed.topRight.x);
            Assert.Equal(6, committed.topRight.y);
            Assert.Equal(6, run.WindowWarpings);
            // After Start the last packet is inactive, and the unit then draws nothing at all.
            Assert.False(run.Last.active);
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), run.Host.Application.AppliedRenderConfigurations.Last().OverwriteBackgroundGradientStart);
            run.Renderer.Draws.Clear();
            run.Unit.ConfigureRender();
            run.Unit.CompositerExtensions.Single().Render(run.Renderer, window.ScreenViewport);
            Assert.Empty(run.Renderer.Draws);
        }

        [Fact]
        public void ButtonsMoveBetweenGlobalEdgeAndCornerModes()
        {
            var run = new CalibrationRun();
            run.Warp();
            (System.Action<Infra.Devices.GamepadStatus> press, CalibrationWarpMode mode)[] steps =
            {
                (s => s.IsButtonX = true, CalibrationWarpMode.Left),
                (s => s.IsButtonY = true, CalibrationWarpMode.TopLeft),
                (s => s.IsButtonB = true, CalibrationWarpMode.Top),
                (s => s.IsButtonA = true, CalibrationWarpMode.Global),
                (s => s.IsButtonA = true, CalibrationWarpMode.Bottom),
                (s => s.IsButtonB = true, CalibrationWarpMode.BottomRight),
                (s => s.IsButtonY = true, CalibrationWarpMode.Right),
                (s => s.IsButtonX = true, CalibrationWarpMode.Global),
                // With several buttons, left is checked last and wins.
                (s => { s.IsButtonY = true; s.IsButtonX = true; }, CalibrationWarpMode.Left),
            };
            // Each step starts from the mode the step before left, on a 3 by 3 grid with Global in
            // the middle: X moves left, B right, Y up and A down. So Left plus Y gives TopLeft,
            // TopLeft plus B gives Top, and Top plus A goes back to Global.
            foreach (var (press, mode) in steps)
            {
                run.Click(press);
                Assert.Equal(mode, run.Mode);
                // Every handled click sends a warping packet with current set.
                Assert.True(run.Last.current);
            }
            run.Start();
        }

        [Fact]
        public void MovesAreClampedToTheViewportAndToTheOppositeCorners()
        {
            var run = new CalibrationRun();
            var window = run.Windows[0];
            window.TopLeftWarping = new Vector2(100, 100);
            window.TopRightWarping = new Vector2(108, 100);
            window.BottomLeftWarping = new Vector2(100, 200);
            window.BottomRightWarping = new Vector2(112, 200);
            // The corners are set before Warp, so calibration starts from this narrow quad whose
            // right corners sit at x 108 and 112.
            run.Warp();

            run.Click(s => s.IsButtonX = true);     // Left: stops at the nearer right corner
            run.Stick(1, 0);
            run.Stick(1, 0);
            // Each full stick tick moves 5 pixels: 100 goes to 105, then 110 is held at 108, the
            // smaller x of the two right corners, for both left corners.
            Assert.Equal(new Vector2(108, 100), window.TopLeftWarping);
            Assert.Equal(new Vector2(108, 200), window.BottomLeftWarping);

            run.Click(s => s.IsButtonA = true);     // BottomLeft: may not rise above the top
            run.Stick(0, 30);
            // The stick asks for 150 pixels up, from y 200 to 50, and the corner stops at the
            // top's y of 100; the top-left corner does not move.
            Assert.Equal(new Vector2(108, 100), window.BottomLeftWarping);
            Assert.Equal(new Vector2(108, 100), window.TopLeftWarping);

            run.Click(s => s.IsButtonB = true);     // Bottom, then Global: the viewport stops the top
            run.Click(s => s.IsButtonY = true);
            run.Stick(0.5f, 40);
            // In x every corner moves 3, so 108 goes to 111 and 112 to 115; in y the stick asks
            // for 200 up, so the bottom-right goes from 200 to 0 while the top-left, starting at
            // 100, is held at 0.
            Assert.Equal(new Vector2(111, 0), window.TopLeftWarping);
            Assert.Equal(new Vector2(115, 0), window.BottomRightWarping);
            run.Start();
        }

        [Fact]
        public void ShouldersStopAtTheFirstAndLastWallAndBackResets()
        {
            var run = new CalibrationRun();
            run.Warp();
            run.Click(s => s.IsButtonY = true);
            run.Click(s => s.IsLeftShoulder = true);    // stays on the first wall, back to Global
            Assert.Equal(CalibrationWarpMode.Global, run.Mode);
            run.Stick(1, 0);
            for (int i = 0; i < 3; i++)
                run.Click(s => s.IsRightShoulder = true);
            // Back is held over two ticks, the first with the right shoulder as well; the third
            // wall was already the last, and the check on Windows[2] shows the reset.
            run.Feed(new Infra.Devices.GamepadStatus { IsButtonBack = true, IsRightShoulder = true });
            run.Feed(new Infra.Devices.GamepadStatus { IsButtonBack = true });
            run.Start();

            var committed = run.Host.Application.AppliedWarpings;
            Assert.Equal(5, committed[run.Windows[0]].topLeft.x);
            // The Global stick move reached only the first wall: its top-left x is 5, while the
            // second wall's is still 0.
            Assert.Equal(0, committed[run.Windows[1]].topLeft.x);
            var reset = committed[run.Windows[2]];
            // The reset corners sit a quarter of the viewport in from each side: 1920 / 4 = 480
            // and 1080 / 4 = 270, with 1440 and 810 as the far sides.
            Assert.Equal(new[] { 480f, 270f, 1440f, 270f, 480f, 810f, 1440f, 810f }, Flat(reset.topLeft, reset.topRight, reset.bottomLeft, reset.bottomRight));
        }

        /// <summary>
        /// Flattens the corners into x, y pairs so that all eight values are compared in one
        /// assertion.
        /// </summary>
        private static float[] Flat(params rawVector2[] corners) => corners.SelectMany(c => new[] { c.x, c.y }).ToArray();
    }
}

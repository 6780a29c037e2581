/*
 * Lets an operator adjust the four warp corners of each display window with a gamepad while the
 * windows show calibration feedback. The view model's WarpingStarted event runs
 * StartWindowsWarping, which snapshots the windows, saves and overrides the background settings,
 * sends every window a full-viewport render warp plus its current corners, and starts a 20 ms
 * timer. Each tick passes one polled gamepad state to HandleGamepadWarping, which uses
 * ApplySelect, ApplyMove and FixLastMove to edit the corners of _currentWindow in viewport pixels
 * and then sends them back as fractions. The Start button calls FinishWindowWarping, which commits
 * the corners, restores the background and stops the timer. _currentWindow, _warpMode and the
 * _previous* flags carry state from one tick to the next.
 */
using Sylano.Math3D;
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Cave.View;
using Sylano.VSN.Infra;
using Sylano.VSN.Infra.ClassExtensions;
using Sylano.VSN.Infra.Devices;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Application;
using Sylano.VSN.Infra.Interfaces.Communication;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Infra.Model;
using Sylano.VSN.Infra.Packeting.Render;
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;

namespace Sylano.VSN.Cave.Extensions.PilotPlugins
{
    /// <seealso cref="Sylano.VSN.Infra.Interfaces.Extension.IPilotPlugin" />
    class PilotCalibrationPlugin : IPilotGeneralPlugin, IPilotUISupplier
    {
        /// <summary>
        /// Copy of a window's four warp corners in viewport pixels, taken before editing begins.
        /// </summary>
        private struct WarpedWindow
        {
            public Vector2 topLeft, topRight;
            public Vector2 bottomLeft, bottomRight;
        }

        private IAppCore Core { get; set; }
        private IAppRenderer Renderer { get; set; }
        private IAppSetup Setup { get; set; }
        private IPacketExchanger PacketExchanger { get; set; }

        private GamepadDevice _gamepad = new GamepadDevice();
        private CalibrationVM _viewModel = new CalibrationVM();
        /// <summary>
        /// The 20 ms interval gives about 50 ticks per second, so each per-tick thumbstick step in
        /// HandleGamepadWarping is applied about 50 times a second.
        /// </summary>
        private Timer _timer = new Timer(20);
        /// <summary>
        /// Session copy of Core.State.Windows made by PrepareData; the shoulder buttons step
        /// through it by index, so its order is the order windows are visited in.
        /// </summary>
        private List<Infra.Model.Window> _windows = new List<Infra.Model.Window>();
        /// <summary>
        /// The window the gamepad edits; it stays null when the snapshot is empty.
        /// </summary>
        private Infra.Model.Window _currentWindow;
        /// <summary>
        /// Refilled at each session start with every window's corners, keyed by window.
        /// </summary>
        private Dictionary<Infra.Model.Window, WarpedWindow> _warpBackup = new Dictionary<Infra.Model.Window, WarpedWindow>();
        /// <summary>
        /// Background override settings saved by StartWindowsWarping and written back by
        /// FinishWindowWarping.
        /// </summary>
        private bool _backgroundOverwriteBackup;
        private Vector3 _backgroundStartBackup;
        private Vector3 _backgroundEndBackup;

        private CalibrationWarpMode _warpMode;

        /// <summary>
        /// Edge-detection memory for Toggle: each flag is true while its button was held on the
        /// previous tick, so one press gives one action, on release.
        /// </summary>
        bool _previousX, _previousY, _previousA, _previousB;
        bool _previousLeft, _previousRight, _previousUp, _previousDown;
        bool _previousLeftShoulder, _previousRightShoulder;

        public PilotCalibrationPlugin(IApplication application, IPacketExchanger packetExchanger)
        {
            Core = application.Core;
            Renderer = application.Renderer;
            Setup = application.Setup;
            PacketExchanger = packetExchanger;

            // This subscription is the only path in this class that starts an editing session.
            _viewModel.WarpingStarted += (s, e) => { StartWindowsWarping(); };
            // The elapsed handler drives all gamepad editing, one tick at a time; it acts only
            // between _timer.Start in StartWindowsWarping and _timer.Stop in FinishWindowWarping.
            _timer.Elapsed += (s, e) => { lock (_timer) if (_timer.Enabled) HandleGamepadWarping(_gamepad.Update()); };
        }

        #region IPilotPlugin

        public string Name { get { return "Calibration manager"; } }

        /// <summary>
        /// Load plugin-specific configuration.
        /// </summary>
        /// <param name="section">The section where to load parameters</param>
        public void LoadSettings(ISettingsSection section)
        {
        }

        /// <summary>
        /// Save plugin-specific configuration.
        /// </summary>
        /// <param name="section">The section where to store parameters</param>
        public void SaveSettings(ISettingsSection section)
        {
        }

        #endregion

        #region IPilotUISupplier

        public string DisplayName { get { return TranslateEngine.GetString("VSNCave", "STR_CalibrationPlugin"); } }
        public System.Drawing.Bitmap DisplayIcon { get { return Properties.Resources.Calibration; } }
        public PluginCategory Category { get { return PluginCategory.Device; } }
        /// <summary>
        /// Each read builds a new quick view, and every instance shares the single _viewModel.
        /// </summary>
        public object QuickConfigView { get { return new CalibrationQuickView() { DataContext = _viewModel }; } }
        public object AdvancedConfigView { get { return null; } }
        public void ViewClosed() { }

        #endregion

        #region IExtension

        public void Startup() { }

        public void Shutdown() { }

        #endregion

        #region Implementation details

        /// <summary>
        /// Refreshes the window snapshot and selects the first window, leaving _currentWindow null
        /// if there are none.
        /// </summary>
        private void PrepareData()
        {
            _currentWindow = null;
            _windows.Clear();

            // AddRange puts the references into _windows itself, so windows added to or removed
            // from Core.State later don't change this session's list.
            _windows.AddRange(Core.State.Windows.ToArray());
            if (_windows.Count > 0)
                _currentWindow = _windows[0];
        }

        /// <summary>
        /// The order matters: the data and packets are prepared first and the timer starts last, so
        /// no tick runs against a half-prepared session.
        /// </summary>
        private void StartWindowsWarping()
        {
            PrepareData();

            // The three background settings are saved before they are overwritten, so
            // FinishWindowWarping can put them back.
            _backgroundOverwriteBackup = Setup.WindowsRenderConfiguration.OverwriteBackgroundEnabled;
            _backgroundStartBackup = Setup.WindowsRenderConfiguration.OverwriteBackgroundGradientStart;
            _backgroundEndBackup = Setup.WindowsRenderConfiguration.OverwriteBackgroundGradientEnd;
            // For the whole session the background override is forced on, with both gradient ends
            // at Vector3.Zero, and applied at once.
            Setup.WindowsRenderConfiguration.OverwriteBackgroundEnabled = true;
            Setup.WindowsRenderConfiguration.OverwriteBackgroundGradientStart = Vector3.Zero;
            Setup.WindowsRenderConfiguration.OverwriteBackgroundGradientEnd = Vector3.Zero;
            Setup.ApplyWindowsRenderConfiguration();

            // Drops the backups of any earlier session before this loop refills them.
            _warpBackup.Clear();
            foreach (var window in _windows)
            {
                // Sends each window a render warp equal to its full viewport, e.g. 1920x1080 gives
                // (0,0), (1920,0), (0,1080), (1920,1080), so its output is not distorted while the
                // corners are edited.
                PacketExchanger.SendPacketToWindow(window, new Infra.Packeting.Render.PacketWindowWarping()
                {
                    topLeft = new Infra.Packeting.rawVector2() { x = 0, y = 0 },
                    topRight = new Infra.Packeting.rawVector2() { x = window.ScreenViewport.Width, y = 0 },
                    bottomLeft = new Infra.Packeting.rawVector2() { x = 0, y = window.ScreenViewport.Height },
                    bottomRight = new Infra.Packeting.rawVector2() { x = window.ScreenViewport.Width, y = window.ScreenViewport.Height }
                });

                // Sends the stored corners as viewport fractions, with mode Global and current set
                // only for the first window, which is the selected one.
                PacketExchanger.SendPacketToWindow(window, new PacketWarping()
                {
                    active = true,
                    current = window == _currentWindow,
                    mode = (int)CalibrationWarpMode.Global,
                    topLeft = Normalized(window.TopLeftWarping, window),
                    bottomLeft = Normalized(window.BottomLeftWarping, window),
                    topRight = Normalized(window.TopRightWarping, window),
                    bottomRight = Normalized(window.BottomRightWarping, window),
                });

                // Stores the corners from before editing, under the window as key.
                _warpBackup[window] = new WarpedWindow()
                {
                    topLeft = window.TopLeftWarping,
                    topRight = window.TopRightWarping,
                    bottomLeft = window.BottomLeftWarping,
                    bottomRight = window.BottomRightWarping,
                };
            }

            // Every session begins in Global mode, which matches the mode the packets above
            // carried.
            _warpMode = CalibrationWarpMode.Global;

            _gamepad.Init(0);
            _timer.Start();
        }

        /// <summary>
        /// Runs inside a timer tick when Start is pressed. For each window it commits the corners
        /// through Core.ApplyWindowWarpingInfo, turns PacketWarping off and sends the edited
        /// corners as the render warp. It then restores the background and stops the gamepad and
        /// the timer.
        /// </summary>
        private void FinishWindowWarping()
        {
            foreach (var window in _windows)
            {
                Core.ApplyWindowWarpingInfo(window);
                PacketExchanger.SendPacketToWindow(window, new PacketWarping()
                {
                    active = false
                });
                // These corners go out in pixels through ToRaw, not as the fractions that
                // Normalized gives the PacketWarping messages.
                PacketExchanger.SendPacketToWindow(window, new Infra.Packeting.Render.PacketWindowWarping()
                {
                    topLeft = window.TopLeftWarping.ToRaw(),
                    topRight = window.TopRightWarping.ToRaw(),
                    bottomLeft = window.BottomLeftWarping.ToRaw(),
                    bottomRight = window.BottomRightWarping.ToRaw(),
                });

            }

            // Puts back the background settings saved in StartWindowsWarping and applies them.
            Setup.WindowsRenderConfiguration.OverwriteBackgroundEnabled = _backgroundOverwriteBackup;
            Setup.WindowsRenderConfiguration.OverwriteBackgroundGradientStart = _backgroundStartBackup;
            Setup.WindowsRenderConfiguration.OverwriteBackgroundGradientEnd = _backgroundEndBackup;
            Setup.ApplyWindowsRenderConfiguration();

            _gamepad.Shutdown();
            // Stop is called while the tick still holds the timer lock, so any tick already
            // waiting on that lock then finds Enabled false and does nothing.
            _timer.Stop();
        }

        /// <summary>
        /// Reports a button release. A held value sets reference and returns false; a released
        /// value returns true only if reference was set, and clears it. For example, pressed,
        /// pressed, released, released gives false, false, true, false.
        /// </summary>
        private bool Toggle(bool value, ref bool reference)
        {
            if (value == false)
            {
                if (!reference)
                    return false;
                reference = false;
                return true;
            }
            else
            {
                reference = true;
                return false;
            }
        }

        /// <summary>
        /// Turns pixel corners into viewport fractions, e.g. (480, 270) in a 1920x1080 viewport
        /// becomes (0.25, 0.25).
        /// </summary>
        private Infra.Packeting.rawVector2 Normalized(Vector2 warpCoordinates, Infra.Model.Window window)
        {
            return new Infra.Packeting.rawVector2()
            {
                x = warpCoordinates.X / window.ScreenViewport.Width,
                y = warpCoordinates.Y / window.ScreenViewport.Height
            };
        }

        /// <summary>
        /// Computes a floating-point value, clamping it to the specified minimal value when it was under.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="min">The minimal value.</param>
        /// <returns>The value clamped to min if necessary.</returns>
        float ClampedIfUnder(float value, float min)
        {
            return value < min ? min : value;
        }

        /// <summary>
        /// Computes a floating-point value, clamping it to the specified maximal value when it was over.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="max">The maximal value.</param>
        /// <returns>The value clamped to max if necessary.</returns>
        float ClampedIfOver(float value, float max)
        {
            return value > max ? max : value;
        }

        /// <summary>
        /// Fixes the last warping move in order to respect the constraints :
        /// - Corners cannot go outside.
        /// - Corners cannot cross another corner of the same side.
        /// This function doesn't affect the other corners, depending of the current move type.
        /// </summary>
        void FixLastMove()
        {
            // Rounds each axis up to a whole pixel, e.g. (12.3, 7.0) becomes (13, 7).
            Vector2 ceiled(Vector2 source) => new Vector2((float)Math.Ceiling(source.X), (float)Math.Ceiling(source.Y));

            // The corners are read into locals, constrained, and written back together at the end.
            Vector2 moveLT = _currentWindow.TopLeftWarping;
            Vector2 moveRT = _currentWindow.TopRightWarping;
            Vector2 moveLB = _currentWindow.BottomLeftWarping;
            Vector2 moveRB = _currentWindow.BottomRightWarping;

            Vector2 size = new Vector2(_currentWindow.ScreenViewport.Width, _currentWindow.ScreenViewport.Height);

            // First, each corner is kept inside the viewport only on the sides it faces: left X at
            // 0 or more, right X at most the width, top Y at 0 or more, bottom Y at most the
            // height. For example, with width 1920 a top-right X of 1925 becomes 1920.
            moveLT.X = ClampedIfUnder(moveLT.X, 0);
            moveLB.X = ClampedIfUnder(moveLB.X, 0);
            moveRT.X = ClampedIfOver(moveRT.X, size.X);
            moveRB.X = ClampedIfOver(moveRB.X, size.X);

            moveLT.Y = ClampedIfUnder(moveLT.Y, 0);
            moveRT.Y = ClampedIfUnder(moveRT.Y, 0);
            moveLB.Y = ClampedIfOver(moveLB.Y, size.Y);
            moveRB.Y = ClampedIfOver(moveRB.Y, size.Y);

            // Edge modes then stop the moved side from crossing the opposite side. In Left mode
            // with right-corner X values of 1500 and 1480, both left X values are capped at 1480.
            // Global mode gets only the viewport clamps above.
            if (_warpMode == CalibrationWarpMode.Left)
            {
                float constraint = Math.Min(moveRT.X, moveRB.X);
                moveLT.X = ClampedIfOver(moveLT.X, constraint);
                moveLB.X = ClampedIfOver(moveLB.X, constraint);
            }
            if (_warpMode == CalibrationWarpMode.Right)
            {
                float constraint = Math.Max(moveLT.X, moveLB.X);
                moveRT.X = ClampedIfUnder(moveRT.X, constraint);
                moveRB.X = ClampedIfUnder(moveRB.X, constraint);
            }
            if (_warpMode == CalibrationWarpMode.Top)
            {
                float constraint = Math.Min(moveLB.Y, moveRB.Y);
                moveLT.Y = ClampedIfOver(moveLT.Y, constraint);
                moveRT.Y = ClampedIfOver(moveRT.Y, constraint);
            }
            if (_warpMode == CalibrationWarpMode.Bottom)
            {
                float constraint = Math.Max(moveLT.Y, moveRT.Y);
                moveLB.Y = ClampedIfUnder(moveLB.Y, constraint);
                moveRB.Y = ClampedIfUnder(moveRB.Y, constraint);
            }

            // Corner modes apply the same caps, on both axes, to the one moved corner only.
            if (_warpMode == CalibrationWarpMode.TopLeft)
            {
                float constraintX = Math.Min(moveRT.X, moveRB.X);
                float constraintY = Math.Min(moveLB.Y, moveRB.Y);
                moveLT.X = ClampedIfOver(moveLT.X, constraintX);
                moveLT.Y = ClampedIfOver(moveLT.Y, constraintY);
            }
            if (_warpMode == CalibrationWarpMode.TopRight)
            {
                float constraintX = Math.Max(moveLT.X, moveLB.X);
                float constraintY = Math.Min(moveLB.Y, moveRB.Y);
                moveRT.X = ClampedIfUnder(moveRT.X, constraintX);
                moveRT.Y = ClampedIfOver(moveRT.Y, constraintY);
            }
            if (_warpMode == CalibrationWarpMode.BottomLeft)
            {
                float constraintX = Math.Min(moveRT.X, moveRB.X);
                float constraintY = Math.Max(moveLT.Y, moveRT.Y);
                moveLB.X = ClampedIfOver(moveLB.X, constraintX);
                moveLB.Y = ClampedIfUnder(moveLB.Y, constraintY);
            }
            if (_warpMode == CalibrationWarpMode.BottomRight)
            {
                float constraintX = Math.Max(moveLT.X, moveLB.X);
                float constraintY = Math.Max(moveLT.Y, moveRT.Y);
                moveRB.X = ClampedIfUnder(moveRB.X, constraintX);
                moveRB.Y = ClampedIfUnder(moveRB.Y, constraintY);
            }

            // All four corners are written back rounded up, including any that ApplyMove left
            // unmoved.
            _currentWindow.TopLeftWarping = ceiled(moveLT);
            _currentWindow.TopRightWarping = ceiled(moveRT);
            _currentWindow.BottomLeftWarping = ceiled(moveLB);
            _currentWindow.BottomRightWarping = ceiled(moveRB);
        }

        /// <summary>
        /// Puts the current window's corners at the quarter and three-quarter points of its
        /// viewport, e.g. 1920x1080 gives (480,270), (1440,270), (480,810), (1440,810). FixLastMove
        /// isn't called here, and these points already lie inside the viewport in order. Other
        /// windows keep their corners.
        /// </summary>
        void ApplyReset()
        {
            float horizontal = _currentWindow.ScreenViewport.Width * 0.25f;
            float horizontal2 = horizontal * 3;
            float vertical = _currentWindow.ScreenViewport.Height * 0.25f;
            float vertical2 = vertical * 3;

            _currentWindow.TopLeftWarping = new Vector2(horizontal, vertical);
            _currentWindow.TopRightWarping = new Vector2(horizontal2, vertical);
            _currentWindow.BottomLeftWarping = new Vector2(horizontal, vertical2);
            _currentWindow.BottomRightWarping = new Vector2(horizontal2, vertical2);
        }

        /// <summary>
        /// Adds the pixel step to the corners the mode selects: all four in Global; the two corners
        /// of one side in edge modes, along the axis across that side only; one corner in corner
        /// modes. E.g. Top with dy -3 raises both top corners by 3 and ignores dx. FixLastMove then
        /// clamps and rounds.
        /// </summary>
        void ApplyMove(float dx, float dy)
        {
            switch (_warpMode)
            {
                case CalibrationWarpMode.Global:
                    _currentWindow.TopLeftWarping += new Vector2(dx, dy);
                    _currentWindow.TopRightWarping += new Vector2(dx, dy);
                    _currentWindow.BottomLeftWarping += new Vector2(dx, dy);
                    _currentWindow.BottomRightWarping += new Vector2(dx, dy);
                    break;
                case CalibrationWarpMode.Top:
                    _currentWindow.TopLeftWarping += new Vector2(0, dy);
                    _currentWindow.TopRightWarping += new Vector2(0, dy);
                    break;
                case CalibrationWarpMode.Left:
                    _currentWindow.TopLeftWarping += new Vector2(dx, 0);
                    _currentWindow.BottomLeftWarping += new Vector2(dx, 0);
                    break;
                case CalibrationWarpMode.Right:
                    _currentWindow.TopRightWarping += new Vector2(dx, 0);
                    _currentWindow.BottomRightWarping += new Vector2(dx, 0);
                    break;
                case CalibrationWarpMode.Bottom:
                    _currentWindow.BottomLeftWarping += new Vector2(0, dy);
                    _currentWindow.BottomRightWarping += new Vector2(0, dy);
                    break;
                case CalibrationWarpMode.TopLeft:
                    _currentWindow.TopLeftWarping += new Vector2(dx, dy);
                    break;
                case CalibrationWarpMode.TopRight:
                    _currentWindow.TopRightWarping += new Vector2(dx, dy);
                    break;
                case CalibrationWarpMode.BottomLeft:
                    _currentWindow.BottomLeftWarping += new Vector2(dx, dy);
                    break;
                case CalibrationWarpMode.BottomRight:
                    _currentWindow.BottomRightWarping += new Vector2(dx, dy);
                    break;
            }
            FixLastMove();
        }

        /// <summary>
        /// Moves between modes as on a grid, with Global at the centre, edge modes one step out and
        /// corner modes beyond. A direction toward a neighbour goes there, and one toward the
        /// centre goes back. When several flags are set in one tick, the last matching if wins,
        /// e.g. up and left together from Global give Left.
        /// </summary>
        void ApplySelect(bool left, bool up, bool right, bool down)
        {
            switch (_warpMode)
            {
                case CalibrationWarpMode.Global:
                    if (up) _warpMode = CalibrationWarpMode.Top;
                    if (down) _warpMode = CalibrationWarpMode.Bottom;
                    if (right) _warpMode = CalibrationWarpMode.Right;
                    if (left) _warpMode = CalibrationWarpMode.Left;
                    break;
                case CalibrationWarpMode.Top:
                    if (down) _warpMode = CalibrationWarpMode.Global;
                    if (right) _warpMode = CalibrationWarpMode.TopRight;
                    if (left) _warpMode = CalibrationWarpMode.TopLeft;
                    break;
                case CalibrationWarpMode.Left:
                    if (up) _warpMode = CalibrationWarpMode.TopLeft;
                    if (down) _warpMode = CalibrationWarpMode.BottomLeft;
                    if (right) _warpMode = CalibrationWarpMode.Global;
                    break;
                case CalibrationWarpMode.Right:
                    if (up) _warpMode = CalibrationWarpMode.TopRight;
                    if (down) _warpMode = CalibrationWarpMode.BottomRight;
                    if (left) _warpMode = CalibrationWarpMode.Global;
                    break;
                case CalibrationWarpMode.Bottom:
                    if (up) _warpMode = CalibrationWarpMode.Global;
                    if (right) _warpMode = CalibrationWarpMode.BottomRight;
                    if (left) _warpMode = CalibrationWarpMode.BottomLeft;
                    break;
                case CalibrationWarpMode.TopLeft:
                    // The non-short-circuit | joins two directions. Both ifs run, so the second
                    // wins when both match, e.g. down plus right from TopLeft gives Top.
                    if (down | left) _warpMode = CalibrationWarpMode.Left;
                    if (right | up) _warpMode = CalibrationWarpMode.Top;
                    break;
                case CalibrationWarpMode.TopRight:
                    if (down | right) _warpMode = CalibrationWarpMode.Right;
                    if (left | up) _warpMode = CalibrationWarpMode.Top;
                    break;
                case CalibrationWarpMode.BottomLeft:
                    if (up | left) _warpMode = CalibrationWarpMode.Left;
                    if (right | down) _warpMode = CalibrationWarpMode.Bottom;
                    break;
                case CalibrationWarpMode.BottomRight:
                    if (up | right) _warpMode = CalibrationWarpMode.Right;
                    if (left | down) _warpMode = CalibrationWarpMode.Bottom;
                    break;
            }
        }

        /// <summary>
        /// Handles one polled state. Start ends the session. A released shoulder button switches
        /// window, and Back resets the corners. Otherwise released face buttons change the mode,
        /// and the thumbstick or a released d-pad button moves corners. Every case except Start
        /// ends by sending the current window's state.
        /// </summary>
        void HandleGamepadWarping(GamepadStatus status)
        {
            // A null status skips the whole tick and leaves every edge-detection flag unchanged.
            if (status == null)
                return;

            // FinishWindowWarping has already stopped the timer, and the return skips the final
            // packet.
            if (status.IsButtonStart)
            {
                FinishWindowWarping();
                return;
            }

            bool shoulderLeft = Toggle(status.IsLeftShoulder, ref _previousLeftShoulder);
            bool shoulderRight = Toggle(status.IsRightShoulder, ref _previousRightShoulder);

            if (shoulderLeft || shoulderRight)
            {
                // Before switching, the window being left is sent its corners with current false
                // and mode Global.
                PacketExchanger.SendPacketToWindow(_currentWindow, new PacketWarping()
                {
                    active = true,
                    current = false,
                    mode = (int)CalibrationWarpMode.Global,
                    topLeft = Normalized(_currentWindow.TopLeftWarping, _currentWindow),
                    bottomLeft = Normalized(_currentWindow.BottomLeftWarping, _currentWindow),
                    topRight = Normalized(_currentWindow.TopRightWarping, _currentWindow),
                    bottomRight = Normalized(_currentWindow.BottomRightWarping, _currentWindow),
                });

                // The index is clamped to the list, so stepping past either end stays on the first
                // or last window. If both shoulders are released in the same tick, right wins. The
                // newly selected window starts in Global mode.
                int idx = _windows.IndexOf(_currentWindow);
                if (shoulderRight)
                    ++idx;
                else if (shoulderLeft)
                    --idx;
                if (idx < 0)
                    idx = 0;
                if (idx >= _windows.Count)
                    idx = _windows.Count - 1;
                _currentWindow = _windows[idx];
                _warpMode = CalibrationWarpMode.Global;
            }
            else if (status.IsButtonBack)
            {
                // Back is not edge-detected, so holding it reapplies the reset on every tick.
                ApplyReset();
            }
            else
            {
                // Face buttons act on release and reach ApplySelect as left (X), up (Y), right (B)
                // and down (A).
                bool validX = Toggle(status.IsButtonX, ref _previousX);
                bool validY = Toggle(status.IsButtonY, ref _previousY);
                bool validB = Toggle(status.IsButtonB, ref _previousB);
                bool validA = Toggle(status.IsButtonA, ref _previousA);

                ApplySelect(validX, validY, validB, validA);

                // The stick gives a step of five times its value on each tick. Y is negated
                // because viewport Y grows downward, as the zero clamp on the top corners shows: a
                // stick Y of 0.5 gives y = -2.5, toward the top.
                float x = status.LeftThumbX * 5;
                float y = status.LeftThumbY * -5;

                bool validLeft = Toggle(status.IsDirectionalPadLeft, ref _previousLeft);
                bool validRight = Toggle(status.IsDirectionalPadRight, ref _previousRight);
                bool validUp = Toggle(status.IsDirectionalPadUp, ref _previousUp);
                bool validDown = Toggle(status.IsDirectionalPadDown, ref _previousDown);

                // A released d-pad button replaces that axis with a one-pixel step. If opposite
                // buttons are released in the same tick, Right or Down wins because it is checked
                // later.
                if (validLeft)
                    x = -1;
                if (validRight)
                    x = 1;
                if (validUp)
                    y = -1;
                if (validDown)
                    y = 1;

                // This runs on every such tick even with zero deltas, so FixLastMove also runs
                // each tick.
                ApplyMove(x, y);
            }

            // Sent on every tick that doesn't end the session, so the current window always
            // receives its latest corners as fractions together with the active mode.
            PacketExchanger.SendPacketToWindow(_currentWindow, new PacketWarping()
            {
                active = true,
                current = true,
                mode = (int)_warpMode,
                topLeft = Normalized(_currentWindow.TopLeftWarping, _currentWindow),
                bottomLeft = Normalized(_currentWindow.BottomLeftWarping, _currentWindow),
                topRight = Normalized(_currentWindow.TopRightWarping, _currentWindow),
                bottomRight = Normalized(_currentWindow.BottomRightWarping, _currentWindow),
            });
        }

#endregion
    }
}

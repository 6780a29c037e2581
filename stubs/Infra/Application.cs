// Stand-in for the host application that a module is handed: its core state (walls and head), its
// renderer and its setup. Applied warpings and render configurations are kept so a run can read them.
using System.Collections.Generic;
using Sylano.Math3D;
using Sylano.VSN.Infra.Model;
using Sylano.VSN.Infra.Model.Rendering;
using Sylano.VSN.Infra.Packeting.Render;
using Sylano.VSN.Infra.ClassExtensions;

namespace Sylano.VSN.Infra.Model
{
    public class Window
    {
        /// <summary>A wall of width by height pixels, its warping the full viewport.</summary>
        public Window(int width, int height)
        {
            ScreenViewport = new Viewport { Width = width, Height = height };
            TopRightWarping = new Vector2(width, 0);
            BottomLeftWarping = new Vector2(0, height);
            BottomRightWarping = new Vector2(width, height);
        }

        public Viewport ScreenViewport { get; }

        /// <summary>Warped corners, in pixels.</summary>
        public Vector2 TopLeftWarping { get; set; }
        public Vector2 TopRightWarping { get; set; }
        public Vector2 BottomLeftWarping { get; set; }
        public Vector2 BottomRightWarping { get; set; }

        /// <summary>The wall in the shuttle, in metres.</summary>
        public Vector3 BottomLeftCorner { get; set; }
        public Vector3 WidthVector { get; set; }
        public Vector3 HeightVector { get; set; }
    }

    public class HeadState
    {
        /// <summary>Set by the host each frame from the head manipulator.</summary>
        public Basis3 HeadInShuttle { get; set; } = Basis3.World;
    }

    public class AppState
    {
        public List<Window> Windows { get; } = new List<Window>();
        public HeadState Head { get; } = new HeadState();
    }

    public class WindowsRenderConfiguration
    {
        public bool OverwriteBackgroundEnabled { get; set; }
        public Vector3 OverwriteBackgroundGradientStart { get; set; }
        public Vector3 OverwriteBackgroundGradientEnd { get; set; }
    }
}

namespace Sylano.VSN.Infra.Interfaces.Application
{
    public interface IApplication
    {
        IAppCore Core { get; }
        IAppRenderer Renderer { get; }
        IAppSetup Setup { get; }
    }

    public interface IAppCore
    {
        AppState State { get; }
        bool ConnectWindows { get; }
        void ApplyWindowWarpingInfo(Window window);
    }

    public interface IAppRenderer
    {
    }

    public interface IAppSetup
    {
        WindowsRenderConfiguration WindowsRenderConfiguration { get; }
        void ApplyWindowsRenderConfiguration();
    }

    public class Application : IApplication, IAppCore, IAppRenderer, IAppSetup
    {
        public IAppCore Core => this;
        public IAppRenderer Renderer => this;
        public IAppSetup Setup => this;

        public AppState State { get; } = new AppState();
        public bool ConnectWindows { get; set; } = true;
        public WindowsRenderConfiguration WindowsRenderConfiguration { get; } = new WindowsRenderConfiguration();

        /// <summary>The corners committed for each window.</summary>
        public Dictionary<Window, PacketWindowWarping> AppliedWarpings { get; } = new Dictionary<Window, PacketWindowWarping>();

        /// <summary>Each render configuration applied, in order.</summary>
        public List<WindowsRenderConfiguration> AppliedRenderConfigurations { get; } = new List<WindowsRenderConfiguration>();

        public void ApplyWindowWarpingInfo(Window window)
        {
            lock (AppliedWarpings)
                AppliedWarpings[window] = new PacketWindowWarping
                {
                    topLeft = window.TopLeftWarping.ToRaw(),
                    topRight = window.TopRightWarping.ToRaw(),
                    bottomLeft = window.BottomLeftWarping.ToRaw(),
                    bottomRight = window.BottomRightWarping.ToRaw()
                };
        }

        public void ApplyWindowsRenderConfiguration()
        {
            lock (AppliedRenderConfigurations)
                AppliedRenderConfigurations.Add(new WindowsRenderConfiguration
                {
                    OverwriteBackgroundEnabled = WindowsRenderConfiguration.OverwriteBackgroundEnabled,
                    OverwriteBackgroundGradientStart = WindowsRenderConfiguration.OverwriteBackgroundGradientStart,
                    OverwriteBackgroundGradientEnd = WindowsRenderConfiguration.OverwriteBackgroundGradientEnd
                });
        }
    }
}

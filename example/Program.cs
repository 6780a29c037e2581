// Starts the Cave module as the Sylano VSN host does, in one process that plays pilot and unit:
// a three-wall CAVE of 1920x1080 walls, the modules, their plugins and about a second of frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Prism.Modularity;
using Prism.Unity;
using Sylano.Math3D;
using Sylano.VSN.Cave.Modules;
using Sylano.VSN.Infra;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Application;
using Sylano.VSN.Infra.Interfaces.Communication;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Sylano.VSN.Infra.Interfaces.Rendering;
using Sylano.VSN.Infra.Model;

static class Program
{
    static void Main()
    {
        // Both flags are set before any module is built, so this one process acts as the
        // controlling pilot and as a rendering unit at once.
        Helper.PilotProcess = true;
        Helper.UnitProcess = true;

        var application = new Application();
        // Front, left and right walls of a 3 m CAVE, each seen from inside.
        application.State.Windows.Add(Wall(new Vector3(-1.5f, 0, -1.5f), new Vector3(3, 0, 0)));
        // The walls join edge to edge: the left wall runs from z=1.5 back by 3 m to z=-1.5, where
        // the front wall starts at x=-1.5. The front wall ends at x=-1.5+3=1.5, where the right
        // wall starts.
        application.State.Windows.Add(Wall(new Vector3(-1.5f, 0, 1.5f), new Vector3(0, 0, -3)));
        application.State.Windows.Add(Wall(new Vector3(1.5f, 0, -1.5f), new Vector3(0, 0, 3)));

        // Both instances are registered before any module registers its types, so they are already
        // in the container when module types are resolved.
        var container = new UnityContainerExtension();
        container.RegisterInstance<IApplication>(application);
        container.RegisterInstance<IPacketExchanger>(new PacketExchanger());

        // Every module registers its types before any module is initialised, so an OnInitialized
        // can resolve a type that another module registered.
        var modules = new IModule[] { new CaveCommonModule(), new CavePilotModule(), new CaveUnitModule() };
        foreach (var module in modules)
            module.RegisterTypes(container);
        foreach (var module in modules)
            module.OnInitialized(container);

        // A name that fails to resolve is printed and skipped, so these lists can be shorter than
        // the names given and all later steps run on what loaded.
        var pilots = Resolve<IPilotPlugin>(container, "VRPNManager", "DTrackManager", "Calibration", "ProximityWarning");
        var units = Resolve<IUnitRenderPlugin>(container, "Calibration", "ProximityWarning");
        // These three are resolved without the guard in Resolve, so a failure here ends the run.
        var preload = container.Resolve<IManipulatorsPreload>("VRPN");
        var head = container.Resolve<IHeadManipulator>("VRPN");
        var device = container.Resolve<IDeviceManipulator>("VRPN");
        Console.WriteLine($"manipulators: {head.Name}, {device.Name}");

        foreach (var plugin in pilots)
        {
            plugin.LoadSettings(new SettingsSection());
            plugin.Startup();
        }
        head.LoadSettings(new SettingsSection());
        device.LoadSettings(new SettingsSection());
        head.Init();
        device.Init();

        var renderer = new RecordingRenderer();
        var compositers = units.SelectMany(unit => unit.CompositerExtensions).ToList();
        compositers.ForEach(compositer => compositer.Init(renderer));
        Console.WriteLine($"compositers initialised: {compositers.Count}");

        const int frames = 50;
        for (int frame = 0; frame < frames; frame++)
        {
            // Within a frame, the preload is updated before any manipulator is queried, and all
            // tracking is read before anything is rendered.
            preload.Update();
            // The head basis is fed back each frame: a call receives the previous frame's result,
            // and the first call receives the state's starting value.
            application.State.Head.HeadInShuttle = head.UpdateHeadInShuttleBasis(application.State.Head.HeadInShuttle);
            var hands = new[] { DeviceSide.Left, DeviceSide.Right }.Select(side => device.UpdateDevicePosition(side).Visible).ToArray();
            var actions = device.UpdateDeviceActions(DeviceSide.Right).Length + device.UpdateDeviceActions(DeviceSide.Left).Length;
            var objects = device.UpdateObjectsPositions().Length;

            // The draw count is taken before rendering, so the difference printed is only this
            // frame's lines.
            int drawn = renderer.Draws.Count;
            foreach (var unit in units)
                unit.ConfigureRender();
            // Every compositer renders once per wall, with that wall's viewport, so three walls
            // and two compositers give six renders a frame.
            foreach (var window in application.State.Windows)
                compositers.ForEach(compositer => compositer.Render(renderer, window.ScreenViewport));

            if (frame == 0 || frame == frames - 1)
                Console.WriteLine($"frame {frame}: head at {application.State.Head.HeadInShuttle.O}, hands visible {hands[0]}/{hands[1]}, {actions} actions, {objects} objects, {renderer.Draws.Count - drawn} lines drawn");
            // Fifty frames with a 20 ms sleep each come to about one second, plus the time the
            // work takes.
            Thread.Sleep(20);
        }
        Console.WriteLine($"frames run: {frames}");

        foreach (var plugin in pilots)
            Save(plugin.Name, plugin.SaveSettings);
        Save(head.Name, head.SaveSettings);
        Save(device.Name, device.SaveSettings);

        // Teardown runs in the reverse of setup: compositers first, then the manipulators, and the
        // pilot plugins last.
        compositers.ForEach(compositer => compositer.Destroy());
        head.Shutdown();
        device.Shutdown();
        foreach (var plugin in pilots)
            plugin.Shutdown();
        Console.WriteLine("shut down");
    }

    static Window Wall(Vector3 bottomLeft, Vector3 width)
    {
        return new Window(1920, 1080) { BottomLeftCorner = bottomLeft, WidthVector = width, HeightVector = new Vector3(0, 1.6875f, 0) };
    }

    /// <summary>
    /// Each name is resolved on its own, so one failure does not stop the rest. The innermost
    /// exception is printed because the container's exception can wrap the one raised while
    /// building the plugin.
    /// </summary>
    static List<T> Resolve<T>(UnityContainerExtension container, params string[] names)
    {
        var result = new List<T>();
        foreach (var name in names)
        {
            try
            {
                result.Add(container.Resolve<T>(name));
                Console.WriteLine($"{typeof(T).Name} \"{name}\" loaded");
            }
            catch (Exception e)
            {
                var cause = e;
                while (cause.InnerException != null)
                    cause = cause.InnerException;
                Console.WriteLine($"{typeof(T).Name} \"{name}\" left out: {cause.GetType().Name}: {cause.Message}");
            }
        }
        return result;
    }

    /// <summary>
    /// The saver fills a fresh, empty section, and its values are printed as key=value pairs.
    /// </summary>
    static void Save(string name, Action<ISettingsSection> save)
    {
        var section = new SettingsSection();
        save(section);
        Console.WriteLine($"settings saved by {name}: " + string.Join(", ", section.Values.Select(pair => $"{pair.Key}={Format(pair.Value)}")));
    }

    /// <summary>
    /// A null value prints as an empty string through the interpolation.
    /// </summary>
    static string Format(object value) => value is Vector3 v ? v.ToString() : $"{value}";
}

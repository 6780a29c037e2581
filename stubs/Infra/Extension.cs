// Stand-in for the host's plugin and manipulator interfaces, as the module implements them.
using System.Collections.Generic;
using System.Drawing;
using Sylano.Math3D;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Model.Rendering;

namespace Sylano.VSN.Infra.Interfaces.Extension
{
    public enum PluginCategory
    {
        Standard,
        Device,
        Manipulator
    }

    public interface IPilotPlugin
    {
        string Name { get; }
        void LoadSettings(ISettingsSection section);
        void SaveSettings(ISettingsSection section);
        void Startup();
        void Shutdown();
    }

    public interface IPilotGeneralPlugin : IPilotPlugin
    {
    }

    public interface IPilotUISupplier
    {
        string DisplayName { get; }
        Bitmap DisplayIcon { get; }
        PluginCategory Category { get; }
        object QuickConfigView { get; }
        object AdvancedConfigView { get; }
        void ViewClosed();
    }

    public interface IRenderPlugin
    {
        IEnumerable<RenderExtension> RenderExtensions { get; }
        IEnumerable<CompositerExtension> CompositerExtensions { get; }
        void ConfigureRender();
    }

    public interface IUnitRenderPlugin : IRenderPlugin
    {
    }
}

namespace Sylano.VSN.Infra.Interfaces.Manipulators
{
    public enum DeviceSide
    {
        Left,
        Right
    }

    public enum DeviceManipulatorAction
    {
        Button,
        AnalogX,
        AnalogY
    }

    public class DeviceManipulatorUpdatedPosition
    {
        public DeviceManipulatorUpdatedPosition(bool visible, Basis3 basis) { Visible = visible; Basis = basis; }

        public bool Visible { get; }
        public Basis3 Basis { get; }
    }

    public class DeviceManipulatorUpdatedAction
    {
        public DeviceManipulatorUpdatedAction(DeviceManipulatorAction action, int index, float value) { Action = action; Index = index; Value = value; }

        public DeviceManipulatorAction Action { get; }
        public int Index { get; }
        public float Value { get; }
    }

    public class DeviceManipulatorGenericObjectPosition
    {
        public DeviceManipulatorGenericObjectPosition(string id, Basis3 basis, string label) { Id = id; Basis = basis; Label = label; }

        public string Id { get; }
        public Basis3 Basis { get; }
        public string Label { get; }
    }

    public interface IManipulatorsPreload
    {
        void Update();
    }

    public interface IManipulator : IPilotUISupplier
    {
        string Name { get; }
        void LoadSettings(ISettingsSection section);
        void SaveSettings(ISettingsSection section);
        void Init();
        void Shutdown();
    }

    public interface IHeadManipulator : IManipulator
    {
        Basis3 UpdateHeadInShuttleBasis(Basis3 currentHead);
    }

    public interface IDeviceManipulator : IManipulator
    {
        DeviceManipulatorUpdatedPosition UpdateDevicePosition(DeviceSide side);
        DeviceManipulatorUpdatedAction[] UpdateDeviceActions(DeviceSide side);
        DeviceManipulatorGenericObjectPosition[] UpdateObjectsPositions();
    }
}

/*
 * Adapts VRPN tracking to the device manipulator interface. Each hand's status comes from the
 * shared VRPNManager, using the names set in the quick config view. Those statuses become poses,
 * button and analog actions, and named object poses. The view-model holding the names is persisted
 * through SettingsPropertiesHelper. Only the left-side position query refreshes VRPNManager, so
 * within a frame the right side and the action queries read what that call fetched.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Sylano.Math3D;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.View;
using Sylano.VSN.Cave.ViewModel;
using Sylano.VSN.Infra.Interfaces;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Interfaces.Manipulators;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Infra.Service;
using Prism.Mvvm;

namespace Sylano.VSN.Cave.Manipulators
{
    class VRPNDeviceManipulator : IDeviceManipulator
    {
        /// <summary>
        /// Shared by every quick view instance and by load and save, so the settings and the UI
        /// edit the same names.
        /// </summary>
        private VRPNDeviceManipulatorVM _viewModel = new VRPNDeviceManipulatorVM();

        public string Name => "VRPN Interaction Manipulator";

        public string DisplayName => TranslateEngine.GetString("VSNCave", "STR_VRPNInteractionManipulator");

        public Bitmap DisplayIcon => VSN.Infra.Icons.Device;

        public PluginCategory Category => PluginCategory.Manipulator;

        public object QuickConfigView => new VRPNDeviceManipulatorQuickView { DataContext = _viewModel };

        public object AdvancedConfigView => null;

        public void ViewClosed()
        {
        }

        public void LoadSettings(ISettingsSection section)
        {
            SettingsPropertiesHelper.SettingsToObject(section, _viewModel);
        }

        public void SaveSettings(ISettingsSection section)
        {
            SettingsPropertiesHelper.ObjectToSettings(_viewModel, section);
        }

        public void Init()
        {
        }

        public void Shutdown()
        {
        }


        /// <summary>
        /// A found status always counts as visible; only a missing status gives "not visible" at
        /// the world basis.
        /// </summary>
        public DeviceManipulatorUpdatedPosition UpdateDevicePosition(DeviceSide side)
        {
            if (side == DeviceSide.Left)
            {
                // on a une seule requete vrpn => on la fait sur le left
                VRPNManager.Update();
            }

            var status = side == DeviceSide.Right ? VRPNManager.GetStatus(_viewModel.VRPNRightName) : VRPNManager.GetStatus(_viewModel.VRPNLeftName);

            if (status == null) return new DeviceManipulatorUpdatedPosition(false, Basis3.World);

            return new DeviceManipulatorUpdatedPosition(true, status.Basis);
        }

        /// <summary>
        /// Emits one Button action per button entry (1.0 pressed, 0.0 released), then AnalogX and
        /// AnalogY at index 0; for example, two buttons give four actions in total.
        /// </summary>
        public DeviceManipulatorUpdatedAction[] UpdateDeviceActions(DeviceSide side)
        {
            var status = side == DeviceSide.Right ? VRPNManager.GetStatus(_viewModel.VRPNRightName) : VRPNManager.GetStatus(_viewModel.VRPNLeftName);

            if (status == null) return new DeviceManipulatorUpdatedAction[0];

            var result = new List<DeviceManipulatorUpdatedAction>();

            // The key of each button entry becomes the action index, taken from a snapshot made by
            // ToArray.
            result.AddRange(status.Buttons.ToArray().Select(button => new DeviceManipulatorUpdatedAction(DeviceManipulatorAction.Button, button.Key, button.Value ? 1.0f : 0.0f)));

            // Analogs must hold at least two values: index 0 feeds X and index 1 feeds Y.
            result.Add(new DeviceManipulatorUpdatedAction(DeviceManipulatorAction.AnalogX, 0, status.Analogs[0]));
            result.Add(new DeviceManipulatorUpdatedAction(DeviceManipulatorAction.AnalogY, 0, status.Analogs[1]));

            return result.ToArray();
        }

        /// <summary>
        /// Names without a status are left out, so the array can be shorter than ManipulatorNames;
        /// each name is passed as both the identifier and the label.
        /// </summary>
        public DeviceManipulatorGenericObjectPosition[] UpdateObjectsPositions()
        {
            List<DeviceManipulatorGenericObjectPosition> result = new List<DeviceManipulatorGenericObjectPosition>();
            foreach (string objectName in _viewModel.ManipulatorNames)
            {
                TrackedItemStatus itemStatus = VRPNManager.GetStatus(objectName);
                if (itemStatus != null)
                {
                    result.Add(new DeviceManipulatorGenericObjectPosition(objectName, itemStatus.Basis, objectName));
                }
            }

            return result.ToArray();
        }
    }
}

/*
 * Adapts DTrack tracking to the device manipulator interface. It reads each hand's tracked status
 * from the shared DTrackManager, using the body names picked in the quick config view. It turns
 * those statuses into poses, button and analog actions, and named object poses. The view-model
 * holding those names is loaded and saved through SettingsPropertiesHelper, so they persist
 * between sessions. Only the left-side position query refreshes DTrackManager, so within a frame
 * the right side and the action queries read whatever that call last fetched.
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
    class DTrackDeviceManipulator : IDeviceManipulator
    {
        /// <summary>
        /// Holds the left and right body names and the generic object names; the same instance
        /// backs the quick view and the settings.
        /// </summary>
        private DTrackDeviceManipulatorVM _viewModel = new DTrackDeviceManipulatorVM();

        public string Name => "DTrack Interaction Manipulator";

        public string DisplayName => TranslateEngine.GetString("VSNCave", "STR_DTrackInteractionManipulator");

        public Bitmap DisplayIcon => VSN.Infra.Icons.Device;

        public PluginCategory Category => PluginCategory.Manipulator;

        /// <summary>
        /// A new view is built on each access, but every one binds to _viewModel, so edits change
        /// the names used by the update methods directly.
        /// </summary>
        public object QuickConfigView => new DTrackDeviceManipulatorQuickView { DataContext = _viewModel };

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
        /// Returns one hand's pose; when no status is found the result is "not visible" at the
        /// world basis rather than null.
        /// </summary>
        public DeviceManipulatorUpdatedPosition UpdateDevicePosition(DeviceSide side)
        {
            if (side == DeviceSide.Left)
            {
                // on a une seule requete dtrack => on la fait sur le left
                DTrackManager.Update();
            }

            var status = side == DeviceSide.Right ? DTrackManager.GetStatus(_viewModel.DTrackRightName) : DTrackManager.GetStatus(_viewModel.DTrackLeftName);

            if (status == null) return new DeviceManipulatorUpdatedPosition(false, Basis3.World);

            // Visibility is taken from the status itself, so a body the tracker reports as unseen
            // gives false along with whatever basis the status holds.
            return new DeviceManipulatorUpdatedPosition(status.Visible, status.Basis);
        }

        /// <summary>
        /// Builds one action per button, then AnalogX and AnalogY at index 0. For example, buttons
        /// {0:true, 1:false} and analogs [0.3, -0.5] give Button 0=1, Button 1=0, AnalogX=0.3,
        /// AnalogY=-0.5.
        /// </summary>
        public DeviceManipulatorUpdatedAction[] UpdateDeviceActions(DeviceSide side)
        {
            var status = side == DeviceSide.Right ? DTrackManager.GetStatus(_viewModel.DTrackRightName) : DTrackManager.GetStatus(_viewModel.DTrackLeftName);

            if (status == null) return new DeviceManipulatorUpdatedAction[0];

            var result = new List<DeviceManipulatorUpdatedAction>();

            // ToArray snapshots the button entries before projecting them; each entry's key
            // becomes the button index and its flag becomes 1.0 or 0.0.
            result.AddRange(status.Buttons.ToArray().Select(button => new DeviceManipulatorUpdatedAction(DeviceManipulatorAction.Button, button.Key, button.Value ? 1.0f : 0.0f)));

            // Analogs must hold at least two values here: the first feeds the X axis and the
            // second the Y axis.
            result.Add(new DeviceManipulatorUpdatedAction(DeviceManipulatorAction.AnalogX, 0, status.Analogs[0]));
            result.Add(new DeviceManipulatorUpdatedAction(DeviceManipulatorAction.AnalogY, 0, status.Analogs[1]));

            return result.ToArray();
        }

        /// <summary>
        /// Reports poses for the configured generic objects in list order, leaving out names with
        /// no status; each name serves as both the identifier and the label.
        /// </summary>
        public DeviceManipulatorGenericObjectPosition[] UpdateObjectsPositions()
        {
            List<DeviceManipulatorGenericObjectPosition> result = new List<DeviceManipulatorGenericObjectPosition>();
            foreach (string objectName in _viewModel.ManipulatorNames)
            {
                TrackedItemStatus itemStatus = DTrackManager.GetStatus(objectName);
                if (itemStatus != null)
                {
                    result.Add(new DeviceManipulatorGenericObjectPosition(objectName, itemStatus.Basis, objectName));
                }
            }

            return result.ToArray();
        }
    }
}

/*
 * Edits the VRPN devices used by a two-handed manipulator: a list of tracker entries plus left and
 * right device names, all persisted through settings attributes. The tracker list is stored as one
 * string with entries joined by "::" and is parsed back into Item objects on load. Each Item
 * offers the available VRPNManager objects behind a placeholder, and it removes itself from the
 * list through its Removed event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Commands;
using Sylano.VSN.Infra.Service;
using Sylano.VSN.Cave.Service;

namespace Sylano.VSN.Cave.ViewModel
{
    internal class VRPNDeviceManipulatorVM : BindableBase
    {
        /// <summary>
        /// Placeholder shown first in every choice list; picking it for the left or right name
        /// stores an empty string.
        /// </summary>
        const string EMPTY = "----------";

        //------- List
        [SettingsStringProperty("trackers", "")]
        public string SerializedTrackers
        {
            get
            {
                // Aggregate throws on an empty sequence, so the empty list is handled first.
                if (VRPNTrackers.Count == 0)
                    return String.Empty;
                // Example: entries "a@h" and "b@h" serialize to "a@h::b@h".
                return VRPNTrackers
                .Select(item => item.Value)
                .Aggregate((a, b) => a + "::" + b);
            }
            set {
                VRPNTrackers.Clear();
                // Empty segments are dropped, so "" yields no trackers and "a::::b" yields two;
                // all items are recreated, not updated.
                var names = value.Split(new[]{"::"}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var name in names)
                    DoAddTracker(name);
            }
        }

        public IEnumerable<string> ManipulatorNames                 // names used in two-handed manipulator
        {
            get { return VRPNTrackers.Select(item => item.Value); }
        }
            
        //--------
        public IEnumerable<string> AvailableVRPNObjects
        {
            // Prepends the placeholder, so the list is never empty even with no VRPN items.
            get { return new[] {EMPTY}.Concat(VRPNManager.AvailableItems); }
        }

        public ICommand AddTracker { get; private set; }

        //------- VRPN Headset
        private string _vrpnRightName;
        [SettingsStringProperty("rightName", "")]
        public string VRPNRightName
        {
            get
            {
                return _vrpnRightName;
            }
            set
            {
                if (value == EMPTY)
                    this.SetProperty(ref _vrpnRightName, String.Empty, "VRPNRightName");
                else
                    this.SetProperty(ref _vrpnRightName, value, "VRPNRightName");
            }
        }

        private string _vrpnLeftName;
        [SettingsStringProperty("leftName", "")]
        public string VRPNLeftName
        {
            get
            {
                return _vrpnLeftName;
            }
            set
            {
                if (value == EMPTY)
                    this.SetProperty(ref _vrpnLeftName, String.Empty, "VRPNLeftName");
                else
                    this.SetProperty(ref _vrpnLeftName, value, "VRPNLeftName");
            }
        }

        //----------------

        public ObservableCollection<Item> VRPNTrackers { get; private set; } = new ObservableCollection<Item>();

        public VRPNDeviceManipulatorVM()
        {
            // Only this list is re-notified after a restart; each Item's Availables is not.
            VRPNManager.Restarted +=  (sender,  e) => RaisePropertyChanged("AvailableVRPNObjects");

            AddTracker = new DelegateCommand(() =>
            {
                // First() is always the placeholder, so a new entry starts as that text until its
                // Value is changed; unlike the name setters, Item.Value stores the placeholder as
                // given.
                DoAddTracker(AvailableVRPNObjects.First());
            });
        }

        private void DoAddTracker(string name)
        {
            var item = new Item(name);

            // The handler captures the item itself, so it removes the right entry even after
            // others were added or removed.
            item.Removed +=  (_,  __) => VRPNTrackers.Remove(item);

            VRPNTrackers.Add(item);
        }

        public class Item : BindableBase
        {
            private string _value;
            public IEnumerable<string> Availables
            {
                get { return new[] {EMPTY}.Concat(VRPNManager.AvailableItems); }
            }
            
            public event EventHandler Removed;

            public ICommand Remove { get; private set; }

            public string Value
            {
                get { return _value; }
                set { this.SetProperty(ref _value, value, "Value"); }
            }

            public Item(string value)
            {
                // Assigned to the field directly, so construction raises no change notification.
                _value = value;

                Remove = new DelegateCommand(() =>
                {
                    Removed?.Invoke(this, EventArgs.Empty);
                });
            }
        }
    }
}

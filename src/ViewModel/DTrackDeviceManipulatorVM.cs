/*
 * Backs a settings view for DTrack device manipulators: a list of tracker bodies plus a right and
 * a left flystick choice. The tracker list is stored as a single string through
 * SerializedTrackers, and each row is an Item that removes itself from DTrackTrackers through its
 * own command. The choice lists put the EMPTY placeholder first, and the name setters turn that
 * placeholder back into an empty string.
 */
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Infra.Service;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Sylano.VSN.Cave.ViewModel
{
    class DTrackDeviceManipulatorVM : BindableBase
    {
        /// <summary>
        /// Placeholder shown at the top of each choice list to stand for no selection.
        /// </summary>
        const string EMPTY = "----------";

        [SettingsStringProperty("trackers", "")]
        public string SerializedTrackers
        {
            // Joins the row values with "::", so rows A and B give "A::B"; the Count check is
            // needed because Aggregate without a seed throws on an empty sequence.
            get => DTrackTrackers.Count > 0 ? DTrackTrackers.Select(item => item.Value).Aggregate((a, b) => a + "::" + b) : string.Empty;
            set
            {
                DTrackTrackers.Clear();
                // RemoveEmptyEntries drops the empty pieces, so "A::::B" or a trailing separator
                // still yields only rows A and B, and an empty string yields no rows.
                foreach (var tracker in value.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    DoAddTracker(tracker);
                }
            }
        }

        public IEnumerable<string> ManipulatorNames => DTrackTrackers.Select(item => item.Value);
        public IEnumerable<string> AvailableDTrackFlysticks => new string[] { EMPTY }.Concat(DTrackManager.AvailableFlysticks);
        public IEnumerable<string> AvailableDTrackBodies => new string[] { EMPTY }.Concat(DTrackManager.AvailableBodies);

        public class Item : BindableBase
        {
            public IEnumerable<string> AvailableDTrackBodies => new string[] { EMPTY }.Concat(DTrackManager.AvailableBodies);

            private string _value;

            public event EventHandler Removed;

            public ICommand Remove { get; private set; }

            public string Value
            {
                get => _value;
                set => SetProperty(ref _value, value);
            }

            public Item(string value)
            {
                _value = value;
                Remove = new DelegateCommand(() => Removed?.Invoke(this, EventArgs.Empty));
            }
        }

        public ObservableCollection<Item> DTrackTrackers { get; private set; } = new ObservableCollection<Item>();

        public ICommand AddTracker { get; private set; }

        string _dtrackRightName;
        [SettingsStringProperty("rightName", "")]
        public string DTrackRightName
        {
            get => _dtrackRightName;
            set
            {
                // Selecting the placeholder stores an empty name instead of the placeholder text.
                if( value == EMPTY )
                {
                    SetProperty(ref _dtrackRightName, string.Empty);
                }
                else
                {
                    SetProperty(ref _dtrackRightName, value);
                }
            }
        }

        string _dtrackLeftName;
        [SettingsStringProperty("leftName", "")]
        public string DTrackLeftName
        {
            get => _dtrackLeftName;
            set
            {
                if( value == EMPTY )
                {
                    SetProperty(ref _dtrackLeftName, string.Empty);
                }
                else
                {
                    SetProperty(ref _dtrackLeftName, value);
                }
            }
        }

        public DTrackDeviceManipulatorVM()
        {
            // Tells bindings that the flystick list changed whenever DTrackManager raises
            // Restarted.
            DTrackManager.Restarted += (sender, e) => this.RaisePropertyChanged(nameof(AvailableDTrackFlysticks));
            // AvailableDTrackBodies always starts with EMPTY, so a newly added row starts with the
            // placeholder as its value.
            AddTracker = new DelegateCommand(() => DoAddTracker(AvailableDTrackBodies.First()));
        }

        private void DoAddTracker(string name)
        {
            var item = new Item(name);
            // The handler captures this row, so its Remove command takes exactly this item out of
            // the collection.
            item.Removed += (_, __) => DTrackTrackers.Remove(item);
            DTrackTrackers.Add(item);
        }
    }
}

/*
 * Keeps the editable list of VRPN items and VRPNManager in step. Each add or delete goes to the
 * manager first and then to the observable collection, and any Changed from an item restarts the
 * manager. Items is the default collection view over the list; its current item backs CurrentItem
 * and enables the delete command.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Prism.Mvvm;
using Prism.Commands;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;
using System.Windows.Data;

namespace Sylano.VSN.Cave.ViewModel
{
    internal class PilotVRPNVM : BindableBase
	{
		#region members
		private readonly ObservableCollection<PilotVRPNItemVM> _items = new ObservableCollection<PilotVRPNItemVM>();

		#endregion

		#region properties
		public ICollectionView Items { get; private set; }
        public PilotVRPNItemVM CurrentItem { get { return Items.CurrentItem as PilotVRPNItemVM; } }

		#region commands

		public ICommand AddItemCommand { get; private set; }
		public ICommand DelItemCommand { get; private set; }

        #endregion
        #endregion

        #region constructor

        public PilotVRPNVM()
		{
			Items = CollectionViewSource.GetDefaultView(_items);
			// CurrentItem is computed, so this notification is the only signal that bindings and
			// ObservesProperty get.
			Items.CurrentChanged += (sender, e) => RaisePropertyChanged("CurrentItem");

			#region commands

			AddItemCommand = new DelegateCommand(() =>
			{
				AddItem();
			});

			DelItemCommand = new DelegateCommand(() =>
			{
				DelItem();
			}, () => CurrentItem != null)
			.ObservesProperty(() => CurrentItem);

            #endregion
        }

        #endregion

        #region public methods

        internal void Clear()
		{
			VRPNManager.Clear();

			_items.Clear();
		}

		internal void AddItem(VRPNItemConfig model)
        {
            VRPNManager.AddItem(model);

			//++ create VMItem, register events
			var item = new PilotVRPNItemVM(model);

            // as soon as something changes, restart services
            item.Changed += (sender, e) => VRPNManager.Restart();

            _items.Add(item);
        }
        #endregion

        #region private methods

        private void AddItem()
        {
            // The default tracker name has one '@', the form ComputeDifferentTrackerName splits
            // into name and host.
            AddItem(new VRPNItemConfig
            {
                Name = "New device",
                TrackerServer = "tracker@localhost"
            });

            // Selects the just-appended entry.
            Items.MoveCurrentToLast();
        }

        private void DelItem()
		{
			// Uses CurrentItem before the item is removed and the selection cleared; the command's
			// CanExecute keeps it non-null here.
			VRPNManager.RemoveItem(CurrentItem.Model);

			_items.Remove(CurrentItem);
 
			Items.MoveCurrentTo(null);
		}
		#endregion
	}
}

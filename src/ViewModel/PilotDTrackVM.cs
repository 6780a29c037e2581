/*
 * Holds the list of DTrack items shown in the editor and keeps DTrackManager in step with it.
 * Adding or removing an item goes to the manager first and then to the observable collection, and
 * item edits call DTrackManager.FireItemsChanged. Items is the default collection view over that
 * list, and its current item backs CurrentItem and decides whether delete can run. Setting Port
 * reinitializes the manager, and manager error changes are forwarded as ErrorMessage
 * notifications.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;

using Prism.Mvvm;
using Prism.Commands;
using Sylano.DTrack;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;

namespace Sylano.VSN.Cave.ViewModel
{
    internal class PilotDTrackVM : BindableBase
	{
		#region members

		private int port;
        private readonly ObservableCollection<PilotDTrackItemVM> _items = new ObservableCollection<PilotDTrackItemVM>();

        #endregion

        #region properties

        public ICollectionView Items { get; private set; }
		public PilotDTrackItemVM CurrentItem { get { return Items.CurrentItem as PilotDTrackItemVM; } }

		#region commands

		public ICommand AddItemCommand { get; private set; }
		public ICommand DelItemCommand { get; private set; }

		#endregion

		public DTrackError ErrorMessage
		{
			get { return DTrackManager.LastErrorMessage; }
		}

		#region properties

		public int Port
        {
            get { return port; }
            set
            {
                // Same-value writes are ignored, so DTrackManager.Init runs only on a real port
                // change; no Port change notification is raised.
                if (value == port) return;

                port = value;

                DTrackManager.Init(port);
			}
        }

		#endregion

		#endregion

		#region constructor
		public PilotDTrackVM()
		{
			Items = CollectionViewSource.GetDefaultView(_items);
			// CurrentItem is computed, so this notification is what ObservesProperty below relies
			// on to re-evaluate whether delete can run.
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

            DTrackManager.LastErrorChanged += (  sender,  e) => RaisePropertyChanged("ErrorMessage");
		}
		#endregion

		#region public methods

		internal void Clear()
		{
			DTrackManager.Clear();

			_items.Clear();
		}

		internal void AddItem(DTrackItemConfig model)
        {
            DTrackManager.AddItem(model);

			//++ create VMItem, register events
			var item = new PilotDTrackItemVM(model);

			item.Changed += (sender, e) => DTrackManager.FireItemsChanged(); 

            _items.Add(item);
		}
		#endregion

		#region private methods

		private void AddItem()
        {
            AddItem(new DTrackItemConfig { Name = "New device" });
            
			// The new item is appended last, so this selects it for editing.
			Items.MoveCurrentToLast();
		}

		private void DelItem()
		{
            // Order matters: the manager gets the model while CurrentItem is still set, then the
            // collection drops the item, then the cleared selection disables DelItemCommand.
            DTrackManager.RemoveItem(CurrentItem.Model);

			_items.Remove(CurrentItem);

			Items.MoveCurrentTo(null);
		}
		#endregion
	}
}

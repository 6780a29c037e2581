/*
 * Wraps one DTrackItemConfig for editing, with each property reading and writing the model
 * directly. Edits to Name, Type and Index also raise Changed, so the owning list can tell
 * DTrackManager. A thread-pool timer started in the constructor polls DTrackManager every 500 ms
 * for this item's status and for the body and flystick counts, and caches them in fields. It then
 * refreshes TrackerInfo, and when the device count for the current type moves, it also refreshes
 * the index ComboBox properties. The horizon commands pass the model's name to DTrackManager.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

using Sylano.Math3D;
using Prism.Mvvm;
using Prism.Commands;
using Sylano.VSN.Infra.Localization;
using Sylano.VSN.Cave.Model;
using Sylano.VSN.Cave.Service;

namespace Sylano.VSN.Cave.ViewModel
{
	internal class PilotDTrackItemVM : BindableBase
	{
		public event EventHandler Changed;

		public DTrackItemConfig Model { get; private set; }

		public string Name
		{
			get { return Model.Name; }
			set
			{
				Model.Name = value;
				RaisePropertyChanged("Name");

                OnChanged();
			}
		}

		public TrackedItemOrientation TrackerOrientation
		{
			get { return Model.TrackerOrientation; }
			set
			{
				Model.TrackerOrientation = value;
				RaisePropertyChanged("TrackerOrientation");
			}
		}

        public Types Type
        {
            get { return Model.Type; }
            set
            {
                Model.Type = value;
                // This assignment goes through the Index setter, so setting Type raises Changed
                // twice: once for this index reset and once below.
                Index = 0;
                RaisePropertyChanged("Type");

                OnChanged();
            }
        }

        /// <summary>
        /// Replaced on every timer tick; TrackerInfo returns an empty string while it is null.
        /// </summary>
        private TrackedItemStatus _lastStatus;

        // -----------------------

        private int _BodiesCount;
        private int _FlysticksCount;
        /// <summary>
        /// Device count for the current Type, refreshed by RaiseInfoChanged; Indices and CBEnab are
        /// computed from it.
        /// </summary>
        private int _NbDevice;
        /// <summary>
        /// Kept in a field so the System.Threading.Timer stays referenced while the view model
        /// lives.
        /// </summary>
        private Timer _timer;

        public IEnumerable<int> Indices
        {
            get
            {
                var count = _NbDevice;                  // cache the value in a local var
                // For example, 3 connected bodies give indices 0, 1 and 2; zero devices give an
                // empty list.
                return Enumerable.Range(0, count);
            }
            // Set accessor is missing resulting in ReadOnly enum
        }

		public int Index
		{
			get	{return Model.Index; }
			set
			{
                // Negative values are dropped, leaving the model index and Changed untouched.
                if (value < 0)
                    return;

                Model.Index = value;
				RaisePropertyChanged("Index");

                OnChanged();
            }
		}

        public bool CBEnab
        {
            // True once at least one device of the current type is counted; it is re-notified only
            // when that count changes.
            get { return _NbDevice != 0; }
        }

        // -----------------------

        public float PositionAdjustX
        {
            get { return Model.PositionAdjust.X; }
            set
            {
                // Only the whole vector is assigned on the model, so it is rebuilt with the other
                // two components copied. Unlike Name, Type and Index, the adjust setters raise no
                // Changed.
                Model.PositionAdjust = new Vector3(value, Model.PositionAdjust.Y, Model.PositionAdjust.Z);
                RaisePropertyChanged("PositionAdjustX");
            }
        }

        public float PositionAdjustY
        {
            get { return Model.PositionAdjust.Y; }
            set
            {
                Model.PositionAdjust = new Vector3(Model.PositionAdjust.X, value, Model.PositionAdjust.Z);
                RaisePropertyChanged("PositionAdjustY");
            }
        }

        public float PositionAdjustZ
        {
            get { return Model.PositionAdjust.Z; }
            set
            {
                Model.PositionAdjust = new Vector3(Model.PositionAdjust.X, Model.PositionAdjust.Y, value);
                RaisePropertyChanged("PositionAdjustZ");
            }
        }

        // -----------------------

        public float OrientationAdjustX
        {
            get { return Model.OrientationAdjust.X; }
            set
            {
                Model.OrientationAdjust = new Vector2(value, Model.OrientationAdjust.Y);
                RaisePropertyChanged("OrientationAdjustX");
            }
        }

        public float OrientationAdjustY
        {
            get { return Model.OrientationAdjust.Y; }
            set
            {
                Model.OrientationAdjust = new Vector2(Model.OrientationAdjust.X, value);
                RaisePropertyChanged("OrientationAdjustY");
            }
        }

        // -----------------------

        public int AverageItems
        {
            get { return Model.AverageItems; }
            set
            {
                Model.AverageItems = value;
                RaisePropertyChanged("AverageItems");
            }
        }

        // -----------------------

        public string TrackerInfo
        {
            get
            {
                // The field is read once because the timer thread may replace it between the null
                // check and its use.
                var status = _lastStatus;
                if (status == null)
                    return String.Empty;

                // Builds three localized lines: the basis origin, then the angles in degrees
                // between the basis W axis and the world Z axis and Y axis.
                return TranslateEngine.GetString("VSNCave", "STR_Position") + " " + status.Basis.O.ToString() + "\n" +
                    TranslateEngine.GetString("VSNCave", "STR_GroundAngle") + String.Format(" {0}\n", MathHelper.RadianToDegree(status.Basis.W.Angle(Vector3.ZAxis))) +
                    TranslateEngine.GetString("VSNCave", "STR_PitchOrientation") + String.Format(" {0}", MathHelper.RadianToDegree(status.Basis.W.Angle(Vector3.YAxis)));
            }
        }

		#region commands

		public ICommand SetHorizonCommand { get; private set; }
		public ICommand ClearHorizonCommand { get; private set; }

		#endregion

		// -----------

		public PilotDTrackItemVM(DTrackItemConfig model)
		{
			Model = model;

			// No initial delay and a 500 ms period; the callback runs on a thread-pool thread, so
			// the DTrackManager queries and notifications happen off the UI thread.
			_timer = new Timer(blank => { RaiseInfoChanged(); }, null, 0, 500);

			#region commands

			SetHorizonCommand = new DelegateCommand(() =>
			{
				// model.Name is read when the command runs, so a rename made through Name is used.
				DTrackManager.OrientItem(model.Name);
			});

			ClearHorizonCommand = new DelegateCommand(() =>
			{
				DTrackManager.UnOrientItem(model.Name);
			});

			#endregion
		}

        // -----------

        void OnChanged()
        {
            // PilotDTrackVM subscribes here and answers with DTrackManager.FireItemsChanged.
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        void RaiseInfoChanged()
		{
            // The status is looked up by the item's current name.
            _lastStatus = DTrackManager.GetStatus(Model.Name);

            // re-evaluate the number of bodies and flysticks

            // get the # bodies connected
            _BodiesCount = DTrackManager.GetBodiesCount();

            // get the # flysticks connected
            _FlysticksCount = DTrackManager.GetFlysticksCount();

            // Body uses the body count and any other type uses the flystick count.
            var numDevice = Model.Type == Types.Body ? _BodiesCount : _FlysticksCount;
            
            // Notifies only on a change. For example, going from 0 to 2 bodies enables the
            // ComboBox, rebuilds Indices as 0 and 1, and re-reads Index so the selection rebinds
            // to the new list.
            if (numDevice != _NbDevice)
            {
                _NbDevice = numDevice;
                RaisePropertyChanged("CBEnab");         // enable or disable body index ComboBox

                RaisePropertyChanged("Indices");

                RaisePropertyChanged("Index");
            }

            // Raised on every tick, whether or not the status changed.
            RaisePropertyChanged("TrackerInfo");
        }

	}
}

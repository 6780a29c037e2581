/*
 * Wraps one VRPNItemConfig for editing, with tracker, analog and button server names read and
 * written on the model. Each edit that touches the connection raises Changed, so the owning list
 * can restart VRPNManager. The analog and button sources each get three bool flags (disabled, same
 * server as the tracker, separate server), all derived by comparing server names. Setting a flag
 * true rewrites the server name and re-notifies all three flags. A 500 ms thread-pool timer caches
 * the item's status from VRPNManager and refreshes the tracker, analog and button info strings.
 */
using System;
using System.Threading;
using System.Linq;
using System.Windows.Input;
using Sylano.VSN.Infra.Localization;
using Sylano.Math3D;
using Sylano.VSN.Cave.Service;
using Sylano.VSN.Cave.Model;
using Prism.Mvvm;
using Prism.Commands;

namespace Sylano.VSN.Cave.ViewModel
{
	internal class PilotVRPNItemVM : BindableBase
	{
		#region members

		/// <summary>
		/// Replaced by each timer tick; the info getters copy it to a local before the null check.
		/// </summary>
		private TrackedItemStatus _lastStatus;
		private Timer _timer;

		#endregion

		#region events
		public event EventHandler Changed;
		#endregion

		#region properties

		public VRPNItemConfig Model { get; private set; }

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

		#region tracker

		public string TrackerServer
		{
			get { return Model.TrackerServer; }
			set
			{
				Model.TrackerServer = value;
				RaisePropertyChanged("TrackerServer");

				// The tracker name feeds the OnTracker and Separate comparisons for both analog
				// and button, so all six flags are re-notified.
				RaiseAnalogChange();
				RaiseButtonChange();

				OnChanged();
			}
		}

		public System.Collections.Generic.IEnumerable<string> Sensors
		{
			// Always ten fixed choices, "0" through "9", whatever the server reports.
			get { return Enumerable.Range(0, 10).Select(item => item.ToString()); }
		}

		public int TrackerSensor
		{
			get { return Model.TrackerSensor; }
			set
			{
				Model.TrackerSensor = value;
				RaisePropertyChanged("TrackerSensor");

				// The sensor does not enter the flag comparisons, but the flags are re-notified
				// the same way as for the server.
				RaiseAnalogChange();
				RaiseButtonChange();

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
		#endregion

		#region analog

		public string AnalogServer
		{
			get { return Model.AnalogServer; }
			set
			{
				Model.AnalogServer = value;
				RaisePropertyChanged("AnalogServer");

				RaiseAnalogChange();

				OnChanged();
			}
		}

		public bool AnalogDisabled
		{
			// Null, not an empty string, means disabled; an empty analog name counts as Separate
			// when it differs from the tracker name.
			get { return Model.AnalogServer == null; }
			set
			{
				// Writes of false are ignored; a source leaves the disabled state only when
				// another flag is set true.
				if (!value)
					return;

				Model.AnalogServer = null;

				RaiseAnalogChange();

				OnChanged();
			}
		}

		public bool AnalogOnTracker
		{
			// With a null tracker name, ?.Length yields null and null > 0 is false, so a missing
			// tracker never counts as shared.
			get { return (Model.TrackerServer?.Length > 0 && Model.AnalogServer == Model.TrackerServer); }
			set
			{
				// There must be a tracker name to copy; without one the request is ignored and the
				// flags keep their values.
				if (!value || String.IsNullOrEmpty(Model.TrackerServer))
					return;

				Model.AnalogServer = Model.TrackerServer;

				RaiseAnalogChange();
				OnChanged();
			}
		}

		public bool AnalogSeparate
		{
			// Example: tracker "tracker@localhost" with analog "tracker_2@localhost" is Separate;
			// an analog name equal to the tracker name is OnTracker instead.
			get { return (Model.AnalogServer != null && Model.AnalogServer != Model.TrackerServer); }
			set
			{
				if (!value || String.IsNullOrEmpty(Model.TrackerServer))
					return;

				// This goes through the AnalogServer setter, which already re-notifies the flags
				// and raises Changed, so Changed fires twice here.
				AnalogServer = ComputeDifferentTrackerName(Model.TrackerServer);

				OnChanged();
			}
		}
		#endregion

		#region button

		public string ButtonServer
		{
			get { return Model.ButtonServer; }
			set
			{
				Model.ButtonServer = value;
				RaisePropertyChanged("ButtonServer");

				RaiseButtonChange();

				OnChanged();
			}
		}

		public bool ButtonDisabled
		{
			get { return Model.ButtonServer == null; }
			set
			{
				if (!value)
					return;

				Model.ButtonServer = null;

				RaiseButtonChange();

				OnChanged();
			}
		}

		public bool ButtonOnTracker
		{
			get { return (Model.ButtonServer?.Length > 0 && Model.ButtonServer == Model.TrackerServer); }
			set
			{
                if (!value || String.IsNullOrEmpty(Model.TrackerServer))
					return;

				Model.ButtonServer = Model.TrackerServer;

				RaiseButtonChange();
				OnChanged();
			}
		}

		public bool ButtonSeparate
		{
			get { return (Model.ButtonServer != null && Model.ButtonServer != Model.TrackerServer); }
			set
			{
				if (!value || String.IsNullOrEmpty(Model.TrackerServer))
					return;

				// As with analog, the ButtonServer setter already raises Changed, so it fires
				// twice.
				ButtonServer = ComputeDifferentTrackerName(Model.TrackerServer);

				OnChanged();
			}
		}
		#endregion

		public float PositionAdjustX
		{
			get { return Model.PositionAdjust.X; }
			set
			{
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

		public int AverageItems
		{
			get { return Model.AverageItems; }
			set
			{
				Model.AverageItems = value;
				RaisePropertyChanged("AverageItems");
			}
		}

		public string TrackerInfo
		{
			get
			{
				var status = _lastStatus;
				if (status == null)
					return String.Empty;

				return TranslateEngine.GetString("VSNCave","STR_Position") + " " + status.Basis.O.ToString() + "\n" +
					TranslateEngine.GetString("VSNCave", "STR_GroundAngle") + String.Format(" {0}\n", MathHelper.RadianToDegree(status.Basis.W.Angle(Vector3.ZAxis))) +
					TranslateEngine.GetString("VSNCave", "STR_PitchOrientation") + String.Format(" {0}", MathHelper.RadianToDegree(status.Basis.W.Angle(Vector3.YAxis)));
			}
		}

		public string AnalogInfo
		{
			get
			{
				var status = _lastStatus;
				// Reads the first two analog channels, so the status must carry at least two
				// entries.
				if (status == null) return String.Empty;
				else return TranslateEngine.GetString("VSNCave", "STR_Analog") + $" {status.Analogs[0]} / {status.Analogs[1]}";
			}
		}

		public string ButtonInfo
		{
			get
			{
				Func<bool, string> boolToNumber = (value) => (value ? "1" : "0");

				var status = _lastStatus;
				if (status == null)
					return string.Empty;

				string info = String.Empty;

				// Example: buttons {0: true, 1: false} give "Buttons : [0 : 1]   [1 : 0]  "; no
				// buttons give an empty string with no prefix.
				foreach (var button in status.Buttons)
				{
					info += $" [{button.Key} : {boolToNumber(button.Value)}]  ";
				}

				if (info.Length > 0)
					info = "Buttons :" + info;

				return info;
			}
		}

		#endregion

		#region commands

		public ICommand SetHorizonCommand { get; private set; }
		public ICommand ClearHorizonCommand { get; private set; }
		#endregion

		#region constructor

		public PilotVRPNItemVM(VRPNItemConfig model)
		{
			Model = model;

			// No initial delay and a 500 ms period; the callback runs on a thread-pool thread, and
			// the field keeps the timer referenced.
			_timer = new Timer(blank => { RaiseInfoChanged(); }, null, 0, 500);

			#region commands

			SetHorizonCommand = new DelegateCommand(() =>
			{
				VRPNManager.OrientItem(model.Name);
			});

			ClearHorizonCommand = new DelegateCommand(() =>
			{
				VRPNManager.UnOrientItem(model.Name);
			});

            #endregion
        }
        #endregion

        #region private methods

        private string ComputeDifferentTrackerName(string sourceName)
        {
            // Example: "tracker@localhost" gives two parts and becomes "tracker_2@localhost"; a
            // name with no '@', or with more than one such as "a@b@c", just gets "_2" appended.
            var split = sourceName.Split(new[]{'@'}, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length == 2)
                return split[0] + "_2" + "@" + split[1];

            return sourceName + "_2";
        }

        void OnChanged()
		{
			// PilotVRPNVM subscribes here to restart VRPNManager.
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		void RaiseAnalogChange()
		{
			RaisePropertyChanged("AnalogSeparate");
			RaisePropertyChanged("AnalogDisabled");
			RaisePropertyChanged("AnalogOnTracker");
		}

		void RaiseButtonChange()
		{
			RaisePropertyChanged("ButtonSeparate");
			RaisePropertyChanged("ButtonDisabled");
			RaisePropertyChanged("ButtonOnTracker");
		}

		void RaiseInfoChanged()
		{
			// The status is looked up by the current name, so after a rename the next tick shows
			// the renamed item's status.
			_lastStatus = VRPNManager.GetStatus(Model.Name);

			RaisePropertyChanged("TrackerInfo");
			RaisePropertyChanged("AnalogInfo");
			RaisePropertyChanged("ButtonInfo");
		}
        #endregion
    }
}

/*
 * Keeps a static list of VRPN items. Each item opens up to three remotes, for tracker, analog and
 * button, from the server names in its config. Update takes the lock and polls every remote. The
 * handlers wired in Storage.Init then turn the reports into pose, stick and button values in the
 * item's TrackedItemStatus, which GetStatus returns by reference. Restart and Clear dispose the
 * remotes: Restart rebuilds them from the current config, and Clear empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sylano.VSN.Cave.Service
{
	using Model;
	using Math3D;

	using Vrpn;

	internal static class VRPNManager
	{
		#region Public

		/// <summary>
		/// Raised by Restart after the lock is released, with a null sender.
		/// </summary>
		internal static event EventHandler Restarted;

		/// <summary>
		/// Deferred query over all registered items; it runs when enumerated.
		/// </summary>
		internal static IEnumerable<string> AvailableItems
		{
			get
			{
				return from item in _items
							 select item.Config.Name;
			}
		}

		/// <summary>
		/// Returns the live status object or null for an unknown name; with duplicate names the
		/// first one registered wins.
		/// </summary>
		internal static TrackedItemStatus GetStatus(string name)
		{
			lock (_mutex)
			{
				return (from item in _items
						where item.Config.Name == name
						select item.Status).FirstOrDefault();
			}
		}

		/// <summary>
		/// Only arms a flag: the horizon is taken from the next tracker report for the configured
		/// sensor.
		/// </summary>
		internal static void OrientItem(string name)
		{
			lock (_mutex)
			{
				var local_item = (from item in _items
													where item.Config.Name == name
													select item).FirstOrDefault();

				if (local_item == null)
					return;

				local_item.Orient();
			}
		}
		internal static void UnOrientItem(string name)
		{
			lock (_mutex)
			{
				var local_item = (from item in _items
													where item.Config.Name == name
													select item.Config).FirstOrDefault();

				if (local_item != null)
					local_item.TrackerHorizon = Matrix4.Identity;
			}
		}

		/// <summary>
		/// The remotes are opened before the item joins the list, so every listed item is already
		/// listening.
		/// </summary>
		internal static void AddItem(VRPNItemConfig itemConfig)
		{
			lock (_mutex)
			{
				Storage storage = new Storage(itemConfig);
				storage.Init();
				_items.Add(storage);
			}
		}
		/// <summary>
		/// Matches by config instance; the item's remotes are disposed before the entry is dropped.
		/// </summary>
		internal static void RemoveItem(VRPNItemConfig itemConfig)
		{
			lock (_mutex)
			{
				var itemStorage = (from item in _items
													 where item.Config == itemConfig
													 select item).FirstOrDefault();
				if (itemStorage != null)
				{
					itemStorage.Shutdown();
					_items.Remove(itemStorage);
				}
			}
		}

		/// <summary>
		/// Each item's remotes are disposed and then recreated from the current config values, so a
		/// changed server name takes effect here.
		/// </summary>
		internal static void Restart()
		{
			lock (_mutex)
			{
				foreach (var item in _items)
				{
					item.Shutdown();
					item.Init();
				}
			}

			if (Restarted != null)
				Restarted(null, EventArgs.Empty);
		}

		/// <summary>
		/// Disposes every remote before emptying the list.
		/// </summary>
		internal static void Clear()
		{
			lock (_mutex)
			{
				foreach (var item in _items)
					item.Shutdown();

				_items.Clear();
			}
		}

		// RUNNER
	  internal static void Update()
		{
			// Polls every remote under the lock; the handlers wired in Storage.Init write the
			// reported changes into Status.
			lock (_mutex)
			{
				foreach (var item in _items)
					item.Update();
			}
		}

		#endregion Public

		/// <summary>
		/// Per-item state: the three optional remotes, the pending orient flag, the status handed
		/// out by GetStatus and the pose history used for smoothing.
		/// </summary>
		private class Storage
		{
			private TrackerRemote _tracker;
			private AnalogRemote _analog;
			private ButtonRemote _button;

			private bool _orientOnNextState;

			internal VRPNItemConfig Config
			{
				get;
				private set;
			}
			internal TrackedItemStatus Status
			{
				get;
				private set;
			}

			private List<Basis3> _averager = new List<Basis3>();

			internal Storage(VRPNItemConfig config)
			{
				Config = config;
				Status = new TrackedItemStatus() { Name = config.Name };
			}

			/// <summary>
			/// Only servers with a non-empty name get a remote. The others stay null, and the
			/// null-conditional calls in Update and Shutdown skip them.
			/// </summary>
			internal void Init()
			{
				if (String.IsNullOrEmpty(Config.TrackerServer) == false)
				{
					_tracker = new TrackerRemote(Config.TrackerServer);
					_tracker.MuteWarnings = true;

					_tracker.PositionChanged += (object sender, TrackerChangeEventArgs args) =>
					{
						UpdateBasis(args);
					};
				}

				if (String.IsNullOrEmpty(Config.AnalogServer) == false)
				{
					_analog = new AnalogRemote(Config.AnalogServer);
					_analog.MuteWarnings = true;

					_analog.AnalogChanged += (object sender, AnalogChangeEventArgs args) =>
					{
						UpdateAnalog(args);
					};
				}

				if (String.IsNullOrEmpty(Config.ButtonServer) == false)
				{
					_button = new ButtonRemote(Config.ButtonServer);
					_button.MuteWarnings = true;

					_button.ButtonChanged += (object sender, ButtonChangeEventArgs args) =>
					{
						UpdateButtons(args);
					};
				}
			}
			internal void Update()
			{
				_tracker?.Update();
				_analog?.Update();
				_button?.Update();
			}
			/// <summary>
			/// Nulling the fields lets Init run again afterwards, as Restart does.
			/// </summary>
			internal void Shutdown()
			{
				_tracker?.Dispose();
				_analog?.Dispose();
				_button?.Dispose();

				_tracker = null;
				_analog = null;
				_button = null;
			}

			internal void Orient()
			{
				_orientOnNextState = true;
			}

			private void UpdateBasis(TrackerChangeEventArgs args)
			{
				// A tracker server can report several sensors through this event; only the
				// configured sensor updates this item.
				if (args.Sensor != Config.TrackerSensor)
					return;

				// The VRPN values are doubles and are narrowed to float for the Math3D types.
				Vector3 p = new Vector3((float)args.Position.X, (float)args.Position.Y, (float)args.Position.Z);
				Vector4 q = new Vector4((float)args.Orientation.X, (float)args.Orientation.Y, (float)args.Orientation.Z, (float)args.Orientation.W);

				Matrix4 m = CommonItemOperations.MatrixFromOrientedPositionQuaternion(p, q, Config.TrackerOrientation);

				// Stores the inverse of only the rotation part of this report. Every later report,
				// this one included, is multiplied by it in OrientAndAdjustBasis.
				if (_orientOnNextState)
				{
					Config.TrackerHorizon = m.WithoutTranslation.Inversed;
					_orientOnNextState = false;
				}

				Basis3 result = CommonItemOperations.OrientAndAdjustBasis(m, Config.TrackerHorizon, Config.PositionAdjust, Config.OrientationAdjust);

				_orientOnNextState = false;

				// 0 skips averaging; a positive count averages that many recent poses.
				if(Config.AverageItems == 0)
				{
					Status.Basis = result;
					return;
				}
					
				Status.Basis = CommonItemOperations.PushAndAverageBasis(result, _averager, Config.AverageItems);
			}
			private void UpdateAnalog(AnalogChangeEventArgs args)
			{
				float x = 0, y = 0;
				// Two channels use 0 and 1, and four use 2 and 3. Any other count leaves x and y
				// at 0, which the dead zone below turns into a zero output.
				if (args.Channels.Length == 2) // PowerWall
				{
					x = (float)args.Channels[0];
					y = (float)args.Channels[1];
				}
				if (args.Channels.Length == 4) // Cave
				{
					x = (float)args.Channels[2];
					y = (float)args.Channels[3];
				}

				float len2 = x * x + y * y;
				// The dead zone works on the squared length: 0.1 is about 0.316 squared, so a
				// stick pushed less than that reads as centred.
				if (len2 < 0.1) // Ignore length < 0.316228
				{
					Status.Analogs[0] = 0;
					Status.Analogs[1] = 0;
					return;
				}

				float len = (float)Math.Sqrt(len2);
				// The output magnitude is length raised to 1 + AXE_POW, and the direction is kept.
				// For example, x = 0.5, y = 0 gives norm = 0.5 * 0.25 / 0.5 = 0.25 and an output
				// of 0.125. Lengths above 1 are clamped, so x = 0.6, y = 0.8 stays 0.6, 0.8.
				float length = (float)Math.Min(len, 1.0); // [0.316228..1]
													  // Attention ! On applique une puissance pour "ralentir"
				float norm = length * (float)Math.Pow(length, AXE_POW) / len;

				Status.Analogs[0] = x * norm;
				Status.Analogs[1] = y * norm;
			}
			private void UpdateButtons(ButtonChangeEventArgs args)
			{
				// Button numbers from the server become dictionary keys; a released button stays
				// in the dictionary as false rather than being removed.
				Status.Buttons[args.Button] = args.IsPressed;
			}
		}

		/// <summary>
		/// Exponent for the stick response curve in UpdateAnalog; with 2 the output magnitude is
		/// the cube of the stick length.
		/// </summary>
		private const float AXE_POW = 2.0f;

		private static object _mutex = new object();

		private static List<Storage> _items = new List<Storage>();
	}
}

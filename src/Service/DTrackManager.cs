/*
 * Keeps a static list of DTrack bodies and flysticks that are all read from one DTrackReader,
 * which Init creates on a port. Each Update takes the lock, reads one frame and lets every Storage
 * pull its own slot by Config.Index. A Storage turns that slot's translation and quaternion into a
 * matrix through CommonItemOperations, applies the horizon and the adjustments, optionally
 * averages the result and writes it into its TrackedItemStatus. Flysticks also copy their buttons
 * and axes. GetStatus hands out that same status object, so callers see each later Update. Init
 * must run before Update, because _reader starts null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Sylano.VSN.Cave.Service
{
	using Model;
	using Math3D;

	using Sylano.DTrack;

	internal static class DTrackManager
	{
		#region Public

		/// <summary>
		/// Raised only by FireItemsChanged, with a null sender and empty args.
		/// </summary>
		internal static event EventHandler Restarted;

		/// <summary>
		/// Re-raises the current reader's LastErrorChanged with the reader's own sender and args;
		/// each Init call hooks the new reader.
		/// </summary>
		internal static event EventHandler LastErrorChanged;

		/// <summary>
		/// Deferred query: it runs when enumerated, so it lists whichever Body items are registered
		/// at that moment.
		/// </summary>
		internal static IEnumerable<string> AvailableBodies
		{
			get
			{
				return from item in _items
							 where item.Config.Type == Model.Types.Body
							 select item.Config.Name;
			}
		}
		internal static IEnumerable<string> AvailableFlysticks
		{
			get
			{
				return from item in _items
							 where item.Config.Type == Model.Types.Flystick
							 select item.Config.Name;
			}
		}

		/// <summary>
		/// Read from the reader that Init created; _reader is null before Init runs.
		/// </summary>
		internal static DTrackError LastErrorMessage
		{
			get { return _reader.LastError; }
		}

		/// <summary>
		/// Returns the item's live status, which Update keeps overwriting, or null for an unknown
		/// name; with duplicate names the first one registered wins.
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
		/// Length of the reader's last Bodies array, or 0 when it has none yet; Storage uses these
		/// counts to bounds-check Config.Index.
		/// </summary>
		internal static int GetBodiesCount()
		{
			if (_reader.Bodies != null)
				return _reader.Bodies.Length;
			return 0;
		}
		internal static int GetFlysticksCount()
		{
			if (_reader.Flysticks != null)
				return _reader.Flysticks.Length;
			return 0;
		}

		/// <summary>
		/// Only arms a flag: the horizon changes on the next Update that finds the item's slot. An
		/// unknown name is ignored.
		/// </summary>
		internal static void OrientItem(string name)
		{
			(from item in _items
			 where item.Config.Name == name
			 select item).FirstOrDefault()?.Orient();
		}
		/// <summary>
		/// Restores the identity horizon at once, so later poses get no horizon correction.
		/// </summary>
		internal static void UnOrientItem(string name)
		{
			var local_item = (from item in _items
												where item.Config.Name == name
												select item.Config).FirstOrDefault();

			if (local_item != null)
				local_item.TrackerHorizon = Matrix4.Identity;
		}

		/// <summary>
		/// Each call makes its own Storage with a fresh status and an empty averaging list, so
		/// adding the same config twice gives two entries.
		/// </summary>
		internal static void AddItem(DTrackItemConfig itemConfig)
		{
			lock (_mutex)
			{
				Storage storage = new Storage(itemConfig);
				_items.Add(storage);
			}
		}
		/// <summary>
		/// Matches the exact config instance passed to AddItem, not its name, and removes the first
		/// such entry.
		/// </summary>
		internal static void RemoveItem(DTrackItemConfig itemConfig)
		{
			lock (_mutex)
			{
				var itemStorage = (from item in _items
													 where item.Config == itemConfig
													 select item).FirstOrDefault();
				if (itemStorage != null)
					_items.Remove(itemStorage);
			}
		}

		/// <summary>
		/// A reader left from an earlier call is shut down before the new one for this port is
		/// made.
		/// </summary>
		internal static void Init(int port)
		{
			if(_reader != null)
				_reader.Shutdown();

			_reader = new DTrackReader(port);
			_reader.LastErrorChanged += (sender, args) => LastErrorChanged?.Invoke(sender, args);
		}

		internal static void FireItemsChanged()
		{
			Restarted?.Invoke(null, EventArgs.Empty);
		}

		internal static void Clear()
		{
			lock (_mutex)
			{
				_items.Clear();
			}
		}

		// RUNNER
	  internal static void Update()
		{
			lock (_mutex)
			{
				// One Read per Update; every item then takes its slot from that same frame while
				// the lock keeps the list unchanged.
				_reader.Read();

				foreach (var item in _items)
					item.Update(_reader);
			}
		}

		#endregion Public

		private static DTrackReader _reader = null;

		/// <summary>
		/// Per-item state: the config, the status handed out by GetStatus, the pending orient flag
		/// and the pose history used for smoothing.
		/// </summary>
		private class Storage
		{
			private bool _orientOnNextState;

			internal DTrackItemConfig Config
			{
				get;
				set;
			}
			internal TrackedItemStatus Status
			{
				get;
				set;
			}

			private List<Basis3> _averager = new List<Basis3>();

			internal Storage(DTrackItemConfig config)
			{
				Config = config;
				Status = new TrackedItemStatus() { Name = config.Name };
			}

			/// <summary>
			/// The pose is refreshed for every item; buttons and axes only for flysticks.
			/// </summary>
			internal void Update(DTrackReader reader)
			{
				UpdateVisibility(reader);
				UpdateBasis(reader);

				if (Config.Type == Model.Types.Flystick)
				{
					UpdateButtons(reader);
					UpdateAnalog(reader);
				}
			}

			internal void Orient()
			{
				_orientOnNextState = true;
			}

			/// <summary>
			/// When there is no array yet or the index is past its end, Visible keeps its last
			/// value.
			/// </summary>
			private void UpdateVisibility(DTrackReader reader)
			{
				if (Config.Type == Model.Types.Body)
				{
					if (reader.Bodies == null || GetBodiesCount() <= Config.Index)
						return;
					Status.Visible = reader.Bodies[Config.Index].Visible;
				}
				if (Config.Type == Model.Types.Flystick)
				{
					if (reader.Flysticks == null || GetFlysticksCount() <= Config.Index)
						return;
					Status.Visible = reader.Flysticks[Config.Index].Visible;
				}
			}

			private void UpdateBasis(DTrackReader reader)
			{
				Vector3 localTranslation = new Vector3();
				Vector4 LocalQuaternion = new Vector4();

				// A missing slot returns early, so Status.Basis keeps its previous pose instead of
				// being rebuilt from zero vectors.
				if (Config.Type == Model.Types.Body)
				{
					if (reader.Bodies == null || GetBodiesCount() <= Config.Index)
						return;

					localTranslation = reader.Bodies[Config.Index].Translation;
					LocalQuaternion = reader.Bodies[Config.Index].Quaternion;
				}
				if (Config.Type == Model.Types.Flystick)
				{
					if (reader.Flysticks == null || GetFlysticksCount() <= Config.Index)
						return;

					localTranslation = reader.Flysticks[Config.Index].Translation;
					LocalQuaternion = reader.Flysticks[Config.Index].Quaternion;
				}

				Matrix4 m = CommonItemOperations.MatrixFromOrientedPositionQuaternion(
											localTranslation,
											LocalQuaternion,
											Config.TrackerOrientation);

				// Stores the inverse of only the rotation part of the current pose.
				// OrientAndAdjustBasis multiplies it after every later raw matrix, this one
				// included.
				if (_orientOnNextState)
				{
					Config.TrackerHorizon = m.WithoutTranslation.Inversed;
					_orientOnNextState = false;
				}

				Basis3 result = CommonItemOperations.OrientAndAdjustBasis(m, Config.TrackerHorizon, Config.PositionAdjust, Config.OrientationAdjust);

				// 0 skips averaging. A positive count smooths over that many recent poses: for
				// example, 3 averages the U, V, W and O vectors of the last three frames.
				if (Config.AverageItems == 0)
				{
					Status.Basis = result;
					return;
				}


				Status.Basis = CommonItemOperations.PushAndAverageBasis(result, _averager, Config.AverageItems);
			}

			private void UpdateButtons(DTrackReader reader)
			{
				if (reader.Flysticks == null || reader.Flysticks.Length <= Config.Index)
					return;

				// Button keys are positions in the reader's Buttons sequence, counted from 0; each
				// frame overwrites them and none are removed.
				int buttonIndex = 0;
				foreach (bool button in reader.Flysticks[Config.Index].Buttons)
				{
					Status.Buttons[buttonIndex] = button;
					++buttonIndex;
				}
			}
			private void UpdateAnalog(DTrackReader reader)
			{
				if (reader.Flysticks == null || reader.Flysticks.Length <= Config.Index)
					return;

				// Axis values are written into Analogs in order, starting at slot 0.
				int analogIndex = 0;
				foreach (float axe in reader.Flysticks[Config.Index].Axis)
				{
					Status.Analogs[analogIndex] = axe;
					++analogIndex;
				}
			}
		}

		

		private static List<Storage> _items = new List<Storage>();
		private static object _mutex = new object();
	}
}

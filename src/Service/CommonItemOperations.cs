using System.Collections.Generic;
using System.Linq;

namespace Sylano.VSN.Cave.Service
{
	using Math3D;

	/// <summary>
	/// Shared pose maths for both tracker managers: axis remapping, levelling, calibration offsets
	/// and smoothing.
	/// </summary>
	internal static class CommonItemOperations
	{
		private const float S_2_2 = 0.70710678f; // Sqrt(2) / 2 = 1.4142136 / 2

		/// <summary>
		/// Remaps the tracker's axes into the application's Y-up axes, then builds translation
		/// times rotation. An orientation not listed leaves position and quaternion unchanged.
		/// </summary>
		public static Matrix4 MatrixFromOrientedPositionQuaternion(Vector3 position, Vector4 quaternion, TrackedItemOrientation orientation)
		{
			switch (orientation)
			{
				case TrackedItemOrientation.Z_UP_X_LEFT:
					position = new Vector3(-position.X, position.Z, position.Y);
					quaternion = new Vector4(quaternion.Y, -quaternion.X, quaternion.W, -quaternion.Z);
					quaternion = new Vector4(-quaternion.X, quaternion.Z, quaternion.Y, quaternion.W);
					break;

				case TrackedItemOrientation.Z_UP_X_RIGHT:
					position = new Vector3(position.X, position.Z, -position.Y);
					quaternion = new Vector4(quaternion.X, quaternion.Z, -quaternion.Y, quaternion.W);
					break;

				case TrackedItemOrientation.Z_UP_Y_LEFT:
					position = new Vector3(-position.Y, position.Z, -position.X);
					// Both Y variants mix the quaternion components with Sqrt(2)/2 before
					// swizzling, so the result also carries an extra fixed rotation and not only
					// an axis swap.
					quaternion = new Vector4(S_2_2 * (quaternion.Y + quaternion.X), S_2_2 * (quaternion.Y - quaternion.X),
																	 S_2_2 * (quaternion.W + quaternion.Z), S_2_2 * (quaternion.W - quaternion.Z));
					quaternion = new Vector4(-quaternion.Y, quaternion.Z, -quaternion.X, quaternion.W);
					break;

				case TrackedItemOrientation.Z_UP_Y_RIGHT:
					position = new Vector3(position.Y, position.Z, position.X);
					quaternion = new Vector4(S_2_2 * (quaternion.X - quaternion.Y), S_2_2 * (quaternion.X + quaternion.Y),
																	 S_2_2 * (quaternion.Z - quaternion.W), S_2_2 * (quaternion.W + quaternion.Z));
					quaternion = new Vector4(quaternion.Y, quaternion.Z, quaternion.X, quaternion.W);
					break;
			}

			return Matrix4.InitTranslation(position) *
						 Matrix4.InitQuaternion(quaternion);
		}

		public static Basis3 OrientAndAdjustBasis(Matrix4 raw, Matrix4 TrackerHorizon, Vector3 PositionAdjust, Vector2 OrientationAdjust)
		{
			// Multiplication order matters: horizon correction comes first, then the X tilt, then
			// the Y turn.
			Basis3 result = new Basis3(raw * TrackerHorizon * Matrix4.InitRotationX(OrientationAdjust.X) * Matrix4.InitRotationY(OrientationAdjust.Y));
			// The offset is in the item's own frame, so PositionAdjust (0, 0, 0.1) moves O by 0.1
			// along the rotated W axis.
			result.O += result.U * PositionAdjust.X + result.V * PositionAdjust.Y + result.W * PositionAdjust.Z;
			return result;
		}

		/// <summary>
		/// Average a basis over the last n position for smoothing effect
		/// </summary>
		/// <param name="item">The item to register into the averager</param>
		/// <param name="averager">The averager more than one item</param>
		/// <param name="averageItems">Averaging last n position from averager</param>
		public static Basis3 PushAndAverageBasis(Basis3 item, List<Basis3> averager, int averageItems)
		{
			// The list is kept between calls and changed here, so each tracked item needs its own
			// list.
			averager.Add(item);

			// The list keeps averageItems entries, so averageItems = 5 averages the last 5 poses.
			// With averageItems of 0 or less it empties and the raw item is returned.
			while (averager.Count > averageItems)
			{
				averager.RemoveAt(0);
				if (averager.Count == 0)
					return item;
			}

			Vector3 sU = Vector3.Zero;
			Vector3 sV = Vector3.Zero;
			Vector3 sW = Vector3.Zero;
			Vector3 sO = Vector3.Zero;
			// Each axis is averaged on its own, so the result may be neither orthonormal nor unit
			// length.
			foreach (var elem in averager)
			{
				sU += elem.U;
				sV += elem.V;
				sW += elem.W;
				sO += elem.O;
			}

			// Not using average.*({IEnumerable} as all are Vector3 * float * float shouldn't result in a double, therefore it won't cast.
			float count = averager.Count;
			sU /= count;
			sV /= count;
			sW /= count;
			sO /= count;

			return new Basis3(sU, sV, sW, sO);
		}
	}
}

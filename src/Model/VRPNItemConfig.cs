/*
 * Settings for one VRPN item: the tracker, analog and button servers to open (empty names are
 * skipped), the sensor to accept, and the axis mapping, horizon, offsets and smoothing for its
 * pose.
 */
namespace Sylano.VSN.Cave.Model
{
	using Sylano.Math3D;
	using Sylano.VSN.Cave.Service;

	public class VRPNItemConfig
	{
		public string Name { get; set; }

		public string TrackerServer { get; set; }
		public int TrackerSensor { get; set; }
		public TrackedItemOrientation TrackerOrientation { get; set; }

		public string AnalogServer { get; set; }

		public string ButtonServer { get; set; }

		public Vector3 PositionAdjust { get; set; }
		public Vector2 OrientationAdjust { get; set; }

		public int AverageItems { get; set; }
		public Matrix4 TrackerHorizon { get; set; } = Matrix4.Identity;
	}
}

/*
 * Settings for one DTrack item: which body or flystick slot to read, how its axes are mapped, and
 * the horizon, offsets and smoothing applied to its pose.
 */
using System;

namespace Sylano.VSN.Cave.Model
{
	using Sylano.Math3D;
	using Sylano.VSN.Cave.Service;

	internal class DTrackItemConfig
	{
		public string Name { get; set; }
		public TrackedItemOrientation TrackerOrientation { get; set; }

		public Types Type { get; set; }
		public int Index { get; set; }

		public Vector3 PositionAdjust { get; set; }
		public Vector2 OrientationAdjust { get; set; }

		public int AverageItems { get; set; }
		public Matrix4 TrackerHorizon { get; set; } = Matrix4.Identity;
	}
}

/*
 * Latest state of one tracked item, shared by reference and overwritten in place by the managers:
 * visibility, pose, two analog axes and buttons by number.
 */
using System.Collections.Generic;

namespace Sylano.VSN.Cave.Model
{
	using Math3D;

	internal class TrackedItemStatus
	{
		public string Name { get; set; }

		public bool Visible { get; set; }

		public Basis3 Basis
		{
			get;
			set;
		} = Basis3.World;

		public float[] Analogs
		{
			get;
			private set;
		} = new float[2];

		public Dictionary<int, bool> Buttons
		{
			get;
			private set;
		} = new Dictionary<int, bool>();
	}
}

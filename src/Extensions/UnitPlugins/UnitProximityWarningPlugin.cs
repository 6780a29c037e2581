/*
 * Keeps the latest proximity warning strength and color from an apply packet and passes them to
 * the proximity warning compositer each time ConfigureRender runs.
 */
namespace Sylano.VSN.Cave.Extensions.UnitPlugins
{
	using System.Collections.Generic;

	using Sylano.VSN.Cave.Packeting.ProximityWarning;
	using Sylano.VSN.Infra.Interfaces.Communication;
	using Sylano.VSN.Infra.Interfaces.Extension;
	using Sylano.VSN.Infra.Model.Rendering;
	using Sylano.VSN.Infra.ClassExtensions;
	using Sylano.Math3D;
	using Sylano.VSN.Cave.Extensions.Rendering;

	internal class UnitProximityWarningPlugin : IUnitRenderPlugin
	{
		/// <summary>
		/// This starts at 0, which the compositer treats as off, so no grid shows before the first
		/// packet. The color defaults to white.
		/// </summary>
		private float _factor;
		private Vector3 _color = Vector3.One;
		private ProximityWarningCompositerExtension _compositer = new ProximityWarningCompositerExtension();
		
		public UnitProximityWarningPlugin(IPacketExchanger packetExchanger)
		{
			packetExchanger.RegisterReceiver(this);
		}

		public IEnumerable<RenderExtension> RenderExtensions => new RenderExtension[0];
		public IEnumerable<CompositerExtension> CompositerExtensions => new[] { _compositer };

		public void ConfigureRender()
		{
			_compositer.Factor = _factor;
			_compositer.Color = _color;
		}

		public void HandleApply(PacketApply packet)
		{
			_factor = packet.value;
			_color = packet.color.ToVector3();
		}
	}
}

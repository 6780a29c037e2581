/*
 * Turns the latest calibration warp packet into corner points and colors for the warp compositer.
 * HandleCalibrationWarp only stores the packet, and nothing reaches the compositer until
 * ConfigureRender copies the four corners and picks colors. Every edge is grey when the packet is
 * not current. Otherwise edges are blue, with the edges named by the mode in yellow, or, for a
 * corner mode, the matching corner point handed over for highlighting.
 */
using System.Collections.Generic;
using Sylano.Math3D;
using Sylano.VSN.Cave.Packeting.Calibration;
using Sylano.VSN.Cave.RenderCompositers;
using Sylano.VSN.Infra.Interfaces.Communication;
using Sylano.VSN.Infra.Interfaces.Extension;
using Sylano.VSN.Infra.Model.Rendering;
using Sylano.VSN.Infra.ClassExtensions;

namespace Sylano.VSN.Cave.Extensions.UnitPlugins
{
	internal class UnitCalibrationWarpPlugin : IUnitRenderPlugin
	{
		private PacketWarping _lastPacket;
		private readonly CalibrationWarpCompositerExtension _compositer = new CalibrationWarpCompositerExtension();

		public UnitCalibrationWarpPlugin(IPacketExchanger packetExchanger)
		{
			packetExchanger.RegisterReceiver(this);
		}

		public IEnumerable<RenderExtension> RenderExtensions => new RenderExtension[0];
		/// <summary>
		/// The same compositer instance, the one ConfigureRender updates, is returned on every
		/// read. This plugin adds no render extensions.
		/// </summary>
		public IEnumerable<CompositerExtension> CompositerExtensions => new[] { _compositer };

		public void ConfigureRender()
		{
			_compositer.Active = _lastPacket.active;
			_compositer.TopLeft = _lastPacket.topLeft.ToVector2();
			_compositer.TopRight = _lastPacket.topRight.ToVector2();
			_compositer.BottomLeft = _lastPacket.bottomLeft.ToVector2();
			_compositer.BottomRight = _lastPacket.bottomRight.ToVector2();

			var permanentColor = new Vector3(0.5f, 0.5f, 0.5f);
			var currentColor = new Vector3(0.2f, 0.2f, 1.0f);
			var highlightColor = new Vector3(1, 1, 0.2f);

			// Corner is cleared on each call so that a highlight from an earlier corner mode does
			// not persist. Only the corner cases below set it again.
			_compositer.Corner = null;
			_compositer.CornerColor = highlightColor;

			if (!_lastPacket.current)
			{
				_compositer.LeftColor = permanentColor;
				_compositer.RightColor = permanentColor;
				_compositer.TopColor = permanentColor;
				_compositer.BottomColor = permanentColor;
				_compositer.DiagonalColor = permanentColor;
				return;
			}

			_compositer.LeftColor = currentColor;
			_compositer.RightColor = currentColor;
			_compositer.TopColor = currentColor;
			_compositer.BottomColor = currentColor;
			_compositer.DiagonalColor = currentColor;

			// The corner cases read back the compositer corners assigned above, so those
			// assignments must come first. A mode value that matches no case leaves every edge
			// blue and no corner.
			switch ((CalibrationWarpMode)_lastPacket.mode)
			{
				case CalibrationWarpMode.Global:
					_compositer.LeftColor = highlightColor;
					_compositer.RightColor = highlightColor;
					_compositer.TopColor = highlightColor;
					_compositer.BottomColor = highlightColor;
					_compositer.DiagonalColor = highlightColor;
					break;
				case CalibrationWarpMode.Left:
					_compositer.LeftColor = highlightColor;
					break;
				case CalibrationWarpMode.Right:
					_compositer.RightColor = highlightColor;
					break;
				case CalibrationWarpMode.Top:
					_compositer.TopColor = highlightColor;
					break;
				case CalibrationWarpMode.Bottom:
					_compositer.BottomColor = highlightColor;
					break;
				case CalibrationWarpMode.TopLeft:
					_compositer.Corner = _compositer.TopLeft;
					break;
				case CalibrationWarpMode.TopRight:
					_compositer.Corner = _compositer.TopRight;
					break;
				case CalibrationWarpMode.BottomRight:
					_compositer.Corner = _compositer.BottomRight;
					break;
				case CalibrationWarpMode.BottomLeft:
					_compositer.Corner = _compositer.BottomLeft;
					break;
			}
		}

		public void HandleCalibrationWarp(PacketWarping packet)
		{
			_lastPacket = packet;
		}
	}
}

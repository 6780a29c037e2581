/*
 * Defines the calibration warp modes and a warping packet, identified by a fixed PacketId. The
 * packet carries flags, a mode integer and four corner vectors.
 */
using Sylano.VSN.Infra.Packeting;
using Sylano.VSN.Infra.Service;

namespace Sylano.VSN.Cave.Packeting.Calibration
{
    internal enum CalibrationWarpMode
    {
        Global = 0,
        /// <summary>
        /// Values after Global count up from 1 in declaration order, so TopLeft is 5 and
        /// BottomRight is 8.
        /// </summary>
        Top,
        Left,
        Bottom,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    [PacketId("{A81DE23D-4077-427E-9610-70C5FC321118}")]
    struct PacketWarping
    {
        public bool active;
        public bool current;
        public int mode;
        public rawVector2 topLeft;
        public rawVector2 topRight;
        public rawVector2 bottomLeft;
        public rawVector2 bottomRight;
    }
}

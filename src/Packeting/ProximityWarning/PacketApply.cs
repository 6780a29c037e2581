/*
 * Packet sent to each window on every proximity tick, carrying the 0 to 1 value and the raw
 * colour.
 */
using Sylano.VSN.Infra.Packeting;
using Sylano.VSN.Infra.Service;

namespace Sylano.VSN.Cave.Packeting.ProximityWarning
{
    [PacketId("{866BEDE7-562A-42D3-AFBE-2E0508A22E22}")]
    struct PacketApply
    {
        public float value;
        public rawVector3 color;
    }
}

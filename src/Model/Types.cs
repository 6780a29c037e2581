/*
 * Enum of two kinds: Body is 0 and Flystick is 1.
 */
namespace Sylano.VSN.Cave.Model
{
    public enum Types
    {
        Body = 0,
        Flystick,
    }
}

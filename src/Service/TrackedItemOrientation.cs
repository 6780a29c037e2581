/*
 * Axis conventions for tracked items; settings store the int value, and the default 0 means Y_UP.
 */
namespace Sylano.VSN.Cave.Service
{
    public enum TrackedItemOrientation
    {
        Y_UP = 0,
        Z_UP_X_LEFT = 1,
        Z_UP_X_RIGHT = 2,
        Z_UP_Y_LEFT = 3,
        Z_UP_Y_RIGHT = 4
    };
}

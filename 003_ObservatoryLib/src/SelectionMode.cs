/*
 * Selection shapes: XY, X alone, Y alone, or Free. XY = 0 is the default.
 */
namespace ObservatoryLib;

public enum SelectionMode
{
    XY, X, Y, Free
}

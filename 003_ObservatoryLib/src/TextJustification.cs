/*
 * Horizontal text alignment, valued Left = 0, Right = 1 and Center = 2, with Center declared last.
 */
namespace ObservatoryLib;

public enum TextJustification
{
    Left,

    Right,

    Center
}

/*
 * Which axes a distance uses: X only, Y only, or both, with XOnly as the default.
 */
namespace ObservatoryLib;

public enum XYDistType
{
    XOnly,

    YOnly,

    Both
}

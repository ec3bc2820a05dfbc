/*
 * A color bar's side (or Custom placement) and its running direction.
 */
namespace ObservatoryLib
{
    public enum ColorBarLocations { Left, Right, Top, Bottom, Custom }
    public enum ColorBarOrientation { Horizontal, Vertical }
}

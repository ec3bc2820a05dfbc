/*
 * Component labels for coordinate sets of one to three axes, some adding C.
 */
namespace ObservatoryLib
{
    public enum D1 { Only }
    public enum D2 { X, Y }
    public enum D2C { X, Y, C }
    public enum D3 { X, Y, Z }
    public enum D3C { X, Y, Z, C }
}

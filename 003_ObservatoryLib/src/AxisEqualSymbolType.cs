/*
 * Three display modes for an axis-equal symbol: none, auto-hide, always showing.
 */
namespace ObservatoryLib
{
    public enum AxisEqualSymbolType { None, AutoHide, AlwaysShowing }
}

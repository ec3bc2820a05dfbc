/*
 * Selectable color maps by name. Custom sits among the fixed palettes.
 */
namespace ObservatoryLib
{
    public enum ColorMapType
    {
        Rainbow,
        DarkRainbow,
        Gray,
        Blackbody,
        Custom,
        BlueRed,
        Magma,
        Inferno,
        Plasma,
        Viridis,
        Cividis
    }
}

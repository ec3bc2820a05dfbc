/*
 * Converts a data value to a GLColor, or to a GL-space double.
 */
namespace ObservatoryLib
{
    public interface IColorConverter
    {
        GLColor GetColor(double value);
        double ToGl(double value);
    }
}

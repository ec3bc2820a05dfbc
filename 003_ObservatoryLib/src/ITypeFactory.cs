/*
 * Builds values, axis marks and bounds for a real-valued type T from doubles.
 */
namespace ObservatoryLib;

public interface ITypeFactory<T>
    where T : IReal<T>
{
    T GetValue(double value);

    IAxisDemarcations GetAxisMarks();

    Bounds<T> GetBounds(double min, double max);
}

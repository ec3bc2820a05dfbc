/*
 * Anything exposing a single double Value.
 */
namespace ObservatoryLib
{
    public interface IRealValue
    {
        double Value { get; }
    }
}

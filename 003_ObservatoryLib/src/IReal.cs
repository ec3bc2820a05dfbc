namespace ObservatoryLib
{
    /// <summary>
    /// A scalar axis value (Real, RealTime, or a colour value) that can be compared, interpolated
    /// and read as a double through IRealValue.Value.
    /// </summary>
    public interface IReal<T> : IVal<T>, IRealValue
    {
    }
}

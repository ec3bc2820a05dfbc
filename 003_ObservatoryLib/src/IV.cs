namespace ObservatoryLib
{
    /// <summary>
    /// A data vector of one plot (V2, V3, VP): the value operations of IVal.
    /// </summary>
    public interface IV<T> : IVal<T>
    {
    }
}

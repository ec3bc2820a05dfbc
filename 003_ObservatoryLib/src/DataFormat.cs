/*
 * Kinds of data a value can hold, with Other as the catch-all.
 */
namespace ObservatoryLib
{
    public enum DataFormat { Text, Numeric, Datetime, Timespan, Other }
}

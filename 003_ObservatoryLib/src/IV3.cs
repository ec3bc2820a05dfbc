/*
 * Three-axis values whose X, Y and Z each have their own real type, reducible to a double Vector3d
 * through GetNumericValue.
 */
namespace ObservatoryLib;

public interface IV3
{
    Vector3d GetNumericValue();
}

public interface IV3<TV, TX, TY, TZ> : IV<TV>, IVal<TV>, IV3
    where TX : IReal<TX>
    where TY : IReal<TY>
    where TZ : IReal<TZ>
{
    TX X { get; set; }

    TY Y { get; set; }

    TZ Z { get; set; }
}

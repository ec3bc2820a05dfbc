/*
 * Two-axis values whose X and Y each have their own real type, reducible to a double Vector2d
 * through GetNumericValue.
 */
namespace ObservatoryLib;

public interface IV2
{
    Vector2d GetNumericValue();
}

public interface IV2<TV, TX, TY> : IV<TV>, IVal<TV>, IV2
    where TX : IReal<TX>
    where TY : IReal<TY>
{
    TX X { get; set; }

    TY Y { get; set; }
}

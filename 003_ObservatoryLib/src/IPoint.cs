/*
 * Point interfaces pairing a position with an IColor. The generic form adds copy, recolor and
 * reposition, each returning the point type.
 */
namespace ObservatoryLib
{
    public interface IPoint2 : IV2
    {
        IColor Color { get; }
    }
    public interface IPoint3 : IV3
    {
        IColor Color { get; }
    }

    public interface IPoint<TP, TV> : IV<TP>, IVal<TP> where TV : IV<TV>
    {
        TV Point { get; set; }

        IColor Color { get; set; }

        TP Copy();

        TP WithColor(IColor color);

        TP WithPosition(TV pos);
    }
}

/*
 * Enums for placing an item on a 3×3 grid or along one axis.
 */
namespace ObservatoryLib
{
    public enum Alignment { TopLeft, TopCenter, TopRight, CenterLeft, CenterCenter, CenterRight, BottomLeft, BottomCenter, BottomRight }
    public enum AlignmentType { Low, High, Center, Stretch }
}

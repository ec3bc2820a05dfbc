/*
 * Names the four screen directions an arrow may point in.
 */
namespace ObservatoryLib
{
    public enum ArrowDirection { Up, Down, Left, Right }
}

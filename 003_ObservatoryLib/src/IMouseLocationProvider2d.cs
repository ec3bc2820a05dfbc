/*
 * Maps mouse pixel coordinates to a 2D vector position.
 */
namespace ObservatoryLib
{
    public interface IMouseLocationProvider2d
    {
        Vector2d GetMousePos(int x, int y);
    }
}

/*
 * Maps mouse pixel coordinates to a 3D vector position.
 */
namespace ObservatoryLib
{
    public interface IMouseLocationProvider3d
    {
        Vector3d GetMousePos(int x, int y);
    }
}

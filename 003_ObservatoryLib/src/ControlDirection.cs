/*
 * Four control directions, plus three camera control modes for 3D views.
 */
namespace ObservatoryLib
{
    public enum ControlDirection { Left, Right, Up, Down }
    public enum ControlMode3d { Standard, UpIsUp, Globe }
}

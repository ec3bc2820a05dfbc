/*
 * Turns a mouse pixel position into descriptive text.
 */
namespace ObservatoryLib
{
    public interface IMouseInfoProvider
    {
        string GetMousePosInfo(int x, int y);
    }
}

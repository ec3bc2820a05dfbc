/*
 * Single call rendering all content through a given renderer.
 */
namespace ObservatoryLib
{
    public interface IRenderAll
    {
        void RenderAll(IRenderer renderer);
    }
}

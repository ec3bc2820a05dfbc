/*
 * GL-backed control exposing its context version, size, buffer swap and GL channel.
 */
namespace ObservatoryLib
{
    public interface IGLControl : IObsControl
    {
        GLVersion Version { get; }
        void MakeCurrent();
        bool IsCurrent { get; }
        void SwapBuffers();
        int Width { get; }
        int Height { get; }
        IGL GLChannel { get; }
    }
}

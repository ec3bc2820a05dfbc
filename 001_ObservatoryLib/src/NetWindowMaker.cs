using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Makes figure windows (NetObsWindow) and GL controls (through OGL) for the desktop. Call it
    /// on the message loop thread, which the window and control then belong to.
    /// </summary>
    public class NetWindowMaker : IWindowMaker
    {
        public IObsWindow MakeWindow(System.Guid id, Rectangle location, string title)
        {
            return new NetObsWindow(id, location, title);
        }

        public IGLControl MakeControl()
        {
            return OGL.CreateControlStatic();
        }
    }
}

namespace ObservatoryLib
{
    /// <summary>
    /// A click on a ScreenCanvas: the mouse event, with the canvas that was clicked as Source.
    /// </summary>
    public class ScreenClickEventArgs : MouseEventActivatedArgs
    {
        public ScreenClickEventArgs(MouseEventActivatedArgs m, ScreenCanvas source) : base(m)
        {
            Source = source;
        }

        public ScreenCanvas Source { get; }
    }
}

/*
 * Platform control abstraction: size, redraw, disposal, paint and resize events, mouse and
 * keyboard events, and BeginInvoke taking an action. All events are plain Action delegates
 * carrying library-defined event args.
 */
using global::ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
    public interface IObsControl
    {
        /// <summary>
        /// Redraw the client area of the control.
        /// </summary>
        void Invalidate();

        void Dispose();
        Size ClientSize { get; }
        
        event Action Paint;

        event Action Resize;

        event Action<MouseEventArgs> MouseDown, MouseMove, MouseWheel, MouseUp, MouseDoubleClick;

        event Action MouseLeave;

        event Action<KeyEventArgs> KeyDown, KeyUp;

        event Action<KeyPressEventArgs> KeyPress;

        void BeginInvoke(Action action);

        void SetLocationAndSize(Point point, Size size);
    }
}

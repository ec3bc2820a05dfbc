/*
 * Supplies platform services: window maker, thread runner, bitmaps, clipboard, dialogs and
 * graphics card info.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public interface IPlatformInjectionFactory
    {
        IWindowMaker GetWindowMaker();
        IThreadRunner GetThreadRunner();
        IBitmapFactory GetBitmapFactory();
        IClipboard GetClipboard();
        IMessageBoxShower GetMessageBoxShower();
        string GetGraphicsCardInfo();
    }
}

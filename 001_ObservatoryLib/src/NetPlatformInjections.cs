/*
 * Supplies the Windows desktop versions of the platform services: window maker, thread runner,
 * bitmap factory, clipboard and message-box shower. Each getter builds a new object on every call,
 * except the thread runner, which is the one shared NetFormsThreadRunner.Only instance.
 */
using ObservatoryLib.Drawing;
using System.Windows;

namespace ObservatoryLib
{
    public class NetPlatformInjections : IPlatformInjectionFactory
    {
        /// <summary>
        /// The constructor does work beyond building the object. After the WPF window is created,
        /// it calls TrySetMessageLoopThread on the same shared runner that GetThreadRunner hands
        /// out.
        /// </summary>
        public NetPlatformInjections()
        {
            new Window(); // calling this activates WPF Foundations

            NetFormsThreadRunner.Only.TrySetMessageLoopThread();
        }

        public IWindowMaker GetWindowMaker()
        {
            return new NetWindowMaker();
        }

        public IThreadRunner GetThreadRunner()
        {
            return NetFormsThreadRunner.Only;
        }

        public IBitmapFactory GetBitmapFactory()
        {
            return new WindowsBitmapFactory();
        }

        public IClipboard GetClipboard()
        {
            return new WindowsClipboard();
        }

        public IMessageBoxShower GetMessageBoxShower()
        {
            return new WindowsMessageBoxShower();
        }

        /// <summary>
        /// Returns a fixed string; no driver or GL query is made here.
        /// </summary>
        public string GetGraphicsCardInfo()
        {
            return "UNKNOWN";
        }
    }
}

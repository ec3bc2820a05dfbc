using System.Windows.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// The system clipboard through Windows Forms. The calls run on the message loop thread, which
    /// Windows requires to be a single-threaded apartment for clipboard access.
    /// </summary>
    public class WindowsClipboard : IClipboard
    {
        public void SetText(string text)
        {
            NetFormsThreadRunner.Only.Invoke(() =>
            {
                Clipboard.SetText(text);
                return true;
            });
        }

        public bool ContainsText()
        {
            return NetFormsThreadRunner.Only.Invoke(() => Clipboard.ContainsText());
        }

        public string GetText()
        {
            return NetFormsThreadRunner.Only.Invoke(() => Clipboard.GetText());
        }
    }
}

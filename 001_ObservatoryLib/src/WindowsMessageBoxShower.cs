using System.Windows.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// Modal message boxes and file dialogs through Windows Forms, shown on the message loop
    /// thread. The dialogs return null when the user cancels.
    /// </summary>
    public class WindowsMessageBoxShower : IMessageBoxShower
    {
        public bool ShowMessageBoxYesNo(string message)
        {
            return NetFormsThreadRunner.Only.Invoke(() => MessageBox.Show(message, "", MessageBoxButtons.YesNo) == DialogResult.Yes);
        }

        public void ShowMessageBoxOk(string message)
        {
            NetFormsThreadRunner.Only.Invoke(() => MessageBox.Show(message, "", MessageBoxButtons.OK));
        }

        public string GetOpenFilenameFromDialog()
        {
            return NetFormsThreadRunner.Only.Invoke(() =>
            {
                using (var dialog = new OpenFileDialog())
                {
                    return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
                }
            });
        }

        /// <summary>
        /// filter is in the Windows Forms form, for example "PNG|*.png".
        /// </summary>
        public string GetSaveFilenameFromDialog(string defaultName, string defaultExt, string filter)
        {
            return NetFormsThreadRunner.Only.Invoke(() =>
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.FileName = defaultName;
                    dialog.DefaultExt = defaultExt;
                    dialog.Filter = filter;
                    return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
                }
            });
        }
    }
}

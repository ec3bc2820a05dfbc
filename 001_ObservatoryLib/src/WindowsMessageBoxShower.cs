using System.Linq;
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
        /// filter is in the Windows Forms form, for example "PNG|*.png". The dialog belongs to the
        /// window that has the focus (the plot that asks), and the focus goes back to that
        /// window's control when it closes, which Mono does not do by itself.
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
                    var owner = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.ContainsFocus);
                    var focused = owner?.ActiveControl;
                    var fileName = dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
                    focused?.Focus();
                    return fileName;
                }
            });
        }
    }
}

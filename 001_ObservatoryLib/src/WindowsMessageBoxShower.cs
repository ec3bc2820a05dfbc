using System;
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
            return ShowOwned(owner => MessageBox.Show(owner, message, "", MessageBoxButtons.YesNo) == DialogResult.Yes);
        }

        public void ShowMessageBoxOk(string message)
        {
            ShowOwned(owner => MessageBox.Show(owner, message, "", MessageBoxButtons.OK));
        }

        public string GetOpenFilenameFromDialog()
        {
            return ShowOwned(owner =>
            {
                using (var dialog = new OpenFileDialog())
                {
                    return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
                }
            });
        }

        /// <summary>
        /// filter is in the Windows Forms form, for example "PNG|*.png".
        /// </summary>
        public string GetSaveFilenameFromDialog(string defaultName, string defaultExt, string filter)
        {
            return ShowOwned(owner =>
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.FileName = defaultName;
                    dialog.DefaultExt = defaultExt;
                    dialog.Filter = filter;
                    return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
                }
            });
        }

        /// <summary>
        /// Shows a dialog on the message loop thread. It belongs to the window that has the focus
        /// (the plot that asks), else to the active or last shown one, and the focus goes back to
        /// that window's control when it closes, which Mono does not do by itself.
        /// </summary>
        internal static T ShowOwned<T>(Func<IWin32Window, T> show)
        {
            return NetFormsThreadRunner.Only.Invoke(() =>
            {
                var forms = Application.OpenForms.Cast<Form>().ToList();
                var owner = forms.FirstOrDefault(f => f.ContainsFocus) ?? Form.ActiveForm ?? forms.LastOrDefault();
                var focused = owner?.ActiveControl;
                var result = show(owner);
                focused?.Focus();
                return result;
            });
        }
    }
}

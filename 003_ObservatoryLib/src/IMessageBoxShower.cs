/*
 * Platform dialogs: yes/no and OK message boxes, plus open and save file pickers.
 */
namespace ObservatoryLib
{
    public interface IMessageBoxShower
    {
        bool ShowMessageBoxYesNo(string message);
        void ShowMessageBoxOk(string message);

        string GetOpenFilenameFromDialog();

        string GetSaveFilenameFromDialog(string defaultName, string defaultExt, string filter);
    }
}

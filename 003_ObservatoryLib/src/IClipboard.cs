/*
 * Platform clipboard access for text: set it, test for it, read it.
 */
namespace ObservatoryLib
{
    public interface IClipboard
    {
        void SetText(string text);

        bool ContainsText();

        string GetText();
    }
}

using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public interface IColorSequence
    {
        Color NextColor();

        /// <summary>
        /// Reset the next color to be the first (reset an internal pointer to index = 0).
        /// </summary>
        void Reset();

        /// <summary>
        /// True once NextColor has handed out every color. Reset starts the sequence over again.
        /// </summary>
        bool HasExhaustedColors { get; }
    }
}

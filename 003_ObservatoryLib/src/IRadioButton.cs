/*
 * Radio button state with a setter and a Checked event.
 */
using System;

namespace ObservatoryLib
{
    public interface IRadioButton
    {
        event Action<bool> Checked;

        void SetIsChecked(bool value);

        bool IsChecked { get; }
    }
}

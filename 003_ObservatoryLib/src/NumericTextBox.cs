/*
 * A text box whose text is read as a double. It starts with the value formatted by
 * AxisDemarcations.GoodString and draws a red border while the text does not parse. It raises
 * ValueChanged and ValueCommitted from text changes and commits, but only when parsing succeeds.
 */
using System;
using ObservatoryLib;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class NumericTextBox : ScreenTextBox
    {
        public NumericTextBox(double value, double fontSize = ScreenString.DefaultFontSize, bool isTransparent = false) : base(AxisDemarcations.GoodString(value), fontSize, isTransparent)
        {
            this.TextChanged += _ => OnValueChanged();
            this.TextCommitted += _ => OnValueCommitted();
        }

        public bool TryGetValue(out double value)
        {
            // double.TryParse uses the current culture, so the accepted decimal separator depends
            // on it, and empty text fails with value set to 0.
            return double.TryParse(String.Text, out value);
        }

        public bool IsValid()
        {
            return TryGetValue(out double val);
        }

        public void ReplaceValue(double value, bool handled = false)
        {
            ReplaceText(AxisDemarcations.GoodString(value));
        }

        protected override TargetStateSet<Color> GetBorderColors()
        {
            if(IsValid())
                return base.GetBorderColors();
            else
                return GetBorderColors(Colors.Red);
        }
        public event Action<double> ValueChanged;
        private void OnValueChanged()
        {
            if (TryGetValue(out double value))
                ValueChanged?.Invoke(value);
        }
        public event Action<double> ValueCommitted;
        protected void OnValueCommitted()
        {
            if (TryGetValue(out double value))
                ValueCommitted?.Invoke(value);
        }
    }
}

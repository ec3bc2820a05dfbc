/*
 * Wraps a labeled text box built with a numeric box, and exposes that box's numeric parse and
 * value replacement through a typed Text property.
 */
namespace ObservatoryLib
{
    public class NumericLabeledTextBox : ScreenLabeledTextBox
    {
        public new NumericTextBox Text => base.Text as NumericTextBox;

        public NumericLabeledTextBox(string label, double value) : base(label, value)
        {
        }

        public bool TryGetValue(out double value)
        {
            return Text.TryGetValue(out value);
        }

        public void ReplaceValue(double value)
        {
            Text.ReplaceValue(value, false);
        }
    }
}

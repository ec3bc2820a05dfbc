/*
 * Lays out a label and a text box side by side in a horizontal stack. The public constructors
 * choose a plain or a numeric box, and the private one does the shared setup and adds both to the
 * stack.
 */
namespace ObservatoryLib
{
    public class ScreenLabeledTextBox : ScreenStackPanel
    {
        public ScreenLabel Label { get; private set; }
        public ScreenTextBox Text { get; private set; }

        public void SetMinTextWidth(int value)
        {
            Text.SetMinWidth(value);
        }

        public ScreenLabeledTextBox(string label, string text):this(label, new ScreenTextBox(text))
        {
        }

        /// <summary>
        /// This overload is the one that makes Text a NumericTextBox, which the numeric subclass
        /// casts back to.
        /// </summary>
        public ScreenLabeledTextBox(string label, double value) : this(label, new NumericTextBox(value))
        {
        }

        private ScreenLabeledTextBox(string label, ScreenTextBox box) 
            : base("label, text : " + label + "|" + box.Text,
                  AlignmentType.Low, AlignmentType.Center)
        {
            Label = new ScreenLabel(label);
            Label.SetMargin(1);
            Label.SetPadding(1);
            Text = box;
            Text.SetMargin(1);
            Text.SetPadding(1);
            this.IsHorizontal = true;
            AddToStack(Label);
            AddToStack(Text);
        }

        public void SetMinLabelWidth(double width)
        {
            // The change is deferred to the sync and followed by a content-size update, so the
            // stack re-measures with the new label width.
            DoAtSync(() => 
            {
                this.Label.SetMinWidth(width);
                this.OnContentSizeUpdated();
            });
        }

    }
}

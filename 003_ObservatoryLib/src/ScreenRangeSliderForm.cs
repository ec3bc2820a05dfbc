/*
 * Lays out a labelled range editor with a label, a text box for the lower value, the range slider
 * and a text box for the upper value, side by side. Slider moves refresh the boxes, and committed
 * box text is parsed, clamped and pushed into the slider. Either path goes through
 * SetReceivedValues and re-raises the change as this form's own RangeUpdated on a separate task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ObservatoryLib
{
    public class ScreenRangeSliderForm : ScreenStackPanel
    {
        public readonly string Name;
        public readonly ScreenLabel Lbl;
        public readonly ScreenTextBox SetLower;
        public readonly ScreenTextBox SetUpper;
        public readonly ScreenRangeSlider Slider;

        public event Action<EventArgs> RangeUpdated;

        private readonly Func<double, string> _FormatLabel;
        private bool _NeverSet = true;

        public ScreenRangeSliderForm(string name, double min, double max, double fontSize=ScreenString.DefaultFontSize, double lblWidth=150, double inputWidth=150, double slidePix=300, Func<double, string> formatLabel=null)
            : base("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch)
        {
            this.Name = name;
            _FormatLabel = formatLabel;
            // The slider's knob radius is 5/8 of the font size, so font 16 gives radius 10 and a
            // slider 20 tall and slidePix + 20 wide.
            double slideWidth = fontSize * 5 / 8;
            this.Slider = new ScreenRangeSlider(min, max, slideWidth, slidePix, min, max);
            this.Lbl = new ScreenLabel(name, fontSize);
            this.Lbl.SetMinWidth(lblWidth);
            this.SetLower = new ScreenTextBox("", fontSize, false);
            this.SetUpper = new ScreenTextBox("", fontSize, false);
            this.SetLower.SetMinWidth(inputWidth);
            this.SetUpper.SetMinWidth(inputWidth);

            this.IsHorizontal = true;

            AddToStack(Lbl, SetLower, Slider, SetUpper);

            Slider.RangeUpdated += Slider_RangeUpdated;
            SetLower.TextCommitted += SetLower_TextCommitted;
            SetUpper.TextCommitted += SetUpper_TextCommitted;

            SetReceivedValues(min, max, true);
        }

        private void Slider_RangeUpdated(ScreenRangeSlider.EventArgs obj)
        {
            DoAtSync(() =>
            {
                var args = new EventArgs(this, obj.Lower, obj.Upper, obj.IsStillDragging);
                // The slider already shows these values, so only the text boxes are refreshed.
                SetReceivedValues(obj.Lower, obj.Upper, false);
                Task.Run(() => RangeUpdated?.Invoke(args));
            });
        }

        private void SetLower_TextCommitted(string obj)
        {
            double lower;
            // Text that does not parse as a number is ignored.
            if (!double.TryParse(obj, out lower))
                return;
            DoAtSync(() =>
            {
                // The value is clamped to the slider's range and kept no higher than the current
                // upper value: with range 0 to 10, upper 6 and input 8, the result is 6.
                lower = Math.Min(VectorExtensions.Clamp(lower, Slider.MinValue, Slider.MaxValue), Slider.Upper.Value);
                SetReceivedValues(lower, Slider.Upper.Value, true);
                // Changes typed into a text box are always reported as finished, never as
                // dragging.
                var args = new EventArgs(this, lower, Slider.Upper.Value, false);
                Task.Run(() => RangeUpdated?.Invoke(args));
            });
        }
        private void SetUpper_TextCommitted(string obj)
        {
            double upper;
            if (!double.TryParse(obj, out upper))
                return;
            DoAtSync(() =>
            {
                // This mirrors the lower case: the value is kept no lower than the current lower
                // value.
                upper = Math.Max(VectorExtensions.Clamp(upper, Slider.MinValue, Slider.MaxValue), Slider.Lower.Value);
                SetReceivedValues(Slider.Lower.Value, upper, true);
                var args = new EventArgs(this, Slider.Lower.Value, upper, false);
                Task.Run(() => RangeUpdated?.Invoke(args));
            });
        }

        public void SetReceivedValues(double lower, double upper, bool moveSlider=false)
        {
            DoAtSync(() =>
            {
                // The first call always moves the slider even without moveSlider; later calls move
                // it only on request.
                if (_NeverSet | moveSlider) Slider.SetValues(lower, upper);
                _NeverSet = false;
                string valLow, valHigh;
                if (_FormatLabel == null)
                {
                    // The default text has three decimals, so 2.5 becomes 2.500.
                    valLow = lower.ToString("f3");
                    valHigh = upper.ToString("f3");
                }
                else
                {
                    valLow = _FormatLabel(lower);
                    valHigh = _FormatLabel(upper);
                }
                Console.WriteLine("replacing texts: " + valLow + " | " + valHigh);
                SetLower.ReplaceText(valLow);
                SetUpper.ReplaceText(valHigh);
            });
        }

        public class EventArgs
        {
            public readonly ScreenRangeSliderForm Sender;
            public readonly double Lower;
            public readonly double Upper;
            public readonly bool IsStillDragging;

            public EventArgs(
                ScreenRangeSliderForm sender,
                double lower, double upper, bool isStillDragging
                )
            {
                this.Sender = sender;
                this.Lower = lower;
                this.Upper = upper;
                this.IsStillDragging = isStillDragging;
            }
        }
    }
}

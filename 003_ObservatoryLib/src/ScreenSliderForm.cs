/*
 * A horizontal row of a name label, a ScreenSlider and a text box that shows the current value and
 * accepts typed values. Slider moves are echoed into the text box and re-raised as this form's
 * ValueUpdated. A committed entry that parses is clamped to the slider range, moves the slider and
 * is raised with IsStillDragging false. Events go out through Task.Run, and state changes run
 * inside DoAtSync.
 */
using System;
using System.Threading.Tasks;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class ScreenSliderForm : ScreenStackPanel
    {
        public readonly string Name;
        public readonly ScreenLabel Lbl;
        public readonly ScreenTextBox SetLabel;
        public readonly ScreenSlider Slider;
        private readonly Func<double, string> _FormatLabel;
        /// <summary>
        /// True until the first SetReceivedValue; that first call is the only one that moves the
        /// slider without moveSlider.
        /// </summary>
        private bool _NeverSet = true;

        public class SlideEventArgs
        {
            public readonly ScreenSliderForm Sender;
            public readonly double Value;
            public readonly bool IsStillDragging;

            public SlideEventArgs(ScreenSliderForm sender, double value, bool isStillDragging)
            {
                Sender = sender;
                Value = value;
                IsStillDragging = isStillDragging;
            }
        }

        public event Action<SlideEventArgs> ValueUpdated;

        public ScreenSliderForm(
            string name,
            double min,
            double max,
            double fontSize = ScreenString.DefaultFontSize,
            double lblWidth = 150,
            double inputWidth = 150,
            double slidePix = 100,
            Func<double,string> formatLabel = null
            ) : base("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch)
        {
            Name = name;
            _FormatLabel = formatLabel;
            
            // Slider knob radius from the font size, e.g. 16 gives 10 px.
            var height = fontSize*5/8;

            Slider = new ScreenSlider(
                minValue: min,
                maxValue: max,
                value: null,
                radPix: height,
                slidePix: slidePix);
            Lbl = new ScreenLabel(name, fontSize: fontSize);
            Lbl.SetMinWidth(lblWidth);
            SetLabel = new ScreenTextBox("", fontSize:fontSize);
            IsHorizontal = true;
            SetLabel.SetMinWidth(inputWidth);

            AddToStack(Lbl, Slider, SetLabel);

            Slider.ValueUpdated += _Slider_ValueUpdated;
            SetLabel.TextCommitted += SetLabel_TextCommitted;

        }

        private void _Slider_ValueUpdated(ScreenSlider.SlideEventArgs obj)
        {
            DoAtSync(() =>
                {
                    var args = new SlideEventArgs(this,obj.Value, obj.IsStillDragging);
                    SetReceivedValue(obj.Value);
                    Task.Run(() => ValueUpdated?.Invoke(args));
                }
                );            
        }

        private void SetLabel_TextCommitted(string obj)
        {
            DoAtSync(() =>
            {
                // Text that does not parse as a number is ignored and the box keeps it; parsing
                // uses the current culture.
                if (!double.TryParse(obj, out var val)) return;

                // E.g. with range 0..10, typing 12 moves the slider to 10 and reports 10.
                val = val.Clamp(Slider.MinValue, Slider.MaxValue);
                SetReceivedValue(val, moveSlider: true);
                var args = new SlideEventArgs(this, val, isStillDragging: false);
                Task.Run(() => ValueUpdated?.Invoke(args));
            }
            );
        }


        public double? Value()
        {
            return Slider.Value;
        }

        /// <summary>
        /// Shows a value in the text box and, on the first call or when moveSlider is set, also
        /// sets the slider. Updates that come from the slider pass moveSlider false, since the knob
        /// is already in place.
        /// </summary>
        public void SetReceivedValue(double? value, bool moveSlider = false)
        {
            DoAtSync(() =>
            {
                if (_NeverSet | moveSlider)
                {
                    Slider.SetValue(value);
                }
                _NeverSet = false;
                string txt;
                if (value.HasValue)
                {
                    if (_FormatLabel == null)
                    {
                        // Three decimals by default, e.g. 2.5 shows as 2.500, with the decimal
                        // separator of the current culture.
                        txt = value.Value.ToString("f3");
                    }
                    else
                    {
                        txt = _FormatLabel(value.Value);
                    }
                }
                else
                {
                    txt = "NULL";
                }
                SetLabel.ReplaceText(txt);

            }
            );            
        }
    }
}

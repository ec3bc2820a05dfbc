/*
 * Provides a toggle made of a box drawing with a label or other content placed to its right. A
 * click flips the stored state, redraws the box through its IScreenCheck interface and only then
 * raises Checked with the new value. SetIsChecked changes the state and the drawing without
 * raising the event.
 */
using System;

namespace ObservatoryLib
{
    public class ScreenCheckBox : ScreenCanvas, IRadioButton
    {
        public bool IsChecked { get { return _IsChecked; } }
        private bool _IsChecked;
        protected ScreenBase _Box;
        protected ScreenCanvas _Content;
        /// <summary>
        /// A box passed to the constructor must implement IScreenCheck, or SetIsChecked has nothing
        /// to redraw.
        /// </summary>
        private IScreenCheck _Checkable { get { return _Box as IScreenCheck; } }

        public ScreenCheckBox(string text, bool isChecked = false, ScreenBase box = null)
            : this(new ScreenLabel(text, fontSize: 16), isChecked, box) { }

        /// <summary>
        /// Field initializers run before the constructor body, so the default box is built with
        /// this value of 16.
        /// </summary>
        public double Size = 16;
        public ScreenCheckBox(ScreenCanvas content, bool isChecked = true, ScreenBase box=null)
            : base(null, null, "check box: " + content.SyncableName)
        {
            _IsChecked = isChecked;
            _Content = content;
            var stackPanel = new ScreenStackPanel("checkBoxStack", AlignmentType.Low, AlignmentType.Center);
            stackPanel.IsHorizontal = true;
            _Box = box;
            if (_Box == null) _Box = new BoxDrawing(Size, 3, isChecked);
            stackPanel.AddToStack(_Box);
            stackPanel.AddToStack(_Content);
            this.Init(stackPanel, null);
            Actions.Click += (MouseEventActivatedArgs m) => OnClick();
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so the content gets the same
        /// margin only when the call goes through a ScreenCheckBox reference.
        /// </summary>
        public new void SetMargin(double value)
        {
            this._Content.SetMargin(value);
            base.SetMargin(value);
        }
        public new void SetPadding(double value)
        {
            this._Content.SetPadding(value);
            base.SetPadding(value);
        }

        public event Action<bool> Checked;
        public void OnClick()
        {
            SetIsChecked(!IsChecked);
            if (this.Checked != null) this.Checked(IsChecked);
        }
        public void SetIsChecked(bool value)
        {
            _IsChecked = value;
            _Checkable.Check(value);
        }

        public class BoxDrawing : ScreenCanvas, IScreenCheck
        {
            public double Size { get; private set; }
            public double Thickness { get; private set; }
            public bool IsChecked { get; private set; }
            public ScreenStage ScreenX = new ScreenStage();
            public BoxDrawing(double size, double thickness, bool isChecked)
                : base(null, null, "canvas")
            {
                this.Size = size;
                this.Thickness = thickness;
                // The drawing area is a square of ceil(Size) on each side.
                ScreenX.SetMinHeight((int)Math.Ceiling(Size));
                ScreenX.SetMinWidth((int)Math.Ceiling(Size));
                this.SetMargin(0);
                Check(isChecked);
                Init(ScreenX, ScreenBorder.DefaultDarkBorder("background default"));
            }
            /// <summary>
            /// Rebuilds the mark from scratch inside DoAtSync as an X of two lines spanning 25% to
            /// 75% of Size. At Size 16 that draws (4,4)-(12,12) and (12,4)-(4,12), and an unchecked
            /// box stays empty.
            /// </summary>
            public void Check(bool isChecked)
            {
                this.DoAtSync(() =>
                {
                    this.IsChecked = isChecked;
                    ScreenX.ClearChildren();
                    if (isChecked)
                    {
                        double lo = 0.25 * Size;
                        double hi = 0.75 * Size;
                        ScreenX.PlaceChildLiteral(new ScreenLine(new Vector2d(lo, lo), new Vector2d(hi, hi), Thickness, Colors.Black),
                            Vector2d.Zero, AlignmentType.Low, AlignmentType.Low);
                        ScreenX.PlaceChildLiteral(new ScreenLine(new Vector2d(hi, lo), new Vector2d(lo, hi), Thickness, Colors.Black),
                            Vector2d.Zero, AlignmentType.Low, AlignmentType.Low);
                    }
                });
            }
        }
        public interface IScreenCheck
        {
            void Check(bool isChecked);
        }
    }
}

/*
 * Edits the Min and Max of one axis kept by an IBoundsProvider. The boxes start from the
 * provider's current bounds. Committing either box or clicking Update runs a single check: both
 * values must parse, and min must be below max. The values are then converted by _GetValue and
 * passed to SetBounds. The provider's BoundsUpdated event writes new bounds back into both boxes
 * through DoAtSync, whether the change came from this control or elsewhere.
 */
using System;

namespace ObservatoryLib
{
    public class SingleAxisControl<TX, TDim> : ScreenCanvas where TX : IReal<TX>
    {
        private NumericLabeledTextBox _MinBox;
        private NumericLabeledTextBox _MaxBox;
        private string _Name;
        public TDim _Axis;
        private IBoundsProvider<TX> _Bounds;
        private Func<double, TX> _GetValue;
        /// <summary>
        /// One token is shared by every bounds write-back this control queues through DoAtSync.
        /// </summary>
        private SyncActionToken _RangeUpdateToken = new SyncActionToken("RangeUpdates");

        public SingleAxisControl(Func<double, TX> getValue, IBoundsProvider<TX> bounds, TDim axis,
            string name) : base(null, null, "axis: " + name)
        {
            _GetValue = getValue;
            _Bounds = bounds;
            _Axis = axis;
            _Name = name;

            // Forward bounds
            var mm = _Bounds.GetBounds();
            // The handler is subscribed after reading the current bounds, and the boxes below are
            // seeded from that read.
            _Bounds.BoundsUpdated += OnShowingMinMaxUpdated;

            // Make textboxes
            _MinBox = new NumericLabeledTextBox("Min: ", mm.MinValue.Value);
            _MinBox.SetMinTextWidth(150);
            _MinBox.SetMinLabelWidth(50);
            _MinBox.Text.TextCommitted += _ => CommandRangeUpdated();
            _MaxBox = new NumericLabeledTextBox("Max: ", mm.MaxValue.Value);
            _MaxBox.SetMinTextWidth(150);
            _MaxBox.SetMinLabelWidth(50);
            _MaxBox.Text.TextCommitted += _ => CommandRangeUpdated();

            ScreenButton update = new ScreenButtonString("Update");
            update.Click += _ => CommandRangeUpdated();

            ScreenStackPanel horzmaxrow = new ScreenStackPanel("axisrow3", AlignmentType.Low,
                AlignmentType.Stretch);
            horzmaxrow.IsHorizontal = true;
            horzmaxrow.AddToStack(_MaxBox);
            horzmaxrow.AddToStack(ScreenSpacer.Horizontal(20));
            horzmaxrow.AddToStack(update);

            ScreenStackPanel stack = new ScreenStackPanel("axismstack",
                AlignmentType.Low, AlignmentType.Stretch);
            stack.AddToStack(_MinBox);
            stack.AddToStack(horzmaxrow);
            ScreenCanvas group = new ScreenCanvas(stack,
                ScreenBorder.DefaultDarkBorder(), "axisgroup");

            this.Init(group, null);
        }

        private void CommandAxisLabelChanged(string label)
        {
        }

        /// <summary>
        /// Parsing both boxes must succeed, and equal values are rejected as well as reversed ones;
        /// for example min 5 with max 5 changes nothing. Failures are only logged, and the provider
        /// keeps its old bounds.
        /// </summary>
        private void CommandRangeUpdated()
        {
            if (!_MinBox.TryGetValue(out double minV)
                || !_MaxBox.TryGetValue(out double maxV))
            {
                OConsole.WriteLine("WARNING: Invalid input. Cannot parse numeric values.");
                return;
            }
            if (minV >= maxV)
            {
                OConsole.WriteLine("WARNING: Invalid input. Color max value must be greater than color min value.");
                return;
            }

            _Bounds.SetBounds(
                new Bounds<TX>(_GetValue.Invoke(minV), _GetValue.Invoke(maxV)));
        }

        /// <summary>
        /// Replaces the text in both boxes with the provider's values, including after this
        /// control's own SetBounds call.
        /// </summary>
        public void OnShowingMinMaxUpdated(Bounds<TX> minMax)
        {
            this.DoAtSync(() =>
            {
                _MinBox.ReplaceValue(minMax.MinValue.Value);
                _MaxBox.ReplaceValue(minMax.MaxValue.Value);
            }, _RangeUpdateToken);
        }
    }
}

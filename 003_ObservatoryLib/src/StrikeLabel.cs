/*
 * Shows a label that a click toggles between plain and struck through. Struck means a 2 px line
 * across the middle of the label and the text faded to gray. The line is created on the first
 * strike and kept afterwards. Unstrike hides it by collapsing it to a point and making it
 * transparent, and later strikes reuse it. The stage's size is the label's size, so the line adds
 * none.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class StrikeLabel : ScreenStage
    {
        public readonly ScreenLabel Label;

        bool _ShowStrike = false;
        ScreenLine _Strike;

        public override Vector2d CalculateContentSize()
        {
            return Label.ContentSize();
        }

        /// <summary>
        /// Strike line colour; _OriginalColor keeps the label's colour while it is faded.
        /// </summary>
        Color _Color = Colors.Black;
        Color _OriginalColor = Colors.Black;
        Color _FadeColor = Colors.Gray;

        public StrikeLabel(string label, double fontSize = ScreenString.DefaultFontSize, bool showStrike = false)
            : this(new ScreenLabel(label, fontSize), showStrike)
        { }

        public StrikeLabel(ScreenLabel label, bool showStrike = false)
            :base(null)
        {
            Label = label;
            // Clicks on the label and on its strike line, which lies over it, both reach this
            // stage.
            Actions.Click += (_) => ToggleStrike();
            // The label has its size only once its text has joined a sync, so a strike drawn
            // before then is laid across it again when the size comes.
            Label.ContentSizeUpdated += () => DoAtSync(() =>
            {
                Vector2d size = Label.ContentSize();
                // Only a visible strike is moved; a hidden one stays collapsed.
                if (_ShowStrike) _Strike.UpdatePositions(new Vector2d(0, size.Y * .5), new Vector2d(size.X, size.Y * .5));
            });
            PlaceChildLiteral(label, new Vector2d(0, 0));
            if (showStrike) ShowStrike();
        }

        public void ShowStrike()
        {
            DoAtSync(() =>
            {
                if (_ShowStrike) return;

                Vector2d size = Label.ContentSize();
                Vector2d start = new Vector2d(0, size.Y * .5);
                Vector2d end = new Vector2d(size.X, size.Y * .5);

                // The line is made once and reused by later strikes.
                if (_Strike == null)
                {
                    _Strike = new ScreenLine(start, end, 2, _Color);
                    PlaceChildLiteral(_Strike, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low, 2, false);
                }
                else
                {
                    _Strike.UpdatePositions(start, end);
                    _Strike.UpdateColor(_Color);
                }

                // The label's colour is saved before fading so Unstrike can restore it.
                _OriginalColor = Label.ForeColor;
                Label.UpdateForeColor(_FadeColor);
                
                _ShowStrike = true;
            });
        }

        public void Unstrike()
        {
            DoAtSync(() =>
            {
                if (!_ShowStrike) return;

                Label.UpdateForeColor(_OriginalColor);
                // Hidden by collapsing to a point and going transparent, not removed, so
                // ShowStrike can reuse it.
                _Strike.UpdatePositions(new Vector2d(0, 0), new Vector2d(0, 0));
                _Strike.UpdateColor(Colors.Transparent);

                _ShowStrike = false;
            });
        }

        void ToggleStrike()
        {
            // Each branch queues its own sync action from inside this one.
            DoAtSync(() =>
            {
                if (_ShowStrike)
                {
                    Unstrike();
                    return;
                }

                ShowStrike();
            });
        }

    }
}

/*
 * Holds a horizontal and a vertical ScrollBar along the bottom and right edges of a display area
 * and reports their combined content start. Each bar's request to move is written straight back to
 * that bar's ContentStart, after which Scrolled is raised with both starts. OnSubjectSizeUpdated
 * sets the content lengths, the room left for content beside the bars, the bars' positions and
 * which bars show.
 */
using ObservatoryLib.Extensions;
using System;

namespace ObservatoryLib
{
    public class SimpleScrollWindow2d : ScreenStage
    {
        private ScrollBar _ScrollX;
        private ScrollBar _ScrollY;
        
        public Vector2d SubjectDisplaySize(Vector2d subjectSize, Vector2d fullDisplaySize)
        {
            Vector2d res = fullDisplaySize;
            // E.g. display 300x200 with a subject of 500x150: only the width overflows, so the
            // result is 300x182.
            if (fullDisplaySize.X < subjectSize.X) res.Y -= ScrollBar.Thickness; //horizontal bar shows up, so reduce height by bar thickness
            if (fullDisplaySize.Y < subjectSize.Y) res.X -= ScrollBar.Thickness; //vertical bar shows up, so reduce width by bar thickness
            return res;
        }

        public Vector2d ContentStart
        {
            get
            {
                return new Vector2d(_ScrollX.ContentStart, _ScrollY.ContentStart);
            }
        }

        public SimpleScrollWindow2d()
            :base("simplescroll2d")
        {
            // Both bars start with a length of 1 until OnSubjectSizeUpdated gives them real
            // lengths.
            _ScrollX = new ScrollBar(1, 0, true);
            _ScrollY = new ScrollBar(1, 0);
            PlaceChildLiteral(_ScrollX, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.High);
            PlaceChildLiteral(_ScrollY, new Vector2d(0, 0), AlignmentType.High, AlignmentType.Low);

            _ScrollX.ContentStartUpdateRequested += new Action<double>(ScrollX);
            _ScrollY.ContentStartUpdateRequested += new Action<double>(ScrollY);
        }

        public void ScrollUpDown(bool up)
        {
            DoAtSync(() =>
                {
                    if(up)
                    {
                        _ScrollY.ScrollUp();
                        return;
                    }

                    _ScrollY.ScrollDown();
                });
        }

        private void ScrollX(double start)
        {
            DoAtSync(()=>
                {
                    // The requested start is taken as given; the bar clamped it before asking.
                    _ScrollX.ContentStart = start;
                    OnScrolled();
                });            
        }

        private void ScrollY(double start)
        {
            DoAtSync(()=>
                {
                    _ScrollY.ContentStart = start;
                    OnScrolled();
                });            
        }

        public void ScrollTo(double startX, double startY)
        {
            // Both starts are set without clamping and Scrolled is raised once.
            DoAtSync(()=>
                {
                    _ScrollX.ContentStart = startX;
                    _ScrollY.ContentStart = startY;
                    OnScrolled();
                });
        }

        public event Action<Vector2d> Scrolled;
        private void OnScrolled()
        {
            if(Scrolled != null)
            {
                Scrolled(ContentStart);
            }
        }

        public void OnSubjectSizeUpdated(Vector2d subjectSize, Vector2d displaySize)
        {
            DoAtSync(()=>
                {
                    _ScrollX.ContentLength = subjectSize.X;
                    _ScrollY.ContentLength = subjectSize.Y;

                    Vector2d subjectDisplaySize = SubjectDisplaySize(subjectSize, displaySize);
                    _ScrollX.UpdateDisplayLength(subjectDisplaySize.X);
                    _ScrollY.UpdateDisplayLength(subjectDisplaySize.Y);

                    // The horizontal bar's bottom goes at the display's bottom edge and the
                    // vertical bar's right edge at its right edge.
                    UpdatePlacement(_ScrollX, Placement.Literal(new Vector2d(0, displaySize.Y), AlignmentType.Low, AlignmentType.High));
                    UpdatePlacement(_ScrollY, Placement.Literal(new Vector2d(displaySize.X, 0), AlignmentType.High, AlignmentType.Low));

                    // Visibility compares against the full display size, not the size left beside
                    // the bars.
                    _ScrollX.IsVisible = subjectSize.X > displaySize.X;
                    _ScrollY.IsVisible = subjectSize.Y > displaySize.Y;
                });
        }

    }
}

/*
 * Draws a vertical or horizontal scroll bar: a back arrow button at one end, a forward arrow
 * button at the other, and between them a track holding a grabber and six moving tick marks. The
 * bar never moves its content itself. Arrow clicks, grabber drags and track drags compute a new
 * clamped content start and raise ContentStartUpdateRequested, and the owner writes it back
 * through ContentStart, which redraws. Positions are worked out along the bar's length and passed
 * through Tr(_Horiz) for the bar's direction. Mouse moves, mouse-ups and the drag flags pick the
 * grabber and tick colours before each redraw.
 */
using ObservatoryLib;
using ObservatoryLib.Drawing;
using ObservatoryLib.ScrollExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ScrollBar : ScreenStage, IScrollBar
    {
        const double _InnerThickness = 18;
        const double _ButtonLength = 18;
        /// <summary>
        /// Cross-size of the bar, which Dropdown and SimpleScrollWindow2d subtract from the space
        /// left for content.
        /// </summary>
        public const double Thickness = 18;
        /// <summary>
        /// Both setters redraw, so grabber length and position follow the new values.
        /// </summary>
        public double ContentLength { get { return _ContentLength; } set { _ContentLength = value; RedrawGrabbers(); } }
        public double ContentStart { get { return _ContentStart; } set { _ContentStart = value; RedrawGrabbers(); } }

        public void UpdateDisplayLength(double length)
        {
            DoAtSync(() => 
            {
                _DisplayLength = length;
                // The forward button is moved so it stays at the far end of the new length.
                UpdatePlacement(_Forward, Placement.Literal(new Vector2d(0, _DisplayLength - _ButtonLength).Tr(_Horiz), AlignmentType.Low, AlignmentType.Low));
                RedrawGrabbers();
            });
        }

        double _DisplayLength;
        double _ContentLength;
        double _ContentStart;

        /// <summary>
        /// Layer 0 holds the track, layer 1 the ticks and layer 2 the grabber.
        /// </summary>
        ScreenDrawing _Drawing = new ScreenDrawing(8, 3);
        
        ScreenButton _Back;
        ScreenButton _Forward;

        Name _GrabberName;
        Name _BarName;

        bool _Horiz;

        Color _GrabberColor = Colors.LightGray;
        Color _BarColor = Colors.FaintGray;

        SyncActionToken _SetGrabberToken = new SyncActionToken("setgrabber");

        public ScrollBar(double displayLength, double contentStart, bool isHorizontal = false)
            :base("scroll bar")
        {
            _DisplayLength = displayLength;
            _ContentStart = contentStart;
            _Horiz = isHorizontal;

            // These pick names tell the grabber from the track in drag and mouse events.
            _GrabberName = _Drawing.Actions.PickNames.Auto(0).Name;
            _BarName = _Drawing.Actions.PickNames.Auto(1).Name;

            ArrowDirection back = (ArrowDirection)(isHorizontal ? 2 : 0);
            ArrowDirection forward = (ArrowDirection)(isHorizontal ? 3 : 1);
            _Back = ScreenButton.ArrowButton(_ButtonLength, back);
            _Back.Click += (_) => SyncScrollUp();
            _Back.SetPadding(0);
            _Forward = ScreenButton.ArrowButton(_ButtonLength, forward);
            _Forward.Click += (_) => SyncScrollDown();
            _Forward.SetPadding(0);
            // Drags come from the drawing, so only presses on the track or grabber start one.
            _Drawing.Actions.Drag += Actions_Drag;

            PlaceChildLiteral(_Back, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            PlaceChildLiteral(_Forward, new Vector2d(0, _DisplayLength - _ButtonLength).Tr(_Horiz), AlignmentType.Low, AlignmentType.Low);
            PlaceChildLiteral(_Drawing, new Vector2d(0, _ButtonLength).Tr(_Horiz), AlignmentType.Low, AlignmentType.Low);

            RedrawGrabbers();

            Actions.MouseMoveReceived += new Action<MouseEventActivatedArgs>(Actions_MouseMoveReceived);
            Actions.MouseStateUpdated += new Action(Actions_MouseStateUpdated);
            Actions.MouseUpOccurred += Actions_MouseUpOccurred;
            // Both mouse-up events end a drag.
            Actions.MouseUpReceived += Actions_MouseUpOccurred;
        }

        private void Actions_MouseUpOccurred(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
                {
                    _DraggingOnBar = false;
                    _DraggingOnGrabber = false;
                    SetBarAndDraggerColors(obj.Id);
                    RedrawGrabbers();
                });
        }

        private void Actions_MouseStateUpdated()
        {
            DoAtSync(() =>
                {
                    SetBarAndDraggerColors(new Name(default(Guid)));
                    RedrawGrabbers();
                });
        }


        private void Actions_MouseMoveReceived(MouseEventActivatedArgs obj)
        {
            DoAtSync(()=>
                {
                    SetBarAndDraggerColors(obj.Id);
                    RedrawGrabbers();
                });            
        }

        /// <summary>
        /// Chooses colours from the drag state first and the hovered part second: a grabber drag
        /// gives a gray grabber, a track drag or hover on the track a darker track colour, hover on
        /// the grabber a slightly darker grabber. The track quad is always drawn FaintGray, so
        /// _BarColor shows only in the tick colour.
        /// </summary>
        private void SetBarAndDraggerColors(Name mouseId)
        {
            _GrabberColor = Colors.LightGray.Darken(.05);
            _BarColor = Colors.FaintGray;

            if(_DraggingOnGrabber)
            {
                _GrabberColor = Colors.Gray;
                _BarColor = Colors.FaintGray;
                return;
            }

            if(_DraggingOnBar)
            {
                _BarColor = _BarColor.Darken(.15);
                return;
            }

            if(mouseId == _GrabberName)
            {
                _GrabberColor = _GrabberColor.Darken(.1);
                return;
            }
            if(mouseId == _BarName)
            {
                _BarColor = _BarColor.Darken(.15);
                return;
            }
        }

        /// <summary>
        /// Content start when a track drag began; null until the first track press.
        /// </summary>
        double? _ContentBarDragStart = null;
        /// <summary>
        /// Grabber pixel position when a grabber drag began.
        /// </summary>
        double _DragStartGrabberPri;

        bool _DraggingOnGrabber;
        bool _DraggingOnBar;

        /// <summary>
        /// Grabber offset in pixels from the start of the track, set on each redraw.
        /// </summary>
        double _GrabberPos;
        
        private void TryBarDrag(double delta)
        {
            if (ContentLength < _DisplayLength) return; //don't allow dragging if we don't have a scroll.
            if (_ContentBarDragStart == null) return;

            // Subtracting the delta moves the content with the pointer, so dragging the track
            // forward lowers the content start.
            double contentStart = _ContentBarDragStart.Value - delta;
            contentStart = contentStart.Clamp(0, MaxContentStart);
            OnContentStartUpdateRequested(contentStart);
        }

        private void Actions_Drag(MouseDragEventArgs obj)
        {
            // IsResetting marks the start of a drag; the part pressed then decides how the whole
            // drag is handled.
            if(obj.IsResetting)
            {
                if (obj.Id == _GrabberName)
                {
                    _DraggingOnGrabber = true;
                    _DraggingOnBar = false;
                    _DragStartGrabberPri = _GrabberPos;
                }

                else if (obj.Id == _BarName)
                {
                    _DraggingOnBar = true;
                    _DraggingOnGrabber = false;
                    _ContentBarDragStart = _ContentStart;
                }
            }

            if (_DraggingOnGrabber)
            {
                // The grabber follows the pointer: its start position plus the drag delta becomes
                // the new pixel position.
                TryMoveDraggerTo(_DragStartGrabberPri + obj.DragDelta.Pri(_Horiz));
                return;
            }
            else if(_DraggingOnBar)
            {
                TryBarDrag(obj.DragDelta.Pri(_Horiz));
            }
        }
        
        /// <summary>
        /// Negative when the content is shorter than the display.
        /// </summary>
        public double MaxContentStart { get { return ContentLength - _DisplayLength; } }

        /// <summary>
        /// Maps content offsets to pixels over the slide length, the track less the grabber. E.g.
        /// display 200, content 800: track 164, grabber 41, slide 123, and content start 300 of the
        /// 600 scrollable gives 300/600*123 = 61.5 px.
        /// </summary>
        double ContentToPixels(double content) { return content / (_ContentLength - _DisplayLength) * SlideLength; }
        double PixelsToContent(double pixels) { return pixels / SlideLength * (_ContentLength - _DisplayLength); }

        /// <summary>
        /// The grabber is the displayed fraction of the track, at least one button length and at
        /// most the whole track; display 200 of content 800 on a 164 px track gives 41 px.
        /// </summary>
        double GrabberLengthPixels() { return Math.Max(Math.Min(TrackLength, TrackLength * _DisplayLength / _ContentLength), _ButtonLength); }
        double SlideLength { get { return TrackLength - GrabberLengthPixels(); } }
        double TrackLength { get { return _DisplayLength - 2 * _ButtonLength; } }

        void TryMoveDraggerTo(double desiredPri)
        {
            if (ContentLength < _DisplayLength) return; //don't allow dragging if we don't have a scroll.
            // Converts the pixel position back to content and clamps it to 0..MaxContentStart
            // before raising the request.
            double contentStart = PixelsToContent(desiredPri);
            if (contentStart < 0)
                contentStart = 0;
            if (contentStart > MaxContentStart)
                contentStart = MaxContentStart;

            OnContentStartUpdateRequested(contentStart);
        }

        private void RedrawGrabbers()
        {
            DoAtSync(() =>
            {
                // Clears the whole drawing and both named parts so each redraw starts empty.
                _Drawing.Clear();
                _Drawing.Clear(_BarName);
                _Drawing.Clear(_GrabberName);

                double pri0 = 0;
                double pri1 = pri0 + _ButtonLength;

                Vector2d topLeftBar = new Vector2d(pri0, 0).Tr(_Horiz);
                Vector2d topRightBar = new Vector2d(pri1, 0).Tr(_Horiz);
                // The track runs the display length less both buttons.
                Vector2d bottomLeftBar = topLeftBar + new Vector2d(0, _DisplayLength - 2 * _ButtonLength).Tr(_Horiz);
                Vector2d bottomRightBar = bottomLeftBar + new Vector2d(_ButtonLength, 0).Tr(_Horiz);

                _Drawing.SetActiveLayer(0);
                
                _Drawing.AddQuad(topLeftBar, bottomLeftBar, bottomRightBar, topRightBar, Colors.FaintGray, _BarName);

                _GrabberPos = 0;
                // With no content the grabber stays at 0.
                if(_ContentLength > 0)
                {
                    _GrabberPos = ContentToPixels(_ContentStart);
                }
                Vector2d topLeftDrag = new Vector2d(0, _GrabberPos).Tr(_Horiz);
                Vector2d topRightDrag = topLeftDrag + new Vector2d(_ButtonLength, 0).Tr(_Horiz);
                double length = GrabberLengthPixels();
                // The grabber is cut short so it never runs past the track's far end.
                if(_GrabberPos + length > TrackLength)
                {
                    length = TrackLength - _GrabberPos;
                }
                Vector2d bottomLeftDrag = topLeftDrag + new Vector2d(0, length).Tr(_Horiz);
                Vector2d bottomRightDrag = bottomLeftDrag + new Vector2d(_ButtonLength, 0).Tr(_Horiz);

                Color main = _GrabberColor;
                _Drawing.SetActiveLayer(2);
                _Drawing.AddQuad(topLeftDrag, topRightDrag, bottomRightDrag, bottomLeftDrag, main, main, main, main, _GrabberName);

                // Six ticks spaced a sixth of the track apart, shifted back by ContentStart modulo
                // that spacing so they slide as content scrolls. E.g. track 164 gives spacing
                // 27.33; ContentStart 30 shifts by 2.67, putting ticks at 24.67, 52, 79.33 and on
                // to 161.33.
                int numTicks = 6;
                Color tickColor = _BarColor.ModulateBrightness(-.07);
                double trackLength = _DisplayLength - 2 * _ButtonLength;
                double tickBufferDist = trackLength / numTicks;

                double firstTickOffset = (_ContentStart % tickBufferDist);
                _Drawing.SetActiveLayer(1);
                List<Point2> lines = new List<Point2>();
                List<Point2> bars = new List<Point2>();
                for (int i = 0; i < numTicks; i++)
                {
                    double pos = -firstTickOffset + (i+1) * tickBufferDist;
                    // Ticks within 2 px of either track end are skipped.
                    if (pos < 2) continue;
                    if (pos > trackLength - 2) continue;
                    Vector2d start = new Vector2d(0, pos).Tr(_Horiz);
                    lines.Add(new Point2(start, tickColor));
                    bars.Add(new Point2(start + new Vector2d(_ButtonLength, 0).Tr(_Horiz), tickColor));
                }
                // Ticks carry the track's name, so pressing one counts as a track press.
                _Drawing.AddLines(lines.ToArray(), bars.ToArray(), null, _BarName);

                _Drawing.Commit();
            }, _SetGrabberToken);
        }

        /// <summary>
        /// Button length across the bar and display length along it.
        /// </summary>
        public override Vector2d CalculateContentSize()
        {
            return new Vector2d(_ButtonLength, _DisplayLength).Tr(_Horiz);
        }

        public void ScrollUp()
        {
            DoAtSync(() =>
            {
                SyncScrollUp();
            });
        }

        public void ScrollDown()
        {
            DoAtSync(() =>
            {
                SyncScrollDown();
            });
        }

        private void SyncScrollUp()
        {
            // With content no longer than the display there is nothing to scroll.
            if (ContentLength <= _DisplayLength) return;

            // Steps back 20 content units, stopping at 0, and raises nothing if already there.
            double contentStart = Math.Max(_ContentStart - 20, 0);
            if (_ContentStart == contentStart) return;

            OnContentStartUpdateRequested(contentStart);
        }

        private void SyncScrollDown()
        {
            if (ContentLength <= _DisplayLength) return;

            double maxOffset = ContentLength - _DisplayLength;

            // Steps 20 units forward, stopping at the last full page, and raises nothing if
            // already there.
            double contentStart = Math.Min(_ContentStart + 20, maxOffset);
            if (_ContentStart == contentStart) return;

            OnContentStartUpdateRequested(contentStart);
        }

        public event Action<double> ContentStartUpdateRequested;
        /// <summary>
        /// Only asks for the new start; ContentStart is unchanged until a handler sets it.
        /// </summary>
        private void OnContentStartUpdateRequested(double contentStart)
        {
            if(ContentStartUpdateRequested != null)
            {
                ContentStartUpdateRequested(contentStart);
            }
        }
    }
}

/*
 * Builds and maintains the interactive overlay of a split-area figure. SplitFigureScreenOverlay
 * walks the split tree. For each node's visible children it creates or moves one SplitFigureBorder
 * per adjacent pair, and one unhide button per hidden child; at the end of the pass it removes any
 * border or button that was not visited. A SplitFigureBorder draws a grab quad and a thin line
 * along the shared edge, places hide and close buttons on each side and a swap button at the
 * middle, and raises their clicks as events, which the overlay re-raises as its own. Hovering one
 * of those buttons outlines the affected neighbor rectangles with colored hint quads, and state
 * changes are deferred through DoAtSync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// A stage placed at Start inside the overlay, so every child position here is relative to
    /// Start; the hint quads convert the overlay-space neighbor rectangles by subtracting Start.
    /// </summary>
    public class SplitFigureBorder : ScreenStage
    {
        #region control constants

        /// <summary>
        /// Button positions are a fraction of the boundary length along it plus a pixel standoff
        /// across it; for a 200 px boundary the hide buttons sit 80 px along and the close buttons
        /// 180 px along, each 10 px off the line.
        /// </summary>
        private const double _HideBtnFracAlong = 0.4;
        private const double _HideBtnStandOffPixels = 10.0;
        private const double _CloseBtnFracAlong = 0.9;
        private const double _CloseBtnStandOffPixels = 10.0;
        
        /// <summary>
        /// These are half-thicknesses: QuadSize doubles them and QuadPlacement shifts back by them,
        /// so a 5 gives a 10 px grab quad centered on the boundary and a 1 gives a 2 px line.
        /// </summary>
        private const double _QuadThicknessPixels = 5.0;
        private const double _LineThicknessPixels = 1.0;

        /// <summary>
        /// Width in pixels of each of the four outline strips drawn around a hovered neighbor
        /// rectangle.
        /// </summary>
        private const double _HintThickness = 6.0;

        #endregion

        /// <summary>
        /// Endpoints of the boundary in overlay coordinates; only the component along the boundary
        /// differs, and Length and QuadSize read it.
        /// </summary>
        public Vector2d Start;
        public Vector2d End;
        /// <summary>
        /// The children on either side of the boundary and the node that contains both; Neighbors
        /// builds the overlay's dictionary key from these three.
        /// </summary>
        public SplitAreaTree<Viz> Prev;
        public SplitAreaTree<Viz> Next;
        public SplitAreaTree<Viz> Container;
        Screen1Quad _Quad = null;
        Screen1Quad _Line = null;
        public ScreenCanvas HidePrevButton = null;
        public ScreenCanvas HideNextButton = null;
        public ScreenCanvas ClosePrevButton = null;
        public ScreenCanvas CloseNextButton = null;
        public ScreenCanvas SwapBtn;

        /// <summary>
        /// The button under the mouse, or null, plus which of the two sides that button affects;
        /// UpdateHintQuads reads all three.
        /// </summary>
        private ScreenCanvas _HintSubject = null;
        private List<Screen1Quad> _HintQuadsPrev = new List<Screen1Quad>();
        private List<Screen1Quad> _HintQuadsNext = new List<Screen1Quad>();
        private bool _HintIsPrev = false;
        private bool _HintIsNext = false;

        private Dictionary<ScreenCanvas, Color> _HintColors = new Dictionary<ScreenCanvas, Color>();

        /// <summary>
        /// Neighbor rectangles in overlay coordinates, kept only to draw the hint outlines.
        /// </summary>
        private Rectangle _Prev;
        private Rectangle _Next;

        public BorderNeighbors Neighbors() => new BorderNeighbors(Prev, Next, Container);

        public bool BoundaryIsHorizontal
        {
            // A container with Horizontal set lays its children side by side, so the line between
            // two of them runs vertically.
            get => !Container.Horizontal;
        }

        public SplitFigureBorder(Vector2d start, Vector2d end, SplitAreaTree<Viz> prev, SplitAreaTree<Viz> next, SplitAreaTree<Viz> container, Rectangle rPrev, Rectangle rNext)
            : base(null)
        {
            Start = start;
            End = end;
            Prev = prev;
            Next = next;
            _Prev = rPrev;
            _Next = rNext;
            Container = container;

            _Quad = new Screen1Quad(QuadSize(), Colors.Blue);
            // The quad's mouse-alive function is shared with every button below, so the buttons
            // respond to the same mouse proximity as the grab quad.
            _Quad.SetQuadDefaultMouseAlive();

            _Line = new Screen1Quad(QuadSize(_LineThicknessPixels), Colors.Black);

            // Hide and close buttons point away from the boundary, toward the side they act on: up
            // or left for Prev, down or right for Next.
            ControlDirection prevDir = BoundaryIsHorizontal ? ControlDirection.Up : ControlDirection.Left;
            ControlDirection nextDir = BoundaryIsHorizontal ? ControlDirection.Down : ControlDirection.Right;

            HidePrevButton = new MinimizeButton(prevDir, prev.GetName(), 20.0);
            HidePrevButton.SetIsMouseAlive(_Quad.AliveFactorFunc);
            HidePrevButton.Click += m => OnHideButtonClicked(Prev);

            HideNextButton = new MinimizeButton(nextDir, next.GetName(), 20.0);
            HideNextButton.SetIsMouseAlive(_Quad.AliveFactorFunc);
            HideNextButton.Click += m => OnHideButtonClicked(Next);

            ClosePrevButton = new CloseButton(prevDir, 15.0);
            ClosePrevButton.SetIsMouseAlive(_Quad.AliveFactorFunc);
            ClosePrevButton.Click += m => OnCloseButtonClicked(Prev);

            CloseNextButton = new CloseButton(nextDir, 15.0);
            CloseNextButton.SetIsMouseAlive(_Quad.AliveFactorFunc);
            CloseNextButton.Click += m => OnCloseButtonClicked(Next);

            // The swap button is the only one pointing along the boundary rather than across it.
            SwapBtn = new SwapButton(BoundaryIsHorizontal ? ControlDirection.Right : ControlDirection.Down, null, 20.0);
            SwapBtn.SetIsMouseAlive(_Quad.AliveFactorFunc);
            SwapBtn.Click += m => OnSwapButtonClicked(Prev, Next);

            // Draw order: black line lowest, blue quad above it, the hover outlines (layer 2)
            // above that, swap button on top so it stays clickable over the quad and outlines.
            PlaceChild(_Quad, QuadPlacement(), 1);
            PlaceChild(_Line, QuadPlacement(_LineThicknessPixels), 0);
            
            PlaceChild(HidePrevButton, PrevHidePlacement(), 0);
            PlaceChild(HideNextButton, NextHidePlacement(), 0);
            PlaceChild(ClosePrevButton, PrevClosePlacement(), 0);
            PlaceChild(CloseNextButton, NextClosePlacement(), 0);
            PlaceChild(SwapBtn, SwapPlacement(), 3);

            // Hide and close buttons outline only their own side, while the swap button outlines
            // both neighbors.
            RegisterButtonForHints(HidePrevButton, Colors.Green, true, false);
            RegisterButtonForHints(HideNextButton, Colors.Green, false, true);

            RegisterButtonForHints(ClosePrevButton, Colors.Red, true, false);
            RegisterButtonForHints(CloseNextButton, Colors.Red, false, true);

            RegisterButtonForHints(SwapBtn, Colors.BrightBlue, true, true);

            // Creates the hint quads once at sync time; with no hovered button they start hidden.
            DoAtSync(() => UpdateHintQuads());

        }

        /// <summary>
        /// Entering a button makes it the hint subject; leaving clears the subject only if it is
        /// still this button, so a leave that arrives after another button's enter does not wipe
        /// the newer hint.
        /// </summary>
        private void RegisterButtonForHints(ScreenCanvas btn, Color c, bool isPrev, bool isNext)
        {
            _HintColors.Add(btn, c);

            btn.Actions.MouseEnterAny += m => DoAtSync(() =>
            {
                _HintSubject = btn;
                _HintIsPrev = isPrev;
                _HintIsNext = isNext;
                UpdateHintQuads();
            });

            btn.Actions.MouseLeaveAny += m => DoAtSync(() =>
            {
                if (_HintSubject == btn)
                    _HintSubject = null;
                UpdateHintQuads();
            });
        }

        private void UpdateHintQuads()
        {
            // A side gets a color only while the hovered button affects that side; null hides that
            // side's outline.
            Color? prevColor = _HintSubject != null && _HintIsPrev ? _HintColors[_HintSubject] : (Color?)null;
            Color? nextColor = _HintSubject != null && _HintIsNext ? _HintColors[_HintSubject] : (Color?)null;

            UpdateHintQuadsSingle(_HintQuadsPrev, _Prev, prevColor);
            UpdateHintQuadsSingle(_HintQuadsNext, _Next, nextColor);
        }

        private void UpdateHintQuadsSingle(List<Screen1Quad> quads, Rectangle rect, Color? color)
        {
            // Red is only a placeholder for when there is no hint color, and in that case the
            // quads end up hidden.
            Color c = Colors.Red;
            bool has = color.HasValue;
            if (has)
                c = color.Value;

            // The first call creates four quads in AllDirs order (Up, Right, Down, Left); later
            // calls update them by index, so that order must stay the same.
            if (quads.Count == 0)
            {
                var dirs = AllDirs();
                for(int i = 0; i < 4; i++)
                {
                    GetStartEnd(rect, dirs[i], out var start, out var end);
                    var minVec = new Vector2d(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));
                    var diff = new Vector2d(Math.Abs(start.X - end.X), Math.Abs(start.Y - end.Y));
                    var size = SizeFromDiff(diff, _HintThickness);
                    // Right and Down strips are pulled back by the thickness so the outline lies
                    // inside the rectangle. With rect Left 100, Top 50, Right 300, Bottom 150 and
                    // Start (100,50), the Down strip gets size (200,6) at (0,94) and the Right
                    // strip gets size (6,100) at (194,0).
                    var minVecAdj = minVec - Start - ShiftDir(dirs[i]) * _HintThickness;

                    // the quad is placed by its top-left corner: the smallest X,Y point relative to the start vector
                    Screen1Quad quad = new Screen1Quad(size, c);
                    quads.Add(quad);
                    PlaceChildLiteral(quad, minVecAdj, AlignmentType.Low, AlignmentType.Low, 2, false);
                }
            }
            else
            {
                var dirs = AllDirs();
                for (int i = 0; i < 4; i++)
                {
                    GetStartEnd(rect, dirs[i], out var start, out var end);
                    var minVec = new Vector2d(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));
                    var diff = new Vector2d(Math.Abs(start.X - end.X), Math.Abs(start.Y - end.Y));
                    var size = SizeFromDiff(diff, _HintThickness);
                    var minVecAdj = minVec - Start - ShiftDir(dirs[i]) * _HintThickness;
                    quads[i].UpdateSize(size);
                    quads[i].UpdateColor(c);

                    UpdatePlacement(quads[i], Placement.Literal(minVecAdj, AlignmentType.Low, AlignmentType.Low));
                }
            }

            // Visibility is reset on every call, so the outline shows only while a hovered button
            // targets this side.
            for (int i = 0; i < 4; i++)
                quads[i].IsVisible = has;
        }

        /// <summary>
        /// Inward shift factors per edge: only the Right and Down edges move back by the strip
        /// thickness, because their start points lie on the far side of the rectangle.
        /// </summary>
        Vector2d ShiftDir(ControlDirection dir)
        {
            switch (dir)
            {
                case ControlDirection.Up: return new Vector2d(0, 0);
                case ControlDirection.Right: return new Vector2d(1,0);
                case ControlDirection.Down: return new Vector2d(0,1);
                case ControlDirection.Left: return new Vector2d(0,0);
                default: throw new Exception("impossible enum: " + dir.ToString());
            }
        }

        /// <summary>
        /// An edge with no Y extent is horizontal, so the thickness becomes its height; otherwise
        /// it is vertical and the thickness becomes its width. A degenerate rectangle with zero
        /// extent falls into the horizontal case as (0, thickness).
        /// </summary>
        Vector2d SizeFromDiff(Vector2d diff, double thickness)
        {
            if(diff.Y == 0)
            {
                return new Vector2d(diff.X, thickness);
            }
            else
            {
                return new Vector2d(thickness, diff.Y);
            }
        }

        static List<ControlDirection> AllDirs() => new List<ControlDirection>()
        { ControlDirection.Up, ControlDirection.Right, ControlDirection.Down, ControlDirection.Left };

        /// <summary>
        /// Gives the two corner points of the requested edge of r; Up and Left start at the same
        /// top-left corner.
        /// </summary>
        static void GetStartEnd(Rectangle r, ControlDirection edge, out Vector2d start, out Vector2d end)
        {
            switch (edge)
            {
                case ControlDirection.Up:
                    start = new Vector2d(r.Left, r.Top);
                    end = new Vector2d(r.Right, r.Top);
                    break;
                case ControlDirection.Down:
                    start = new Vector2d(r.Left, r.Bottom);
                    end = new Vector2d(r.Right, r.Bottom);
                    break;
                case ControlDirection.Left:
                    start = new Vector2d(r.Left, r.Top);
                    end = new Vector2d(r.Left, r.Bottom);
                    break;
                case ControlDirection.Right:
                    start = new Vector2d(r.Right, r.Top);
                    end = new Vector2d(r.Right, r.Bottom);
                    break;
                default:
                    throw new Exception("impossible enum: " + edge.ToString());
            }
        }

        /// <summary>
        /// Each of these events is raised only when something is subscribed; the overlay subscribes
        /// to all three and re-raises them.
        /// </summary>
        public event Action<SplitAreaTree<Viz>> HideButtonClicked;

        void OnHideButtonClicked(SplitAreaTree<Viz> viz)
        {
            HideButtonClicked?.Invoke(viz);
        }

        public event Action<SplitAreaTree<Viz>> CloseButtonClicked;

        void OnCloseButtonClicked(SplitAreaTree<Viz> viz)
        {
            CloseButtonClicked?.Invoke(viz);
        }

        public event Action<SplitAreaTree<Viz>, SplitAreaTree<Viz>> SwapButtonClicked;

        /// <summary>
        /// The swap button always passes Prev first and Next second.
        /// </summary>
        void OnSwapButtonClicked(SplitAreaTree<Viz> oldV, SplitAreaTree<Viz> newV)
        {
            SwapButtonClicked?.Invoke(oldV, newV);
        }

        #region styles

        /// <summary>
        /// Offset from Start along the boundary; a 200 px horizontal boundary with frac 0.4 gives
        /// (80,0).
        /// </summary>
        Vector2d Along(double frac)
        {
            double dist = Length() * frac;
            if (BoundaryIsHorizontal)
                return new Vector2d(dist, 0);
            else
                return new Vector2d(0, dist);
        }

        /// <summary>
        /// Unit vector across the boundary toward the Next side, because the overlay starts each
        /// border at Next's top-left corner.
        /// </summary>
        Vector2d Perp()
        {
            if (BoundaryIsHorizontal)
                return new Vector2d(0, 1);
            else
                return new Vector2d(1, 0);
        }

        double Length()
        {
            if (BoundaryIsHorizontal)
                return End.X - Start.X;
            else
                return End.Y - Start.Y;
        }

        /// <summary>
        /// Deferred to sync time. Resizes the quad and line and re-places every button and hint
        /// quad; moving the border itself to the new start is left to the caller.
        /// </summary>
        public void UpdateStartEnd(Rectangle prev, Rectangle next, Vector2d start, Vector2d end)
        {
            DoAtSync(() =>
            {
                _Prev = prev;
                _Next = next;
                Start = start;
                End = end;

                _Quad.UpdateSize(QuadSize());
                _Line.UpdateSize(QuadSize(_LineThicknessPixels));

                UpdatePlacement(HidePrevButton, PrevHidePlacement());
                UpdatePlacement(HideNextButton, NextHidePlacement());
                UpdatePlacement(ClosePrevButton, PrevClosePlacement());
                UpdatePlacement(CloseNextButton, NextClosePlacement());
                UpdatePlacement(SwapBtn, SwapPlacement());

                UpdateHintQuads();
            });
        }

        Vector2d QuadSize() => QuadSize(_QuadThicknessPixels);

        /// <summary>
        /// Quad spans the full boundary length and twice the thickness across it; with thickness 5
        /// on a 200 px horizontal boundary the size is (200,10).
        /// </summary>
        Vector2d QuadSize(double thickness)
        {
            double hThick = thickness * 2;
            if (BoundaryIsHorizontal)
            {
                return new Vector2d(End.X - Start.X, hThick);
            }
            else
            {
                return new Vector2d(hThick, End.Y - Start.Y);
            }
        }

        /// <summary>
        /// Moves the position back across the boundary by the standoff and aligns it High on that
        /// axis, mirroring NextPlacement's Low; e.g. a horizontal 200 px boundary gives the hide
        /// button (80,-10).
        /// </summary>
        Placement PrevPlacement(double fracAlong, double standoffPix)
        {
            Vector2d pos = Along(fracAlong) - Perp() * standoffPix;
            if (BoundaryIsHorizontal)
                return Placement.Literal(pos, AlignmentType.Center, AlignmentType.High);
            else
                return Placement.Literal(pos, AlignmentType.High, AlignmentType.Center);
        }

        Placement NextPlacement(double fracAlong, double standoffPix)
        {
            Vector2d pos = Along(fracAlong) + Perp() * standoffPix;
            if (BoundaryIsHorizontal)
                return Placement.Literal(pos, AlignmentType.Center, AlignmentType.Low);
            else
                return Placement.Literal(pos, AlignmentType.Low, AlignmentType.Center);
        }

        /// <summary>
        /// The swap button sits at the midpoint of the boundary, centered on both axes.
        /// </summary>
        Placement SwapPlacement()
        {
            return Placement.Literal(Along(0.5), AlignmentType.Center, AlignmentType.Center);
        }

        Placement PrevHidePlacement()
        {
            return PrevPlacement(_HideBtnFracAlong, _HideBtnStandOffPixels);
        }

        Placement NextHidePlacement()
        {
            return NextPlacement(_HideBtnFracAlong, _HideBtnStandOffPixels);
        }

        Placement PrevClosePlacement()
        {
            return PrevPlacement(_CloseBtnFracAlong, _CloseBtnStandOffPixels);
        }

        Placement NextClosePlacement()
        {
            return NextPlacement(_CloseBtnFracAlong, _CloseBtnStandOffPixels);
        }

        Placement QuadPlacement() => QuadPlacement(_QuadThicknessPixels);

        /// <summary>
        /// Shifts back across the boundary by one thickness so the double-thick quad straddles the
        /// line; thickness 5 on a horizontal boundary gives (0,-5), covering -5 to +5.
        /// </summary>
        Placement QuadPlacement(double thickness)
        {
            return Placement.Literal(Perp() * -1 * thickness, AlignmentType.Low, AlignmentType.Low);
        }

        #endregion
    }

    /// <summary>
    /// Overlay that owns every border and unhide button of a split figure and turns their clicks
    /// and drags into node-level events.
    /// </summary>
    public class SplitFigureScreenOverlay : ScreenPlatform
    {
        public event Action<SplitAreaTree<Viz>> HideNode;
        public event Action<SplitAreaTree<Viz>> CloseNode;
        public event Action<SplitAreaTree<Viz>, SplitAreaTree<Viz>> SwapNodes;
        public event Action<SplitAreaTree<Viz>> UnHideNode;
        public event Action<MouseDragEventArgs, SplitFigureBorder> BorderDragging;

        /// <summary>
        /// Borders are keyed by neighbor pair plus container, and unhide buttons by hidden node, so
        /// repeated passes update existing children instead of creating new ones.
        /// </summary>
        Dictionary<BorderNeighbors, SplitFigureBorder> _Borders = new Dictionary<BorderNeighbors, SplitFigureBorder>();
        Dictionary<SplitAreaTree<Viz>, UnhideButton> _UnhideIcons = new Dictionary<SplitAreaTree<Viz>, UnhideButton>();
        SyncActionToken _DraggersToken = new SyncActionToken();

        public SplitFigureScreenOverlay() : base()
        {
            
        }

        /// <summary>
        /// Defers the rebuild to sync time under the overlay's dragger token.
        /// </summary>
        public void UpdateScreenDraggers(List<SplitAreaTree<Viz>> allNodes, Size size)
        {
            DoAtSync(() => UpdateScreenDraggersSyncTime(allNodes, size), _DraggersToken);
        }

        enum HiddenLocation { First, After, Last }

        /// <summary>
        /// Must run at sync time. It reuses, creates or removes children to match the current tree
        /// and the size passed in.
        /// </summary>
        public void UpdateScreenDraggersSyncTime(List<SplitAreaTree<Viz>> allNodes, Size size)
        {
            var bordersUsed = new List<BorderNeighbors>();
            var hidingUsed = new List<SplitAreaTree<Viz>>();
            foreach (var node in allNodes)
            {
                var childs = node.GetChildren();
                var visChild = new List<SplitAreaTree<Viz>>();
                var hiddenGroups = new Dictionary<int, List<SplitAreaTree<Viz>>>();
                // Starting at -1 puts hidden children that come before the first visible one into
                // group -1, and the ones after visible child k into group k. For example [H1, V0,
                // H2, H3, V1] gives {-1:[H1], 0:[H2,H3]}.
                int visCount = -1;
                foreach (var kid in childs)
                {
                    if (kid.Hidden)
                    {
                        if (!hiddenGroups.ContainsKey(visCount))
                            hiddenGroups.Add(visCount, new List<SplitAreaTree<Viz>>());
                        hiddenGroups[visCount].Add(kid);
                    }
                    else
                    {
                        visChild.Add(kid);
                        visCount++;
                    }
                }

                // A node with no visible children adds no borders and no used hidden nodes, so any
                // unhide buttons for its children are removed at the end of the pass.
                if (visChild.Count > 0)
                {
                    var rectangles = visChild.Select(i => SplitFigure.GetRectangle(i.Area, false, size)).ToList();

                    // fromPrevDir points into the first visible child and fromBeforeDir points
                    // back toward the visible child the hidden ones follow; these become the
                    // unhide buttons' directions.
                    var fromPrevDir = node.Horizontal ? ControlDirection.Right : ControlDirection.Down;
                    var fromBeforeDir = node.Horizontal ? ControlDirection.Left : ControlDirection.Up;

                    for (int i = 0; i < visChild.Count; i++)
                    {

                        bool isFirst = i == 0;
                        bool isLast = i == visChild.Count - 1;

                        var firstHiddenKids = new List<SplitAreaTree<Viz>>();
                        if (isFirst && hiddenGroups.ContainsKey(-1))
                        {
                            firstHiddenKids = hiddenGroups[-1];
                        }

                        var hiddenAfterKids = new List<SplitAreaTree<Viz>>();
                        if (hiddenGroups.ContainsKey(i))
                        {
                            hiddenAfterKids = hiddenGroups[i];
                        }

                        var allCombos = new List<SplitAreaTree<Viz>>();
                        var allPlacements = new List<Placement>();
                        var allDirs = new List<ControlDirection>();

                        // Restarted for each group so that the icons in a group stack 25 px apart
                        // from their anchor.
                        int tempCount = 0;
                        foreach(var single in firstHiddenKids)
                        {
                            allCombos.Add(single);
                            allDirs.Add(fromPrevDir);
                            allPlacements.Add(HiddenIconPlacement(rectangles[i], node.Horizontal, HiddenLocation.First, tempCount++));
                        }
                        tempCount = 0;
                        foreach (var single in hiddenAfterKids)
                        {
                            allCombos.Add(single);
                            allDirs.Add(fromBeforeDir);
                            // After a visible child, the last one too, icons are aligned inward
                            // (High) so they stay inside its rectangle instead of hanging past
                            // its far edge, outside the figure after the last one.
                            allPlacements.Add(HiddenIconPlacement(rectangles[i], node.Horizontal, isLast ? HiddenLocation.Last : HiddenLocation.After, tempCount++));
                        }

                        for(int ii = 0; ii < allCombos.Count; ii++)
                        {
                            var hidden = allCombos[ii];
                            var placement = allPlacements[ii];
                            var dir = allDirs[ii];

                            // An existing button is only moved; otherwise one is created, and the
                            // dictionary ensures at most one per hidden node.
                            if(_UnhideIcons.TryGetValue(hidden, out var unhide))
                            {
                                UpdatePlacement(unhide, placement);
                            }
                            else
                            {
                                var hiddenBtn = new UnhideButton(dir, hidden.GetName(), 25.0);
                                hiddenBtn.Click += _ => UnHideNode?.Invoke(hidden);
                                hiddenBtn.SetIsMouseAliveProxy(hiddenBtn, m => hiddenBtn.OnMouseAliveFunc(m, XYDistType.Both, 50, 300));
                                PlaceChild(hiddenBtn, placement, 0, (Stencil?)null, false);
                                _UnhideIcons.Add(hidden, hiddenBtn);
                            }
                        }

                        // Records these hidden nodes so the cleanup after the pass keeps their
                        // buttons.
                        hidingUsed.AddRange(allCombos);

                        // One border for each pair of adjacent visible children. It starts at the
                        // later child's top-left corner; in a horizontal container, next rect Left
                        // 200, Top 0, Bottom 400 gives start (200,0) and end (200,400), a vertical
                        // boundary.
                        if (i > 0)
                        {
                            var prev = visChild[i - 1];
                            var next = visChild[i];
                            var rectNext = rectangles[i];
                            var rectPrev = rectangles[i - 1];

                            var start = new Vector2d(rectNext.Left, rectNext.Top);
                            var end = node.Horizontal ? new Vector2d(rectNext.Left, rectNext.Bottom) : new Vector2d(rectNext.Right, rectNext.Top);

                            BorderNeighbors bn = new BorderNeighbors(prev, next, node);
                            bordersUsed.Add(bn);
                            // An existing border gets new geometry and is moved to the new start,
                            // since UpdateStartEnd does not place the border itself.
                            if (_Borders.TryGetValue(bn, out var border))
                            {
                                border.UpdateStartEnd(rectPrev, rectNext, start, end);
                                UpdatePlacement(border, Placement.Literal(start, AlignmentType.Low, AlignmentType.Low));
                            }
                            else
                            {
                                border = new SplitFigureBorder(start, end, prev, next, node, rectPrev, rectNext);
                                PlaceChildLiteral(border, border.Start, AlignmentType.Low, AlignmentType.Low, 0, false);
                                // Drags on the border are forwarded together with the border, so
                                // the handler knows which Prev, Next and Container are being
                                // resized.
                                border.Actions.Drag += m => BorderDragging(m, border);

                                border.HideButtonClicked += s => HideNode?.Invoke(s);
                                border.CloseButtonClicked += s => CloseNode?.Invoke(s);
                                border.SwapButtonClicked += (s1, s2) => SwapNodes?.Invoke(s1, s2);
                                _Borders.Add(bn, border);
                            }
                        }
                    }
                }
            }
            // Runs only after every node has been visited, so anything left unvisited in this pass
            // is no longer in the layout.
            RemoveUnusedBorders(bordersUsed);
            RemoveUnusedUnhideButtons(hidingUsed);
        }

        void RemoveUnusedUnhideButtons(List<SplitAreaTree<Viz>> hiding)
        {
            // The keys are copied with ToList before removing, so the dictionary is not changed
            // while it is being enumerated.
            foreach(var removable in _UnhideIcons.Keys.Except(hiding).ToList())
            {
                var button = _UnhideIcons[removable];
                RemoveScreenChild(button);
                _UnhideIcons.Remove(removable);
            }
        }

        void RemoveUnusedBorders(List<BorderNeighbors> borders)
        {
            // Same pattern as the unhide cleanup: borders whose key was not used in this pass are
            // removed from the screen and from the dictionary.
            foreach (var removable in _Borders.Keys.Except(borders).ToList())
            {
                var border = _Borders[removable];
                RemoveScreenChild(border);
                _Borders.Remove(removable);
            }
        }

        Placement HiddenIconPlacement(Rectangle rect, bool horiz, HiddenLocation loc, int ix)
        {
            if (horiz)
                return HorizPlacement(rect, loc, ix);
            else
                return VertPlacement(rect, loc, ix);
        }

        /// <summary>
        /// In a horizontal container the icons sit at the child's vertical middle: on the right
        /// edge, aligned High, for After and Last, or on the left edge, aligned Low, for First,
        /// each ix lower by 25 px. For example rect X 0, Y 100, width 300, height 200, After, ix 1
        /// gives (300,225).
        /// </summary>
        Placement HorizPlacement(Rectangle rect, HiddenLocation loc, int ix)
        {
            bool afterOrLast = loc != HiddenLocation.First;
            Vector2d lift = new Vector2d(0,ix * 25);
            if (afterOrLast)
                return Placement.Literal(lift + new Vector2d(rect.Right, rect.Y + rect.Height / 2), AlignmentType.High, AlignmentType.Center);
            else
                return Placement.Literal(lift + new Vector2d(rect.Left, rect.Y + rect.Height / 2), AlignmentType.Low, AlignmentType.Center);
        }

        /// <summary>
        /// Vertical counterpart: icons sit at the horizontal middle, on the bottom edge aligned
        /// High or the top edge aligned Low, each ix 25 px further right.
        /// </summary>
        Placement VertPlacement(Rectangle rect, HiddenLocation loc, int ix)
        {
            bool afterOrLast = loc != HiddenLocation.First;
            Vector2d lift = new Vector2d(ix * 25, 0);
            if (afterOrLast)
                return Placement.Literal(lift + new Vector2d(rect.X + rect.Width / 2,rect.Bottom), AlignmentType.Center, AlignmentType.High);
            else
                return Placement.Literal(lift + new Vector2d(rect.X + rect.Width / 2, rect.Top), AlignmentType.Center, AlignmentType.Low);
        }
    }
}

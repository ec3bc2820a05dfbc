using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;


namespace ObservatoryLib
{
    /// <summary>
    /// Base class for one axis of a 3D plot. It owns a single builder holding the axis line, tick
    /// lines and mouse-over quads, plus a label recycler for the text. Subclasses pick which
    /// component of a 3D vector the axis runs along and which cube edge it sits on.
    /// </summary>
    public abstract class DynamicSingleAxis<TP, TV, TDim> : PhysicalSyncableBase<TP, TV>
        where TP : IPoint<TP, TV>
        where TV : IVP<TV, TP>
    {
        /// <summary>
        /// Default depth of the mouse-over strip, as a fraction of the visible volume's side length
        /// along each tick direction. Used when Settings.MouseOverLength is null.
        /// </summary>
        public const double MouseOverRefLength = 0.03;
        private Drawing<TP, TV> _Builder;
        private LabelRecycler _Recycler;
        private VertexCache<TP, TV> _VertsCache;
        protected abstract void ChooseCubeEdgesGL(CameraState camera, RectangularSolid volumeGl, 
            out Vector3d lower, out Vector3d upper);
        protected abstract double GetComponent(Vector3d v);
        protected abstract Vector3d SetComponent(Vector3d v, double value);
        protected abstract TP MakePoint(Vector3d p, Color c);
        protected Func<AxisMarkSpec, TickSet> _GetAxisMarks;

        public TDim Axis { get; private set; }

        public override void Synchronize()
        {
            base.Synchronize();
        }

        /// <summary>Changes the method to use when deciding what tick marks to use on each axis.</summary>
        /// <param name="getAxisMarks">This is a function taking physical axis mark specifications and giving information on how
        /// to draw major and minor ticks when the physical axis represents the given scale, and which ticks should
        /// be labelled.</param>
        public void SetAxisMarksMethod(Func<AxisMarkSpec, TickSet> getAxisMarks)
        {
            // Deferred to the sync step so that a refresh running at the same time never sees the
            // tick method swapped halfway through.
            DoAtSync(() =>
            {
                _GetAxisMarks = getAxisMarks;
            });
        }

        public SinglePhysicalAxisSettings Settings = new SinglePhysicalAxisSettings();

        private AxisFontSizer _FontSizer = new AxisFontSizer();
        private SyncActionToken _RefreshToken = new SyncActionToken(null);

        public DynamicSingleAxis(TDim axis) : base("plottablebase")
        {
            // Builder parameters are passed as they stand. The builder is left out of DataMinMax
            // so the axis geometry never widens the data range it is drawn around.
            _Builder = new Drawing<TP, TV>(8d, 2d);
            Axis = axis;
            _Builder.ExcludeFromDataMinMax = true;
            AddBuilder(_Builder);

            _Recycler = new LabelRecycler();
            AddChildToTree(_Recycler);

            // Any settings change redraws the axis. The settings object can therefore be edited
            // after construction without a manual refresh.
            Settings.Updated += RefreshAxesAndLabels;
        }

        private void RefreshAxesAndLabels()
        {
            // All refreshes share _RefreshToken, so a burst of camera, volume and mouse events can
            // be served by one queued redraw at sync time.
            DoAtSync(() =>
            {
                CameraState c = _Sync.View.Camera;
                RectangularSolid v = _Sync.View.VisibleVolumeData();
                UpdateLinesAndLabelsSingleAxis(c, v, _GetAxisMarks);
            }, _RefreshToken);
        }

        private void AddBuilder(ISyncableChild b)
        {
            AddChildToTree(b);
            // Parent is cleared right after AddChildToTree. Anything that depends on the builder's
            // Parent must not expect it to point back to this axis.
            b.Parent = null;

            b.Actions.MouseUpOccurred += (MouseEventActivatedArgs _) =>
            {
                RefreshAxesAndLabels();
            };
            b.Actions.MouseStateUpdated += () =>
            {
                RefreshAxesAndLabels();
            };
            b.Actions.Drag += (MouseDragEventArgs m) =>
            {
                OnPan(m);
            };
            b.Actions.MouseDoubleClickReceived += OnDoubleClick;
            b.Actions.MouseWheelReceived += (MouseEventActivatedArgs m) =>
            {
                OnMouseWheel(m.Delta > 0);
            };
        }

        public event Action<TDim, MouseEventArgs> CaptureMouse;
        public void OnCaptureMouse(MouseEventArgs m)
        {
            CaptureMouse?.Invoke(Axis, m);
        }

        public event Action<TDim,bool,MouseDragEventArgs> Pan;
        public void OnPan(MouseDragEventArgs mouse)
        {
            // special case, alt+S + left mouse is zooming, not panning
            ActivationPrecondition pan_zoom = new ActivationPrecondition
                (false, HoldingState.LeftClickAndKeys(Keys.S), null, null);
            // The activation state is read once and reused for both the zoom check and the
            // major-pan check below.
            ActivationPrecondition a = Actions.CurrentActivationState(mouse.X, mouse.Y);
            // Returns before the event is marked handled, so the same drag stays free for the zoom
            // handler.
            if (pan_zoom.IsActivated(a)) { return; }

            // Marked handled before the events fire, even when nobody is subscribed to Pan.
            mouse.HandledBy.Add(Actions);
            
            // Left click with left Control pans in major steps. The flag goes to Pan subscribers;
            // this class does not act on it.
            bool isMajor = new ActivationPrecondition(false, HoldingState.LeftClickAndKeys(Keys.LControlKey), 
                null, null).IsActivated(a);

            // On a resetting drag, capture listeners are told first, then the pan still fires for
            // the same mouse event.
            if (mouse.IsResetting)
            {
                CaptureMouse?.Invoke(Axis, mouse);
            }

            Pan?.Invoke(Axis, isMajor, mouse);
        }

        public event Action<TDim> DoubleClick;
        public void OnDoubleClick(MouseEventActivatedArgs m)
        {
            // Claims the double click only when someone listens. With no subscribers the click
            // stays unhandled for other targets.
            if (DoubleClick != null)
            {
                m.HandledBy.Add(Actions);
                DoubleClick(Axis);
            }
        }

        public event Action<TDim, bool> MouseWheel;
        public void OnMouseWheel(bool inward)
        {
            MouseWheel?.Invoke(Axis, inward);
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            // Subscribing under _Baton keeps these hookups from interleaving with other work that
            // takes the same lock.
            lock (_Baton)
            {
                base.WasAddedToSync(sync);

                sync.View.VisibleVolumeUpdated += RefreshAxesAndLabels;
                sync.View.CameraUpdated += RefreshAxesAndLabels;
                sync.View.ConversionUpdated += RefreshAxesAndLabels;
                sync.WindowSizeUpdated += VisualizationResize;
                sync.FirstSettled += RefreshAxesAndLabels;
            }
        }

        /// <summary>Refresh sizes, re-lay out labels, and shuffle lines when the visualization changes size.</summary>
        public void VisualizationResize(Size size, RectangularArea screenArea)
        {
            DoAtSync(() =>
            {
                _Logger.Info("Visualization size is: " + size);
                _Logger.Info("Screen area is: " + screenArea);
                // Labels are sized for the old window. Clearing them forces new strings to be made
                // at the new font size on the next refresh.
                _Recycler.Clear();
                _FontSizer.SetWindowSize(size);
                RefreshAxesAndLabels();
            });
        }

        // ----- axis and label drawing space -----

        private void UpdateLinesAndLabelsSingleAxis(CameraState camera, RectangularSolid volume, 
            Func<AxisMarkSpec, TickSet> getTicks)
        {
            Vector3d ss = volume.SideLengths;
            // A zero, negative or non-finite side length would make the tick sizes and GL
            // conversion below meaningless, so the refresh fails loudly instead of drawing
            // garbage.
            if (ss.X <= 0.0 || ss.Y <= 0.0 || ss.Z <= 0.0 || !ObsMath.IsOK(ss.X) || !ObsMath.IsOK(ss.Y) 
            || !ObsMath.IsOK(ss.Z))
            {
                throw new Exception("The desired visible volume is not valid: " + volume);
            }
            _Logger.Info("Volume is: " + volume);

            Color cForDrag;
            // The vertex cache and its two pick names are made once, on the first refresh. Mouse
            // picking then keeps working across redraws.
            if (_VertsCache == null)
            {
                Name n = Name.NewName();
                Name n2 = Name.NewName();
                _VertsCache = new VertexCache<TP, TV>(n, n2);
                _Builder.Actions.PickNames.AddManual(n);
                _Builder.Actions.PickNames.AddManual(n2);
            }
            // With every element switched off, labels are cleared and the cache is committed with
            // just a transparent reset point. Old geometry is still replaced rather than left on
            // screen.
            if (!Settings.ShowHideTickLabels && !Settings.ShowHideAxisLabel && !Settings.DrawAxes
            && !Settings.MajorTicks.Draw && !Settings.MinorTicks.Draw)
            {
                _Recycler.RefreshLabels(new List<PrintingDefinition>());
                _VertsCache.Reset(MakePoint(new Vector3d(0, 0, 0), Colors.Transparent));
                _VertsCache.Commit(_Builder, true);
                return;
            }
            // Drag color wins over hover color. Otherwise the mouse strip is transparent, yet it
            // is still drawn so it can be picked.
            if (_Builder.Actions.HasMouseCapture) { cForDrag = Settings.MouseDragColor; }
            else if (_Builder.Actions.MouseTargetState.MouseState == MouseTarget.Direct)
                { cForDrag = Settings.MouseOverColor; }
            else { cForDrag = Colors.Transparent; }

            IConverter3d cvt = _Sync.View.Converter;
            RectangularSolid visVolGl = volume.ConvertToGL(cvt);
            W("Visible data volume is: " + volume);
            W("Volume GL is: " + visVolGl);

            // The edge is chosen in GL space, where the camera is defined, and then mapped back to
            // data space. Tick values and min and max are in data units along the axis component.
            ChooseCubeEdgesGL(camera, visVolGl, out Vector3d lowerGl, out Vector3d upperGl);
            Vector3d lower = cvt.ToDataCoords(lowerGl);
            Vector3d upper = cvt.ToDataCoords(upperGl);
            double min = GetComponent(lower);
            double max = GetComponent(upper);

            AxisMarkSpec mark_spec = new AxisMarkSpec(min, max, Settings.MajorTicks, Settings.MinorTicks,
                Settings.TargetTickCount);
            TickSet marks = getTicks(mark_spec);

            CreateLabelsSingleAxis(Settings, marks.Labels, lower, upper, volume.Center);
            List<Vector3d> ticks;
            // With no ticks the direction list stays empty. That also removes the mouse-over quads
            // below, since they loop over the same list.
            if (marks.Ticks.Any())
            {
                ticks = CalculateTickDirections(volume.Center, lower, upper);
            } else
            {
                ticks = new List<Vector3d>();
            }

            // The reset color is the major tick color; each tick line below sets its own color
            // through MakePoint.
            _VertsCache.Reset(MakePoint(new Vector3d(0, 0, 0), Settings.MajorTicks.Color));
            
            foreach(Tick t in marks.Ticks)
            {
                // Ticks outside [min, max] are skipped, so a tick layout may return values beyond
                // the visible edge.
                if (t.Value > max || t.Value < min) { continue; } //Do not draw ticks outside of the axis range.
                Vector3d sp = SetComponent(lower, t.Value);
                foreach (Vector3d w in ticks)
                {
                    // At any point along the size ticks go into, they have the same size in WCS.
                    Vector3d esTickSide = w * Math.Abs(VectorExtensions.Dot(volume.SideLengths, w));
                    Vector3d minTick = sp + esTickSide * t.MinFactor;
                    Vector3d maxTick = sp + esTickSide * t.MaxFactor;
                    TP minTickV = MakePoint(minTick, t.Color);
                    TP maxTickV = MakePoint(maxTick, t.Color);
                    _VertsCache.AddLine(minTickV, maxTickV, t.Thickness);
                }
            }

            double mouseOverLength = Settings.MouseOverLength ?? MouseOverRefLength;

            if (Settings.DisableMouseOverRegion == false)
            {
                foreach (Vector3d w in ticks)
                {
                    // The strip runs the full axis length and reaches out by mouseOverLength times
                    // the side length along w. With the default 0.03 and a side of 10, that is 0.3
                    // data units. One quad is drawn per tick direction.
                    Vector3d mouseOverExtra = w * mouseOverLength * Math.Abs(VectorExtensions.Dot(volume.SideLengths, w));
                    TP minm = MakePoint(lower + mouseOverExtra, cForDrag);
                    TP maxm = MakePoint(upper + mouseOverExtra, cForDrag);
                    TP minoInner = MakePoint(lower, cForDrag);
                    TP maxoInner = MakePoint(upper, cForDrag);
                    _VertsCache.AddQuad(minoInner, minm, maxm, maxoInner);
                }
            }

            if (Settings.DrawAxes)
            {
                TP lowerTP = MakePoint(lower, Settings.AxisColor);
                TP upperTP = MakePoint(upper, Settings.AxisColor);
                W("LowerGL = " + lowerGl + " | UpperGL = " + upperGl);
                W("AxisLine ranges from: " + lowerTP + " to " + upperTP);
                _VertsCache.AddLine(lowerTP, upperTP);
            }
            // Commit comes last, after all lines and quads are added, so the builder gets the
            // whole set at once.
            _VertsCache.Commit(_Builder, true);
        }

        //Creates all visual labels regarding this particular axis: major and minor tick values, and the axis name, while avoiding overlapping labels.
        private void CreateLabelsSingleAxis(SinglePhysicalAxisSettings settings, TickLabel[] tickLabels, Vector3d lower, Vector3d upper, Vector3d volumeCenter)
        {
            Vector2d lowerPixel = _Sync.ToPixels(lower);
            Vector2d upperPixel = _Sync.ToPixels(upper);
            Vector2d volumeCenterPixel = _Sync.ToPixels(volumeCenter);
            // Every label is pushed along this one screen-space normal, which points away from the
            // projected volume center.
            Vector2d perpDir = CalculateOutwardPerpVector(lowerPixel, upperPixel, volumeCenterPixel);

            // minPerp is the farthest any tick label reaches from the axis. The axis label stands
            // off beyond it so the two do not overlap.
            List<PrintingDefinition> labelDefs = TickLabelDefinitions(settings, lower, upper, perpDir, tickLabels, out double minPerp);
            if (settings.ShowHideAxisLabel)
            {
                labelDefs.Add(AxisLabelDefinition(settings, lower, upper, perpDir, minPerp));
            }

            //Figure boundaries of all labels:
            Vector2d[] allCorners = labelDefs.Select(i => i.UpperLeft).Concat(labelDefs.Select(i => i.LowerRight)).ToArray();

            Vector2d topLeft = ObsMath.ComponentWiseMin(allCorners);
            Vector2d lowerRight = ObsMath.ComponentWiseMax(allCorners);
            _Recycler.RefreshLabels(labelDefs);
        }

        private PrintingDefinition AxisLabelDefinition (SinglePhysicalAxisSettings settings, 
            Vector3d lower, Vector3d upper, Vector2d outwardPerp, double minPerp)
        {
            //Axis label, simply centered at half the axis's length's location:
            Vector3d half = (lower + upper) * 0.5;
            Vector2d halfPixels = _Sync.ToPixels(half);
            bool mostlyVertical = IsMostlyVertical(_Sync.ToPixels(lower), _Sync.ToPixels(upper));
            double fontPixels = _FontSizer.FontSizePixels(settings.AxisLabelFontSize);
            // The standoff is measured from the tick labels' extent, not the axis line, so hiding
            // tick labels (minPerp 0) pulls the axis label in.
            double standOff = minPerp + _FontSizer.AxisLabelStandoffPixels(fontPixels);
            PrintingDefinition labelDef = GetPrintingDefinition(settings.AxisLabel, settings.AxisLabelColor,
            fontPixels, standOff, halfPixels, outwardPerp, out double maxPerp, mostlyVertical);
            return labelDef;
        }

        private List<PrintingDefinition> TickLabelDefinitions (SinglePhysicalAxisSettings settings, 
            Vector3d lower, Vector3d upper, Vector2d outward, TickLabel[] tickLabels, out double maxPerp)
        {
            List<PrintingDefinition> labelDefs = new List<PrintingDefinition>();
            maxPerp = 0;
            if (!settings.ShowHideTickLabels) { return labelDefs; } //Can abort early to avoid doing unnecessary calculations.

            //Evaluate the axis extremities along the axis' vector:
            Vector2d upper2 = _Sync.ToPixels(upper);
            Vector2d lower2 = _Sync.ToPixels(lower);
            // The unit direction runs from upper to lower in pixels. Label extents are measured as
            // projections onto it.
            Vector2d dirAlong = (lower2 - upper2).Unitize();
            double upperComponent = VectorExtensions.Dot(upper2, dirAlong);
            double lowerComponent = VectorExtensions.Dot(lower2, dirAlong);
            double minComponent = Math.Min(upperComponent, lowerComponent);
            double maxComponent = Math.Max(upperComponent, lowerComponent);

            //Create a label for each 2d tick:
            double fontPixels = _FontSizer.FontSizePixels(settings.TickLabelFontSize);
            foreach (TickLabel tick in tickLabels)
            {
                double standOff = _FontSizer.TickStandoffPixels(fontPixels, tick.StandoffRows);
                Vector3d tickPosition = SetComponent(lower, tick.Value);
                PrintingDefinition labelDef = GetPrintingDefinition(tick.Label, settings.TickLabelColor, 
                    fontPixels, standOff, _Sync.ToPixels(tickPosition), outward, out double curPerp);
                maxPerp = Math.Max(maxPerp, curPerp);
                // Labels that cannot be pulled back inside the axis's pixel span are dropped, not
                // drawn hanging off the end.
                labelDef = ShiftForSpillBeyondDataRange(labelDef, dirAlong, lower, tick, minComponent, maxComponent, out bool giveup);

                if (!giveup)
                {
                    labelDefs.Add(labelDef);
                }
            }

            return labelDefs;
        }

        /// <summary>This gets the positions for a text label for a tick, so they don't overlap.
        /// It will apply any corrections necessary to make sure that the label doesn't run out of bounds, and that
        /// it doesn't overlap with another label.</summary>
        public static PrintingDefinition GetPrintingDefinition(string label, Color foreColor,
        double fontSize, double standOff, Vector2d targetPixels, Vector2d perp, out double maxPerp, bool isVertical = false)
        {
            Color backColor = Colors.Transparent;

            //Our target pixel is the middle of the three-state mouse target image.
            Vector2d labelSize = ScreenLabel.SizeOfString(label, fontSize, isVertical);
            Vector2d half = labelSize / 2;

            //Initial label location to the upper left of the middle target pixel - more than half the size of the label.
            //1.  Determine where the label would go, ignoring overcrowding:
            Vector2d correctedPerp = perp;
            // A negative standoff flips the side used for the overlap shift. The sign of standOff
            // also flips deviationFromCenter below, so the label lands on the opposite side.
            if (standOff < 0) { correctedPerp *= -1; }
            //We get the largest perpendicular vector to move away from the target pixel's center along any axis.
            //If we moved the label directly for that axis, its other corners would still be inside of the target pixel.
            //By getting the largest axis, all corners of the label will therefore be outside of the target pixel.
            //This will be further edited by the calling tick marks method.
            Vector2d shift = CalculateLabelShift(label, fontSize, correctedPerp, isVertical);
            Vector2d unitPerp = perp.Unitize(); 
            Vector2d deviationFromCenter = -standOff * unitPerp;
            
            Vector2d trueHalf = half + shift;
            Vector2d upperLeft = (trueHalf + deviationFromCenter);
            // upperLeft holds the offset from the target to the label's top-left corner.
            // Subtracting it from targetPixels gives the actual corner.
            Vector2d upperLeft2 = targetPixels - upperLeft;

            Vector2d lowerLeft = upperLeft2 + new Vector2d(0, labelSize.Y);
            Vector2d upperRight = upperLeft2 + new Vector2d(labelSize.X, 0);
            Vector2d lowerRight = upperLeft2 + labelSize;

            // Each corner is projected onto perp relative to the target. The largest value is how
            // far the label reaches outward, which callers use to stack the next label.
            double ulDist = VectorExtensions.Dot(upperLeft2 - targetPixels, perp);
            double llDist = VectorExtensions.Dot(lowerLeft - targetPixels, perp);
            double urDist = VectorExtensions.Dot(upperRight - targetPixels, perp);
            double lrDist = VectorExtensions.Dot(lowerRight - targetPixels, perp);

            double leftDist = Math.Max(ulDist, llDist);
            double rightDist = Math.Max(urDist, lrDist);
            maxPerp = Math.Max(leftDist, rightDist);
            
            return new PrintingDefinition(label, fontSize, upperLeft2, labelSize, foreColor, backColor, isVertical);
        }

        /// <summary>This calculates what a label's bounding box needs to move by to not overlap the center;
        /// it is defined in terms of its minimum distance from the center pixel value.</summary>
        private static Vector2d CalculateLabelShift(string label, double fontSize, 
            Vector2d perp, bool isVertical = false)
        {
            // A null label needs no shift. An empty string still goes through and measures as
            // whatever SizeOfString returns.
            if(label == null) { return new Vector2d(0, 0); }

            perp = perp.Unitize();

            //Can we avoid drawing over the center?
            //We want to find what amount to shift the label by so that no part of its bounding box is
            //inside the circle around the center pixel: so find the most negative and least negative components
            //along the line of the perpendicular direction:
            //That could actually be any part of the circle, in case the label is really long.
            Vector2d size = ScreenLabel.SizeOfString(label, fontSize);
            // For vertical text the width and height are swapped, so the half extents match the
            // rotated box.
            if (isVertical) { size = new Vector2d(size.Y, size.X); }
            double halfX = 0.5 * size.X;
            double halfY = 0.5 * size.Y;
            // The four corner offsets (±halfX, ±halfY) are projected onto perp. The most negative
            // one is how far the box reaches back toward the target along perp.
            double minComponent = double.MaxValue;
            Vector2d increment = new Vector2d(halfX, halfY);
            double component = VectorExtensions.Dot(increment, perp);
            if (component < minComponent) { minComponent = component; }
            increment.X *= -1;
            component = VectorExtensions.Dot(increment, perp);
            if (component < minComponent) { minComponent = component; }
            increment.Y *= -1;
            component = VectorExtensions.Dot(increment, perp);
            if (component < minComponent) { minComponent = component; }
            increment.X *= -1;
            component = VectorExtensions.Dot(increment, perp);
            if (component < minComponent) { minComponent = component; }

            // Returns that overlap as a vector along perp, which is zero when no corner reaches
            // back. Example: a 40x10 box with perp (0,1) gives a minimum of -5, so the shift is
            // (0,-5).
            if (minComponent < 0)
            {
                return perp * minComponent;
            } else
            {
                return new Vector2d(0, 0);
            }
        }

        /// <summary>Debug trace hook; currently a no-op.</summary>
        private void W(string s)
        {
        }

        /// <summary>Returns the position to move a tick back towards the volume if it will probably hang out of bounds.</summary>
        private PrintingDefinition ShiftForSpillBeyondDataRange(PrintingDefinition p, Vector2d dirAlong, 
            Vector3d lower, TickLabel tick, double min, double max, out bool uncorrectable)
        {
            uncorrectable = false;
            // Null or empty labels are never dropped or moved; the recycler skips blank labels
            // anyway.
            if (String.IsNullOrEmpty(p.Label)) { return p; }

            //Given a line for the axis, see what region it spans.
            Vector2d size = ScreenLabel.SizeOfString(p.Label, p.Spec.FontSize);
            Vector2d topLeft = p.UpperLeft;
            Vector2d lowerRight = p.UpperLeft + size;
            double topCoord = VectorExtensions.Dot(topLeft, dirAlong);
            double rightCoord = VectorExtensions.Dot(lowerRight, dirAlong);
            double localMinAlongLine = Math.Min(topCoord, rightCoord);
            double localMaxAlongLine = Math.Max(topCoord, rightCoord);

            //Figure the direction the label will be shifted to in the worst case:
            //(Is there enough room for this label to move out of bounds without moving it?)
            double backwardsShiftPixels = VectorExtensions.Dot(_Sync.ToPixels(SetComponent(lower, tick.MinDataRep)), dirAlong) - localMaxAlongLine;
            double forwardShiftPixels = VectorExtensions.Dot(_Sync.ToPixels(SetComponent(lower, tick.MaxDataRep)), dirAlong) - localMinAlongLine;
            forwardShiftPixels *= -1;

            //Begin with a heuristic check:
            if(localMinAlongLine < min) //Moving it forward would push it out of view:
            {
                double spill = min - localMinAlongLine;
                if(spill > backwardsShiftPixels)
                {
                    uncorrectable = true;
                    return p; //Don't bother making corrections.
                }
                
                p.UpperLeft += dirAlong * spill;
            } else if(localMaxAlongLine > max) //Moving it backwards would push it out of view.
            {
                double spill = localMaxAlongLine - max;
                if(spill > forwardShiftPixels)
                {
                    uncorrectable = true;
                    return p; //Don't bother making corrections.
                }

                p.UpperLeft -= dirAlong * spill;
            }
            return p; //Assume we'll be making this correction.
        }

        public override Bounds<TV> DataMinMax()
        {
            // Returning null keeps the axis from adding anything to the plot's data bounds.
            return null; //All visible data is in view, so tick labels do not spill out.
        }

        /// <summary>Returns a list of the final vectors we might need to describe a single tick mark based on a plane:
        /// this will depend on which octants the axis labels live in.</summary>
        private static List<Vector3d> CalculateTickDirections(Vector3d subjectCenter, Vector3d lowerEnd, Vector3d upperEnd)
        {
            Vector3d labelCenter = (lowerEnd + upperEnd) / 2;
            // Unitized version of line, normally axis aligned:
            Vector3d inclination = upperEnd - lowerEnd;
            // Snapped to the nearest cardinal vector, so an axis only slightly off a grid
            // direction still gets ticks along the other two axes.
            inclination = VectorExtensions.NearestCardinalVector(inclination);
                
            // Each tick direction points from the axis midpoint toward the volume center, so ticks
            // grow into the data box.
            Vector3d xMove = subjectCenter.X > labelCenter.X ? Vector3d.UnitX : -Vector3d.UnitX;
            Vector3d yMove = subjectCenter.Y > labelCenter.Y ? Vector3d.UnitY : -Vector3d.UnitY;
            Vector3d zMove = subjectCenter.Z > labelCenter.Z ? Vector3d.UnitZ : -Vector3d.UnitZ;
            List<Vector3d> allDirs = new List<Vector3d>();

            // Components are compared to exactly 0, which works because inclination is a cardinal
            // vector. For a normal axis, two directions come out.
            if(DimHelpers.GetComponent(inclination, D3.X) == 0)
            {
                allDirs.Add(xMove);
            }
            if (DimHelpers.GetComponent(inclination, D3.Y) == 0)
            {
                allDirs.Add(yMove);
            }
            if (DimHelpers.GetComponent(inclination, D3.Z) == 0)
            {
                allDirs.Add(zMove);
            }
            return allDirs;
        }

        /// <summary>Given the center of a subject (an Observatory control), find the perpendicular unit vector that
        /// would move the subject down (in pixel terms) and away from the label locations.</summary>
        private static Vector2d CalculateOutwardPerpVector(Vector2d lowerPixel, Vector2d upperPixel, Vector2d subjCenter)
        {
            Vector2d labelCenter = (lowerPixel + upperPixel) / 2;
            // The perpendicular is chosen to point away from the volume center's side. The sign
            // test keeps this true whichever way the axis runs on screen.
            Vector2d pLabel = (upperPixel - lowerPixel).RightPerpendicular(); //Notice we are left-handed in this setup.
            Vector2d displacement = subjCenter - labelCenter;
            double test = VectorExtensions.Dot(pLabel, displacement);
            if (test > 0) //If this is true, then we need to flip our perpendicular direction to go outwards.
            {
                pLabel *= -1;
            }
            return pLabel.Unitize();
        }

        /// <summary>Used to figure out if to move text up one or put it to the right.</summary>
        private static bool IsMostlyVertical(Vector2d upper, Vector2d lower)
        {
            Vector2d dif = upper - lower;
            // Counts as vertical only when the vertical span is more than twice the horizontal
            // one, about 63 degrees or more from horizontal.
            return Math.Abs(dif.Y) > Math.Abs(2 * dif.X);
        }
    }
}

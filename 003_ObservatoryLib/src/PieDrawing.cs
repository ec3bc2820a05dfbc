/*
 * Draws a pie chart from a list of valued slices, each taking an arc of the circle in proportion
 * to its share of the total, starting at FillOrigin and running in FillDirection. GetSpecs turns
 * the slices into angle ranges, UpdateDrawing turns each range into a fan of colored triangles
 * plus a black outline in _Drawing, and UpdateLabelsSyncTime places label stacks at slice centers
 * or on the rim. Each slice gets a generated Name that serves both as its drawing id and as the id
 * carried by mouse events. Hovering makes a slice the active one, which is drawn pushed outward,
 * and a click raises ClickedOnSlice. The public setters and the hover handler set
 * _LabelsNeedUpdate before redrawing, so labels are rebuilt only when their settings or the slice
 * angles change.
 */
using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class PieDrawing : ScreenStage
    {
        public readonly double Radius;
        /// <summary>
        /// Holds all slice geometry: UpdateDrawing writes triangles on layer 1 and outlines on
        /// layer 2, tagging both with the slice's Name so Clear(id) replaces only that slice's
        /// shapes.
        /// </summary>
        public readonly ScreenDrawing _Drawing = new ScreenDrawing(8, 2);
        /// <summary>
        /// Arc point budget for the whole circle, 2 * radius, shared out by slice fraction in
        /// GetSpecs; with radius 50 it is 100, so a slice holding 25% of the total gets 25 rim
        /// points.
        /// </summary>
        int _NumPts;

        Dictionary<Name, ScreenLabel> _SliceLbls = new Dictionary<Name, ScreenLabel>();

        List<PieSlice> _Slices;
        /// <summary>
        /// Two-way map between each slice and its generated Name; the mouse handlers look slices up
        /// by the Name in the event, and GetSpecs tags each SliceSpec with it.
        /// </summary>
        UniqueDictionary<PieSlice, Name> _SliceIds = new UniqueDictionary<PieSlice, Name>();

        /// <summary>
        /// The slice under the mouse, or PieSlice.None; GetSpecs explodes the slice equal to it.
        /// </summary>
        PieSlice _ActiveSlice = PieSlice.None;

        /// <summary>
        /// Starts true so the constructor's first UpdateDrawing builds the labels; it is cleared
        /// after each rebuild.
        /// </summary>
        bool _LabelsNeedUpdate = true;

        /// <summary>
        /// Label stacks currently placed as children, kept so the next rebuild can remove them.
        /// </summary>
        List<LabelStack> _Lbls = new List<LabelStack>();

        public Direction FillDirection { get; private set; }
        public Origin FillOrigin { get; private set; }

        public event Action<PieSlice> HoveredOnSlice;
        public event Action<PieSlice> ClickedOnSlice;

        public PieLabelSpec Labels { get; private set; }
        
        public PieDrawing(double radius, params PieSlice[] slices) : base()
        {
            Radius = radius;
            this.FillDirection = Direction.Clockwise;
            this.FillOrigin = Origin.North;
            this.Labels = PieLabelSpec.Default();
            _NumPts = (int)(2 * radius);
            _Slices = slices.ToList();
            for (int i = 0; i < _Slices.Count; i++)
                _SliceIds.Add(slices[i], Actions.PickNames.Auto(i).Name);
            

            // The drawing spans the whole stage while geometry is computed in pixels from 0 to 2 *
            // Radius; the square aspect ratio and the minimum size keep that circle round and
            // uncut.
            this.PlaceChildFractional(_Drawing, new Vector2d(0, 0), new Vector2d(1, 1), AlignmentType.Low, AlignmentType.Low);
            this.SetAspectRatio(1);
            this.SetMinWidth(2 * radius);
            this.SetMinHeight(2 * radius);

            // The mouse enter and leave handlers below are empty, so hover tracking relies on
            // MouseMoveOccurred alone.
            Actions.MouseMoveOccurred += Actions_MouseMoveOccurred;
            Actions.MouseEnterAny += Actions_MouseEnterDirect;
            Actions.MouseLeaveAny += Actions_MouseLeaveDirect;

            Actions.Click += Actions_Click;

            UpdateDrawing();
        }

        /// <summary>
        /// The spec object is stored by reference, so later changes the caller makes to it show up
        /// at the next label rebuild.
        /// </summary>
        public void SetLabelProperties(PieLabelSpec spec) => DoAtSync(() =>
        {
            Labels = spec;
            _LabelsNeedUpdate = true;
            UpdateDrawing();
        });
        /// <summary>
        /// Mutates the current Labels in place. Choosing LabelLocations.None hides that label kind,
        /// because UpdateLabelsSyncTime builds stacks only for SliceCenter and SliceOutside.
        /// </summary>
        public void SetLabelLocation(LabelType type, LabelLocations loc) => DoAtSync(() =>
        {
            switch (type)
            {
                case LabelType.Name:
                    Labels.NameLoc = loc;
                    break;
                case LabelType.Value:
                    Labels.DataLoc = loc;
                    break;
                case LabelType.Percent:
                    Labels.PercentLoc = loc;
                    break;
            }
            _LabelsNeedUpdate = true;
            UpdateDrawing();
        });
        /// <summary>
        /// NameLabels and its siblings are struct fields of a class, not properties, so setting
        /// FontSize through them changes the stored value rather than a copy.
        /// </summary>
        public void SetLabelFontSize(double fontSize) => DoAtSync(() =>
        {
            Labels.NameLabels.FontSize = fontSize;
            Labels.DataLabels.FontSize = fontSize;
            Labels.PercentLabels.FontSize = fontSize;
            _LabelsNeedUpdate = true;
            UpdateDrawing();
        });
        /// <summary>
        /// Sets the fill direction and origin of the pie chart
        /// </summary>
        /// <param name="dir">Clockwise or counterclockwise</param>
        /// <param name="origin">East, west, north, or south</param>
        public void SetFillOrder(Direction dir = Direction.Counterclockwise, Origin origin = Origin.East) => DoAtSync(() =>
        {
            // These defaults give counterclockwise from east, unlike the constructor's clockwise
            // from north. A new fill order moves every slice's angles, so the labels are flagged
            // for a rebuild too.
            this.FillDirection = dir;
            this.FillOrigin = origin;
            _LabelsNeedUpdate = true;
            UpdateDrawing();
        });
        #region derived properties
        private double _Scale => Radius;
        /// <summary>
        /// Pie center in the drawing's local pixels, (Radius, Radius).
        /// </summary>
        private Vector2d _Center => new Vector2d(_Scale, _Scale);
        /// <summary>
        /// Converts a chart angle, measured from FillOrigin in FillDirection, into a standard
        /// counterclockwise-from-east angle; East falls through with offset 0. Example: origin
        /// North, clockwise, theta π/2 gives π/2 − π/2 = 0, so a quarter turn clockwise from north
        /// lands on east.
        /// </summary>
        private double OrgTheta(double theta)
        {
            double org = 0;
            switch(FillOrigin)
            {
                case Origin.North:
                    org = Math.PI / 2;
                    break;
                case Origin.West:
                    org = Math.PI;
                    break;
                case Origin.South:
                    org = -Math.PI / 2;
                    break;
            }
            bool cw = FillDirection == Direction.Clockwise;
            double dir = cw ? -theta : theta;
            return org + dir;
        }
        private Vector2d GetXY(double theta)
        {
            // the screen coordinate system has positive y going *down*, so we need to invert the sin component
            double ot = OrgTheta(theta);
            // Example: Radius 50 and ot 0 give (100, 50), the right edge; ot π/2 gives (50, 0),
            // the top.
            return _Scale * (new Vector2d(1, 1) + new Vector2d(Math.Cos(ot), -Math.Sin(ot)));
        }
        /// <summary>
        /// Returns the anchor and alignment for a slice's label stack at the given location,
        /// shifted with the slice when it is exploded; for LabelLocations.None it returns null.
        /// </summary>
        private Placement GetPlacement(SliceSpec ss, LabelLocations ll)
        {
            Vector2d xy = GetXY(ss.ThMid);
            Vector2d dxy = GetExplodeShift(ss);
            // Center labels sit three quarters of the way out along the slice's middle angle.
            if (ll == LabelLocations.SliceCenter)
                return Placement.Literal(_Center + 0.75 * (xy - _Center) + dxy, AlignmentType.Center, AlignmentType.Center);
            else if (ll == LabelLocations.SliceOutside)
            {
                // Outside labels anchor on the rim at the middle angle and flip horizontal and
                // vertical alignment by which side of the center that point falls on; bottom is
                // true when the point's Y is less than the center's, which with y growing downward
                // is the upper half.
                Vector2d newXY = xy;
                bool left = newXY.X < _Center.X;
                bool bottom = newXY.Y < _Center.Y;
                return Placement.Literal(newXY + dxy, left ? AlignmentType.High : AlignmentType.Low, bottom ? AlignmentType.High : AlignmentType.Low);
            }
            else return null;
        }
        #endregion
        #region drawing
        /// <summary>
        /// Removes the old stacks, then for each slice creates one stack at the slice center and
        /// one at the rim, each holding only the label kinds whose location matches, so a stack can
        /// be empty. Slice i is paired with specs[i], so specs must come from the current _Slices
        /// in the same order.
        /// </summary>
        private void UpdateLabelsSyncTime(SliceSpec[] specs)
        {
            foreach (var l in _Lbls)
                RemoveScreenChild(l);
            _Lbls.Clear();

            // Percentages use the sum of all slice values; for example values 1 and 3 give 25% and
            // 75%.
            double total = _Slices.Sum(i => i.Value);
            for (int i = 0; i < specs.Length; i++)
            {
                foreach (var ll in new[] { LabelLocations.SliceCenter, LabelLocations.SliceOutside })
                {
                    LabelStack lbl = LabelStack.Create(
                    Labels.NameLoc != ll ? null : (LabelSpec?)Labels.NameLabels,
                    Labels.DataLoc != ll ? null : (LabelSpec?)Labels.DataLabels,
                    Labels.PercentLoc != ll ? null : (LabelSpec?)Labels.PercentLabels,
                    Labels.FormatData,
                    Labels.FormatPercent,
                    _Slices[i],
                    total);

                    Placement p = GetPlacement(specs[i], ll);
                    PlaceChild(lbl, p);
                    _Lbls.Add(lbl);
                }
            }


        }
        /// <summary>
        /// Offset for an exploded slice: a tenth of the radius along its middle angle, e.g. 5
        /// pixels outward for radius 50; zero otherwise.
        /// </summary>
        private Vector2d GetExplodeShift(SliceSpec ss)
        {
            
            return !ss.Explode ? new Vector2d(0, 0) : 
                (GetXY(ss.ThMid) - _Center).Unitize() * Radius * 0.1;
        }
        /// <summary>
        /// Rebuilds every slice's shapes from fresh specs, rebuilding the labels first when
        /// flagged, then commits all changes at once.
        /// </summary>
        private void UpdateDrawing() => DoAtSync(() =>
        {
            var specs = GetSpecs();
            if (_LabelsNeedUpdate)
            {
                UpdateLabelsSyncTime(specs);
                _LabelsNeedUpdate = false;
            }
                
            for (int i = 0; i < specs.Length; i++)
            {
                var spec = specs[i];
                var n = spec.Id;
                var color = spec.Color.ToObsColor();
                var np = spec.NumPts;
                var dxy = GetExplodeShift(spec);

                List<Vector2d> tverts = new List<Vector2d>();
                List<Vector2d> lverts = new List<Vector2d>();
                List<IColor> tcolors = new List<IColor>();
                List<IColor> lcolors = new List<IColor>();

                Action<Vector2d, Vector2d, IColor> addTri = (v0, v1, c) =>
                {
                    tverts.Add(_Center);
                    tverts.Add(v0);
                    tverts.Add(v1);
                    tcolors.Add(c);
                };

                Action<Vector2d> addLinePt = v0 =>
                {
                    lverts.Add(v0);
                    lcolors.Add(Colors.Black.ToObsColor());
                };

                // np angles from ThetaMin to ThetaMax give np rim points and np − 1 triangles;
                // GetSpecs keeps np at 2 or more, so pts[0] exists and even a tiny slice gets one
                // triangle, drawn with a straight chord.
                var thetas = ObsMath.Linspace(spec.ThetaMin, spec.ThetaMax, np).ToArray();
                var pts = thetas.Select(t => GetXY(t)).ToArray();

                // The outline runs center, rim points, center, tracing both straight edges and the
                // arc as one connected line.
                addLinePt(_Center);
                addLinePt(pts[0]);

                for (int j = 0; j < pts.Length - 1; j++)
                {
                    // tverts grows by three vertices per triangle while tcolors grows by one color
                    // per triangle.
                    addTri(pts[j], pts[j + 1], color);
                    addLinePt(pts[j + 1]);
                }

                addLinePt(_Center);

                // Clearing by the slice's id first makes the redraw replace, rather than stack on,
                // the slice's previous shapes.
                _Drawing.Clear(spec.Id);
                _Drawing.SetActiveLayer(1);
                // Every vertex is shifted by dxy, so an exploded slice moves as a whole together
                // with its outline.
                _Drawing.AddTris(tverts.ToArray(v => v + dxy), tcolors.ToArray(), n);
                _Drawing.SetActiveLayer(2);
                _Drawing.AddLinesConnected(lverts.ToArray(v => v + dxy), lcolors.ToArray(), null, n);
            }
            _Drawing.Commit();
        });
        #endregion
        #region events
        /// <summary>
        /// Lays slices around the circle in list order, each starting where the previous one ended.
        /// Example: values 1 and 3 with _NumPts 100 give slice 0 from 0 to π/2 with 25 points and
        /// slice 1 from π/2 to 2π with 75 points.
        /// </summary>
        private SliceSpec[] GetSpecs()
        {
            int n = _Slices.Count;
            double prev = 0;
            var total = _Slices.Sum(i => i.Value);

            SliceSpec[] ret = new SliceSpec[n];

            for (int i = 0; i < n; i++)
            {
                var s = _Slices[i];
                double v = s.Value;
                double pct = v / total;
                double dth = 2 * Math.PI * pct;
                double th = prev + dth;
                // The point count is truncated, then raised to 2 so every slice has at least one
                // triangle.
                int numPt = (int)(_NumPts * pct);
                if (numPt < 2) numPt = 2;
                bool ex = s == _ActiveSlice;
                var spec = new SliceSpec(prev, th, s.Color, _SliceIds.Value(s), numPt, s.Label, ex);
                ret[i] = spec;
                prev = th;
            }
            return ret;
        }
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            // Base registration runs under the _Baton lock.
            lock (_Baton)
                base.WasAddedToSync(sync);
        }
        /// <summary>
        /// Clicks on anything other than a slice's Name are ignored; the event is copied to a local
        /// before the null-conditional fire, then the chart is redrawn.
        /// </summary>
        private void Actions_Click(MouseEventActivatedArgs obj) => DoAtSync(() =>
        {
            if (!_SliceIds.ContainsValue(obj.Id)) return;
            var slice = _SliceIds.Key(obj.Id);
            var ev = ClickedOnSlice;
            ev?.FireAsync(slice);
            UpdateDrawing();
        });
        private void Actions_MouseLeaveDirect(MouseEventActivatedArgs obj)
        {
        }
        private void Actions_MouseEnterDirect(MouseEventActivatedArgs obj)
        {
        }
        /// <summary>
        /// An id that matches no slice yields PieSlice.None, so moving off the pie un-explodes the
        /// active slice; the redraw happens only when the active slice actually changes.
        /// </summary>
        private void Actions_MouseMoveOccurred(MouseEventActivatedArgs obj) => DoAtSync(() =>
        {
            var slice = GetSliceById(obj.Id);
            if (!slice.Equals(_ActiveSlice))
            {
                _ActiveSlice = slice;
                _LabelsNeedUpdate = true;
                UpdateDrawing();
            }
        });
        private PieSlice GetSliceById(Name id)
        {
            if (_SliceIds.ContainsValue(id))
                return _SliceIds.Key(id);
            return PieSlice.None;
        }
        #endregion
        public enum Direction
        {
            Counterclockwise,
            Clockwise
        }
        public enum Origin
        {
            East,
            North,
            West,
            South
        }
        public struct LabelSpec
        {
            public double FontSize;
            public Drawing.Color ForeColor;
            public Drawing.Color BackColor;

            public LabelSpec(double fontSize, Drawing.Color foreColor, Drawing.Color backColor)
            {
                FontSize = fontSize;
                ForeColor = foreColor;
                BackColor = backColor;
            }
        }
        /// <summary>
        /// Held by reference in Labels, so SetLabelLocation and SetLabelFontSize edit one shared
        /// instance in place.
        /// </summary>
        public class PieLabelSpec
        {
            public LabelSpec NameLabels, DataLabels, PercentLabels;
            public LabelLocations NameLoc, DataLoc, PercentLoc;
            public Func<double, string> FormatData, FormatPercent;

            public PieLabelSpec(LabelSpec nameLabels, LabelSpec dataLabels, LabelSpec percentLabels, LabelLocations nameLoc, LabelLocations dataLoc, LabelLocations percentLoc, Func<double, string> formatData, Func<double, string> formatPercent)
            {
                NameLabels = nameLabels;
                DataLabels = dataLabels;
                PercentLabels = percentLabels;
                NameLoc = nameLoc;
                DataLoc = dataLoc;
                PercentLoc = percentLoc;
                FormatData = formatData;
                FormatPercent = formatPercent;
            }

            /// <summary>
            /// Names go outside the pie while value and percent share the center stack; percent
            /// text uses one decimal place.
            /// </summary>
            public static PieLabelSpec Default()
            {
                double fs = 16;
                var fore = Colors.Black;
                var back = Colors.Transparent;

                return new PieLabelSpec(
                    new LabelSpec(fs, fore, back),
                    new LabelSpec(fs, fore, back),
                    new LabelSpec(fs, fore, back),
                    LabelLocations.SliceOutside,
                    LabelLocations.SliceCenter,
                    LabelLocations.SliceCenter,
                    (v) => v.ToString(),
                    (p) => p.ToString("f1"));
            }
        }
        public enum LabelType
        {
            Name,
            Value,
            Percent
        }
        public enum LabelLocations
        {
            None,
            SliceCenter,
            SliceOutside
        }
        /// <summary>
        /// Vertical stack of up to three labels for one slice; each label is created only when its
        /// LabelSpec is present.
        /// </summary>
        private class LabelStack : ScreenStackPanel
        {
            public ScreenLabel NameLbl, DataLbl, PctLbl;
            private LabelSpec? _Name, _Data, _Pct;

            private LabelStack(LabelSpec? name, LabelSpec? data, LabelSpec? pct,
                ScreenLabel lblName, ScreenLabel lblData, ScreenLabel lblPcnt)
            {
                _Name = name;
                _Data = data;
                _Pct = pct;
                NameLbl = lblName;
                DataLbl = lblData;
                PctLbl = lblPcnt;
                UpdateAlignment(AlignmentType.Low, AlignmentType.Center);

                // Only non-null labels join the stack, in name, value, percent order.
                var vals = new[] { NameLbl, DataLbl, PctLbl }.Where(i => i != null).ToArray();
                AddToStack(vals);
            }
            public static LabelStack Create(LabelSpec? name, LabelSpec? data, LabelSpec? pct,
                Func<double, string> formatData, Func<double, string> formatPct,
                PieSlice slice, double pieTotal)
            {
                ScreenLabel lblName = MakeLabel(slice.Label, name);
                ScreenLabel lblData = MakeLabel(formatData(slice.Value), data);
                // Percent of the pie total, e.g. value 1 of total 4 gives 25, shown as "25.0%" by
                // the default formatter.
                double sliceFrac = slice.Value / pieTotal * 100;
                ScreenLabel lblPcnt = MakeLabel($"{formatPct(sliceFrac)}%", pct);

                return new LabelStack(name, data, pct, lblName, lblData, lblPcnt);
            }
            private static ScreenLabel MakeLabel(string lbl, LabelSpec? spec)
            {
                // A missing spec means this label kind is not shown at this location, so no label
                // is made.
                if (!spec.HasValue) return null;
                var v = spec.Value;

                var lab = new ScreenLabel(lbl, v.FontSize, false, false, false, v.ForeColor, v.BackColor);
                lab.SetPadding(0);
                return lab;
            }
        }
        /// <summary>
        /// Per-slice drawing inputs computed by GetSpecs; its angles are chart angles, converted by
        /// OrgTheta only when points are made.
        /// </summary>
        private struct SliceSpec
        {
            public double ThetaMin;
            public double ThetaMax;
            public Drawing.Color Color;
            public Name Id;
            public int NumPts;
            public string Name;
            public bool Explode; // when explode is true, this slice draws farther away from the pie

            /// <summary>
            /// Middle angle, used for label anchors and for the explode direction.
            /// </summary>
            public double ThMid => 0.5 * (ThetaMin + ThetaMax);

            public SliceSpec(double thetaMin, double thetaMax, Drawing.Color color, Name id, int numPts, string name, bool explode)
            {
                this.ThetaMin = thetaMin;
                this.ThetaMax = thetaMax;
                this.Color = color;
                this.Id = id;
                this.NumPts = numPts;
                this.Name = name;
                this.Explode = explode;
            }
        }
    }
}

/*
 * Turns a set of typed 2-D points into a binned trend plot with up to three layered drawings: the
 * raw points, the per-bin aggregate with tick-style error bars, and shaded variance bands behind
 * them. The raw values are copied to doubles and grouped by a TrendBinSpec; TrendSettings then
 * picks the aggregate and error height per bin, and the chosen variance style decides which draw
 * routine fills the fore or back drawing. Public setters queue their work through DoAtSync, and
 * the Sync-prefixed methods do the actual changes. Each full rebuild clears the fore and back
 * drawings, while the source drawing is redrawn only when _SourceDrawingUpdated is set or the
 * source is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Forms;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class Trend<TX, TY> : PhysicalSyncableBase<Point2<TX, TY>, V2<TX, TY>>, IBackgroundInputRecipient
        where TX : IReal<TX>
        where TY : IReal<TY>
    {
        /// <summary>
        /// Converts plain double vectors into the generic V2 coordinates that every drawn point
        /// uses.
        /// </summary>
        protected TypeFactory<TX, TY> _Factory = new TypeFactory<TX, TY>();

        /// <summary>
        /// The reference is readonly, but its contents are changed by the setters and key actions
        /// below.
        /// </summary>
        public readonly TrendSettings Settings = TrendSettings.Default();

        //data
        private TrendBinSpec _Spec;
        /// <summary>
        /// Double copy of the data, used only for binning; _Values keeps the typed points for the
        /// raw drawing and the bounds.
        /// </summary>
        private Vector2d[] _Source;
        private V2<TX, TY>[] _Values;

        //drawings
        private Drawing2<TX, TY> _ForeDrawing = new Drawing2<TX, TY>(8, 2);
        public Drawing2<TX, TY> SourceDrawing = new Drawing2<TX, TY>(8, 2);
        private Drawing2<TX, TY> _BackDrawing = new Drawing2<TX, TY>(8, 2);

        //volatile state
        public readonly double SigmaLevel = 1;
        public Color SigmaColor;
        /// <summary>
        /// Keys run 1..n in insertion order, and DrawBackgrounds sorts them ascending, so each key
        /// is the error multiple of one band's outer edge.
        /// </summary>
        public readonly Dictionary<double, Color> SigmaLevels = new Dictionary<double, Color>();
        private bool _BackAtGround = true;
        /// <summary>
        /// Starts true so the first rebuild adds the raw points; each rebuild resets it to false.
        /// </summary>
        private bool _SourceDrawingUpdated = true;

        public Trend(V2<TX, TY>[] values)
            : base("plottablebase")
        {
            // Subscribed before anything else, so any Updated event from Settings schedules a full
            // rebuild on the sync side.
            Settings.Updated += () => DoAtSync(SyncUpdateDrawingSources);

            _Values = values;
            // Kept in parallel with _Values, so both arrays have the same length and order at
            // construction.
            _Source = values.Select(i => new Vector2d(i.X.Value, i.Y.Value)).ToArray();
            _Spec = TrendBinSpec.DefaultFromValues(_Source);

            // Initial stacking: fore 3, source 2, background 1, the same relation SetLayer keeps
            // when called with 2.
            _ForeDrawing.SetLayer(3);
            AddChildToTree(_ForeDrawing);

            SourceDrawing.SetLayer(2);
            AddChildToTree(SourceDrawing);

            _BackDrawing.SetLayer(1);
            AddChildToTree(_BackDrawing);

            // Called directly rather than through DoAtSync, so SigmaColor and SigmaLevels are
            // filled before the first rebuild reads them.
            SyncSetBackgroundBaseColor(Colors.Blue, 3);
        }

        #region api

        public void SetBackgroundBaseColor(Color c, int numLevels = 3)
        {
            DoAtSync(() =>
            {
                SyncSetBackgroundBaseColor(c, numLevels);
                SyncUpdateDrawingSources();
            });
        }

        public void SetBackgroundColors(ColorHelper ch, int numLevels = 3)
        {
            DoAtSync(() =>
            {
                SyncSetBackgroundColors(ch, numLevels);
                SyncUpdateDrawingSources();
            });
        }

        /// <summary>
        /// Draws numLevels + 1 colors from the helper: the first becomes the base SigmaColor and
        /// the rest become levels 1..numLevels in order.
        /// </summary>
        private void SyncSetBackgroundColors(ColorHelper ch, int numLevels)
        {
            var c = ch.NextColor();
            var levelColors = new List<Color>();
            for (var i = 0; i < numLevels; i++)
                levelColors.Add(ch.NextColor());

            SyncSetBackgroundColors(c, levelColors);
        }

        /// <summary>
        /// Each level alpha is the base alpha times scale^(i - 0.5), where scale is the
        /// numLevels-th root of 0.1, so alphas fade geometrically and the last level ends about a
        /// decade below the first.
        /// </summary>
        private void SyncSetBackgroundBaseColor(Color c, int numLevels)
        {
            var trueColor = c;
            var alpha = c.A / 255d;
            // Example with an opaque color and 3 levels: scale is about 0.464, so the levels get
            // alphas of about 0.68, 0.32 and 0.15.
            var scale = Math.Pow(.1, 1d / numLevels);
            c = c.WithAlpha(alpha * Math.Sqrt(scale));
            var levelColors = new List<Color>();
            for (var i = 1; i <= numLevels; i++)
            {
                levelColors.Add(c);
                c = c.WithAlpha(c.A / 255d * scale);
            }

            // The unscaled color becomes SigmaColor, which Band and the density styles use
            // directly.
            SyncSetBackgroundColors(trueColor, levelColors);
        }

        /// <summary>
        /// Replaces every level, so a shorter list also removes the higher keys from an earlier
        /// call.
        /// </summary>
        private void SyncSetBackgroundColors(Color c, List<Color> colors)
        {
            SigmaColor = c;
            SigmaLevels.Clear();
            for (var i = 0; i < colors.Count; i++)
                SigmaLevels.Add(i + 1, colors[i]);
        }

        public void SetBinSpacing(double spacing)
        {
            DoAtSync(() =>
            {
                SyncSetBinSpacing(spacing);
            });
        }

        public void SetOverlapFactor(double overlap)
        {
            DoAtSync(() =>
            {
                SyncSetOverlapFactor(overlap);
            });
        }

        public void SetAggregationType(TrendAggregation type)
        {
            // These setters do not call SyncUpdateDrawingSources themselves; the rebuild from here
            // comes through Settings.Updated, which the constructor wires up.
            DoAtSync(() => Settings.Aggregation = type);
        }

        public void SetErrorBarType(TrendVarianceIndication type)
        {
            DoAtSync(() => Settings.VarianceIndication = type);
        }

        public void SetErrorBarStyle(TrendVarianceStyle style)
        {
            DoAtSync(() => Settings.VarianceStyle = style);
        }

        public void SetColor(Color color)
        {
            DoAtSync(() =>
            {
                // Raised before the setting changes so that the rebuild triggered by the change
                // re-adds the raw points in the new color, visibility or alpha.
                _SourceDrawingUpdated = true;
                Settings.Color = color;
            });
        }

        public void SetVisibility(TrendVisibility visibility)
        {
            DoAtSync(() =>
            {
                _SourceDrawingUpdated = true;
                Settings.Visibility = visibility;
            });
        }

        public void SetSourceAlpha(double value)
        {
            DoAtSync(() =>
            {
                _SourceDrawingUpdated = true;
                Settings.SourceAlpha = value;
            });
        }

        /// <summary>
        /// Runs immediately, not through DoAtSync. Example: SetLayer(0) is raised to 1, giving
        /// source 1, fore 2 and background 1 in either background mode.
        /// </summary>
        public void SetLayer(int layer)
        {
            layer = Math.Max(layer, 1);
            _ForeDrawing.SetLayer(layer + 1);
            SourceDrawing.SetLayer(layer);
            // A grounded background stays on layer 1; otherwise it shares the source layer.
            if (_BackAtGround)
                _BackDrawing.SetLayer(1);
            else
                _BackDrawing.SetLayer(layer);
        }

        public void SetBackgroundLayer(int layer)
        {
            _BackDrawing.SetLayer(layer);
        }

        public void PushBackgroundToBack(bool ground)
        {
            _BackAtGround = ground;
            if (ground)
            {
                _BackDrawing.SetLayer(1);
            }
            else
            {
                // With the default layers this puts the background on fore minus one, which is the
                // source layer after SetLayer.
                _BackDrawing.SetLayer(Math.Max(1, _ForeDrawing.Layer - 1));
            }
        }

        public void UpdateRawSource(V2<TX, TY>[] values)
        {
            DoAtSync(() =>
            {
                // Only the binning data and spec are replaced; the new spec also resets any
                // spacing or overlap changed earlier.
                _Source = values.Select(i => new Vector2d(i.X.Value, i.Y.Value)).ToArray();
                _Spec = TrendBinSpec.DefaultFromValues(_Source);
                SyncUpdateDrawingSources();
            });
        }

        public void UpdateForPrimaryScroll(bool increase)
        {
            // Each wheel notch multiplies by 1.1 or divides by 1.1, so spacing 2.0 becomes 2.2 or
            // about 1.818 before clamping.
            var factor = increase ? 1.1f : 1f / (1.1f);
            // _Spec is read here on the calling thread, and only the clamp and the rebuild are
            // queued.
            var desired = _Spec.BinSpacing * factor;
            DoAtSync(() => SyncSetBinSpacing(desired));
        }

        public void UpdateForSecondaryScroll(bool increase)
        {
            var factor = increase ? 1.1f : 1f / (1.1f);
            var desired = _Spec.OverlapFactor * factor;
            DoAtSync(() => SyncSetOverlapFactor(desired));
        }

        private void SyncSetOverlapFactor(double desired)
        {
            _Spec.OverlapFactor = desired;
            // The overlap factor is floored at 1 and has no upper limit; 0.95 becomes 1.
            if (_Spec.OverlapFactor < 1f)
                _Spec.OverlapFactor = 1f;
            SyncUpdateDrawingSources();
        }

        private void SyncSetBinSpacing(double desired)
        {
            // Spacing is kept between 0.1% of the data range and the full range. Example: with
            // range 50, a request of 0.01 becomes 0.05 and 80 becomes 50.
            var range = _Spec.MaxValue - _Spec.MinValue;
            var minBinSpacing = range * .001;
            _Spec.BinSpacing = desired;
            // The upper clamp runs first, so with a zero range both limits are zero and the
            // spacing ends at zero.
            if (_Spec.BinSpacing > range)
                _Spec.BinSpacing = range;
            if (_Spec.BinSpacing < minBinSpacing)
                _Spec.BinSpacing = minBinSpacing;

            SyncUpdateDrawingSources();
        }

        #endregion

        #region internal

        /// <summary>
        /// Fore and back are always cleared and then rebuilt from scratch, while the source points
        /// are kept unless they are hidden or flagged.
        /// </summary>
        protected void SyncUpdateDrawingSources()
        {
            _ForeDrawing.Clear();
            _BackDrawing.Clear();

            var sourceVisible = Settings.Visibility.ShowSource();
            var trendVisible = Settings.Visibility.ShowTrend();
            // Raw points use SourceAlpha only when the trend is also shown; shown alone they are
            // drawn fully opaque.
            var alpha = trendVisible ? Settings.SourceAlpha : 1f;

            if (!sourceVisible)
                SourceDrawing.Clear();
            else if (sourceVisible && _SourceDrawingUpdated)
            {
                SourceDrawing.Clear();
                SourceDrawing.AddPoints(_Values, Settings.Color.WithAlpha(alpha).ToObsColor());
            }

            if (trendVisible)
                SyncUpdateTrendSources();

            // Reset even when the source is hidden, so showing it again needs the flag raised
            // again, as the visibility setter and key action do.
            _SourceDrawingUpdated = false;
        }

        /// <summary>
        /// vals, barHeights and x all come from the same map in the same order, so index i refers
        /// to one bin in all three lists.
        /// </summary>
        protected void SyncUpdateTrendSources()
        {
            var map = _Spec.Measurements(_Source);
            var vals = Settings.GetTrendValues(map);
            var barHeights = Settings.GetErrorBars(map);
            var x = map.Select(i => i.Key.Center).ToList();
            // Aggregate points and lines are always added before the error display, whatever the
            // style.
            DrawAggValues(vals, x);
            // A style with no case here draws no variance display, only the aggregate.
            switch (Settings.VarianceStyle)
            {
                case TrendVarianceStyle.None:
                    break;
                case TrendVarianceStyle.Ticks:
                    DrawTicks(vals, barHeights, x, false);
                    break;
                case TrendVarianceStyle.TicksAndCaps:
                    DrawTicks(vals, barHeights, x, true);
                    break;
                case TrendVarianceStyle.Band:
                    DrawBand(vals, barHeights, x);
                    break;
                case TrendVarianceStyle.Terrace:
                    DrawTerrace(vals, barHeights, x);
                    break;
                case TrendVarianceStyle.Density:
                    DrawDensity(vals, barHeights, x);
                    break;
                case TrendVarianceStyle.MultiDensities:
                    DrawDensities(vals, barHeights, x);
                    break;
            }
        }

        /// <summary>
        /// Half-width of a cap is the data range divided by the bin count, times TickCapLength.
        /// Example: range 10, 20 bins and length 0.25 give 0.125.
        /// </summary>
        private void DrawTicks(List<double?> values, List<double?> barHeights, List<double> x, bool andCaps)
        {
            var tick = ((_Spec.MaxValue - _Spec.MinValue) / x.Count) * Settings.TickCapLength;
            var color = Settings.Color;
            var lowerPoints = new List<Point2<TX, TY>>();
            var upperPoints = new List<Point2<TX, TY>>();

            for (var i = 0; i < values.Count; i++)
            {
                // A bin is skipped when either its value or its error fails IsOk, so an error bar
                // is never drawn without its centre.
                if (values[i].IsOk() && barHeights[i].IsOk())
                {
                    var lp = x[i] - tick;
                    var ap = x[i] + tick;
                    var ln = values[i].Value - barHeights[i].Value;
                    var an = values[i].Value + barHeights[i].Value;
                    // lowerPoints[k] and upperPoints[k] form one segment, so both lists must grow
                    // in step; this first pair is the vertical bar from value minus error to value
                    // plus error.
                    lowerPoints.Add(ToP2(x[i], ln, color));
                    upperPoints.Add(ToP2(x[i], an, color));
                    // A zero cap width would give zero-length segments, so caps are skipped then.
                    if (andCaps && tick != 0.0)
                    {
                        // Two horizontal caps follow, one at the bottom and one at the top of the
                        // bar, each spanning the centre x plus or minus the tick.
                        lowerPoints.Add(ToP2(lp, ln, color));
                        upperPoints.Add(ToP2(ap, ln, color));
                        lowerPoints.Add(ToP2(lp, an, color));
                        upperPoints.Add(ToP2(ap, an, color));
                    }
                }
            }

            _ForeDrawing.AddLines(lowerPoints.ToArray(), upperPoints.ToArray());
        }

        /// <summary>
        /// One band at a single sigma multiple in the solid SigmaColor.
        /// </summary>
        private void DrawBand(List<double?> values, List<double?> barHeights, List<double> x)
        {
            var sigmas = new Dictionary<double, Color>() { { SigmaLevel, SigmaColor } };
            DrawBackgrounds(values, barHeights, x, sigmas);
        }

        private void DrawTerrace(List<double?> values, List<double?> barHeights, List<double> x)
        {
            DrawBackgrounds(values, barHeights, x, SigmaLevels);
        }

        /// <summary>
        /// The outer edge of the single band uses SigmaColor at alpha 0.1 while the inner edge uses
        /// the full SigmaColor, so the band fades outward.
        /// </summary>
        private void DrawDensity(List<double?> values, List<double?> barHeights, List<double> x)
        {
            var sigmas = new Dictionary<double, Color>() { { SigmaLevel, SigmaColor.WithAlpha(.1) } };
            DrawBackgrounds(values, barHeights, x, sigmas, SigmaColor);
        }

        private void DrawDensities(List<double?> values, List<double?> barHeights, List<double> x)
        {
            DrawBackgrounds(values, barHeights, x, SigmaLevels, SigmaColor);
        }

        /// <summary>
        /// For each pair of neighbouring bins where both values and errors pass IsOk, each sigma
        /// level adds two quads, one below and one above the value line, each split into two
        /// triangles, spanning from the previous level edge out to value ± s × error.
        /// </summary>
        private void DrawBackgrounds(List<double?> values, List<double?> barHeights, List<double> x, Dictionary<double, Color> sigmas, Color? zeroColor = null)
        {
            var zeroColorPresent = zeroColor.HasValue;
            // Levels are sorted ascending so that each ring starts where the smaller one ended.
            // Example: value 5, error 2 and levels 1, 2, 3 give lower edges 5, 3, 1, -1 and upper
            // edges 5, 7, 9, 11.
            var order = sigmas.OrderBy(i => i.Key).ToList();
            var ss = order.Select(i => i.Key).ToArray();
            var colors = order.Select(i => i.Value).ToArray();
            var verts1 = new List<Point2<TX, TY>>();
            var verts2 = new List<Point2<TX, TY>>();
            var verts3 = new List<Point2<TX, TY>>();
            for (var i = 1; i < values.Count; i++)
            {
                if (values[i - 1].IsOk() && values[i].IsOk() && barHeights[i - 1].IsOk() && barHeights[i].IsOk())
                {
                    var l = x[i - 1];
                    var r = x[i];
                    var L = values[i - 1].Value;
                    var R = values[i].Value;
                    var Le = barHeights[i - 1].Value;
                    var Re = barHeights[i].Value;
                    var xln = L;
                    var xlp = L;
                    var xrn = R;
                    var xrp = R;
                    for (var j = 0; j < ss.Length; j++)
                    {
                        var s = ss[j];
                        var color = colors[j];
                        var colorn = colors[j];
                        // Without zeroColor both edges of a ring take its own color, giving flat
                        // steps; with it the inner edge takes the previous level color, or
                        // zeroColor for the first ring, so colors blend across each ring.
                        if (zeroColorPresent)
                        {
                            if (j == 0)
                                color = zeroColor.Value;
                            else
                                color = colors[j - 1];
                        }
                        var yln = L - s * Le;
                        var ylp = L + s * Le;
                        var yrn = R - s * Re;
                        var yrp = R + s * Re;

                        var p1 = ToP2(l, xln, color);
                        var p2 = ToP2(l, yln, colorn);
                        var p3 = ToP2(r, yrn, colorn);
                        var p4 = ToP2(r, xrn, color);
                        // verts1, verts2 and verts3 hold corresponding corners, so one triangle is
                        // the k-th entry of all three lists; each call appends exactly one entry
                        // to each list.
                        verts1.Add(p1); verts2.Add(p2); verts3.Add(p3);
                        verts1.Add(p1); verts2.Add(p3); verts3.Add(p4);

                        var p5 = ToP2(l, xlp, color);
                        var p6 = ToP2(l, ylp, colorn);
                        var p7 = ToP2(r, yrp, colorn);
                        var p8 = ToP2(r, xrp, color);
                        verts1.Add(p5); verts2.Add(p6); verts3.Add(p7);
                        verts1.Add(p5); verts2.Add(p7); verts3.Add(p8);

                        // The outer edges of this ring become the inner edges of the next, larger
                        // one.
                        xln = yln;
                        xrn = yrn;
                        xlp = ylp;
                        xrp = yrp;
                    }
                }
            }
            _BackDrawing.AddTris(verts1.ToArray(), verts2.ToArray(), verts3.ToArray());
        }

        /// <summary>
        /// Each value that passes IsOk becomes a point; a line joins bin i to bin i + 1 only when
        /// both pass, so a failed bin leaves a gap in the line.
        /// </summary>
        private void DrawAggValues(List<double?> y, List<double> x)
        {
            var showPoints = Settings.PointsOrLines.ShowingPoints();
            var showLines = Settings.PointsOrLines.ShowingLines();

            // Skips all work when the PointsOrLines setting shows neither.
            if (!showLines && !showPoints)
                return;

            var color = Settings.Color;
            var points = new List<Point2<TX, TY>>();
            var linesA = new List<Point2<TX, TY>>();
            var linesB = new List<Point2<TX, TY>>();
            for (var i = 0; i < y.Count; i++)
            {
                if (y[i].IsOk())
                {
                    var val = y[i].Value;
                    var p = ToP2(x[i], val, color);
                    points.Add(p);
                    // The last bin has no successor, so it only ever adds a point.
                    if (showLines && i != y.Count - 1 && y[i + 1].IsOk())
                    {
                        var valp1 = y[i + 1].Value;
                        var p2 = ToP2(x[i + 1], valp1, color);
                        linesA.Add(p);
                        linesB.Add(p2);
                    }
                }
            }

            if (showPoints)
                _ForeDrawing.AddPoints(points.ToArray());

            if (showLines)
                _ForeDrawing.AddLines(linesA.ToArray(), linesB.ToArray());
        }

        private Point2<TX, TY> ToP2(Vector2d v, Color c)
        {
            return new Point2<TX, TY>(ToV2(v), c);
        }

        private Point2<TX, TY> ToP2(double x, double y, Color c)
        {
            return new Point2<TX, TY>(ToV2(x, y), c);
        }

        private V2<TX, TY> ToV2(Vector2d v)
        {
            return _Factory.GetV2(v);
        }

        /// <summary>
        /// Every drawn coordinate passes through the factory here, turning the double pair into the
        /// plot's V2 type.
        /// </summary>
        private V2<TX, TY> ToV2(double x, double y)
        {
            return _Factory.GetV2(new Vector2d(x, y));
        }

        #endregion

        #region interface

        /// <summary>
        /// Queues a full rebuild once attached, under the lock held across the base call, so the
        /// drawings get filled after joining a sync.
        /// </summary>
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                DoAtSync(SyncUpdateDrawingSources);
            }
        }

        public override Bounds<V2<TX, TY>> DataMinMax()
        {
            // Bounds come from the typed points given at construction.
            return _Values.MinMax();
        }

        /// <summary>
        /// Every action requires holding T: the wheel alone changes bin spacing, the wheel with
        /// left Shift changes the overlap factor, and T with 1 to 5 cycles the settings.
        /// </summary>
        public List<UserActionBase> BackgroundInteractions()
        {
            var actions = new List<UserActionBase>();

            actions.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T)),
                "Change window-width of trend", (m) => UpdateForPrimaryScroll(m.Delta > 0),
                InputEventType.Wheel, MenuItemInfo.Hidden(true)));

            actions.Add(new UserActionMouse(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T, Keys.LShiftKey)),
                "Change window-spacing of trend", (m) => UpdateForSecondaryScroll(m.Delta > 0),
                InputEventType.Wheel, MenuItemInfo.Hidden(true)));

            actions.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T, Keys.D1)),
                "Toggle trend source/trend visibility", () =>
                {
                    // Raised so that the rebuild after the visibility change re-adds the raw
                    // points.
                    _SourceDrawingUpdated = true;
                    Settings.Visibility = Settings.Visibility.Next();
                }, InputEventType.KeyPress, MenuItemInfo.Hidden(true), () => Settings.Visibility.ToString()));

            actions.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T, Keys.D2)),
                "Toggle trend points/lines visibility", () =>
                {
                    Settings.PointsOrLines = Settings.PointsOrLines.Next();
                }, InputEventType.KeyPress, MenuItemInfo.Hidden(true), () => Settings.PointsOrLines.ToString()));

            actions.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T, Keys.D3)),
                "Toggle trend aggregation type", () =>
                {
                    SetAggregationType(Settings.Aggregation.Next());
                }, InputEventType.KeyPress, MenuItemInfo.Hidden(true), () => Settings.Aggregation.Next().ToString()));

            actions.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T, Keys.D4)),
                "Toggle trend variance indication", () =>
                {
                    Settings.VarianceIndication = Settings.VarianceIndication.Next();
                }, InputEventType.KeyPress, MenuItemInfo.Hidden(true), () => Settings.VarianceIndication.ToString()));

            actions.Add(new UserAction(
                new ActivationPrecondition(true, HoldingState.KeysOnly(Keys.T, Keys.D5)),
                "Toggle trend variance style", () =>
                {
                    Settings.VarianceStyle = Settings.VarianceStyle.Next();
                }, InputEventType.KeyPress, MenuItemInfo.Hidden(true), () => Settings.VarianceStyle.ToString()));

            return actions;
        }

        #endregion

        /// <summary>
        /// Each point goes into every bin whose range covers its x, so overlapping bins share
        /// samples; a point exactly on a bin's Min joins that bin only when it is the first one.
        /// </summary>
        public static Measurement[] BinValues(Vector2d[] raw, EndPoints[] endPoints)
        {
            // An empty endPoints array throws on the index lookups below.
            var size = endPoints.Length;
            var sections = new Measurement[size];
            var samples = new List<double>[size];
            for (var i = 0; i < size; i++)
                samples[i] = new List<double>();

            var min = endPoints[0].Min;
            var max = endPoints[size - 1].Max;
            foreach (var pt in raw)
            {
                // Points outside the span from the first Min to the last Max are dropped.
                if (pt.X < min || pt.X > max)
                    continue;
                // Finds the last bin whose Min is strictly below x; a point exactly on the lowest
                // Min joins the first bin.
                var start = int.MinValue;
                for (var i = endPoints.Length - 1; i >= 0; i--)
                {
                    if (endPoints[i].Min < pt.X || i == 0 && endPoints[i].Min == pt.X)
                    {
                        start = i;
                        break;
                    }
                }
                // end is the first bin whose Max reaches x. Example with bins [0,2], [1,3], [2,4]:
                // x = 2.5 gives end 1 and start 2, so bins 1 and 2; x = 2 gives end 0 and start 1.
                var end = int.MaxValue;
                for (var i = 0; i < endPoints.Length; i++)
                {
                    if (endPoints[i].Max >= pt.X)
                    {
                        end = i;
                        break;
                    }
                }
                // If no bin covers x, start is below end and nothing is added.
                for (var i = end; i <= start; i++)
                {
                    samples[i].Add(pt.Y);
                }
            }
            for (var i = 0; i < size; i++)
            {
                // Every bin gets a Measurement, including bins that received no samples.
                sections[i] = Measurement.FromSamples(samples[i]);
            }
            return sections;
        }
    }
}

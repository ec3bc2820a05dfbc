/*
 * Draws one or more histograms as bars in a plot and rebuilds them whenever the visible range, bin
 * settings, counting mode, stacking or hidden set changes. Public setters queue their change
 * through DoAtSync, and most of them end in UpdateDrawingSources. That method bins every shown bar
 * histogram with one shared BinSpec, stores per-bin counts in _BinInfos beside _BarHists, fills
 * the face and edge vertex caches, and draws density curves, out-of-range markers, the filter
 * bracket and indicator lines. The view's visible-volume event reaches UpdateForNewBounds, which
 * moves the automatic bin range before redrawing. Wheel, drag and key actions rescale the bin
 * width, and clicking a bar annotates that bin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;
using System.Diagnostics.SymbolStore;

namespace ObservatoryLib
{
    /// <summary>
    /// TX is the X value type, and Y values are always Real. The _Baton lock guards the methods
    /// that read state from outside sync time. Most other changes run inside DoAtSync callbacks.
    /// </summary>
    public class HistogramSyncable<TX> 
        : PhysicalSyncableBase<Point2<TX, Real>, V2<TX, Real>>, IBackgroundInputRecipient
        where TX : IReal<TX>
    {
        #region Types
        /// <summary>
        /// One bin of the last redraw: its X bounds and one rounded count per bar histogram, in the
        /// order of _BarHists at that redraw.
        /// </summary>
        public struct BinInfo
        {
            public TX Min;
            public TX Max;
            public int[] CountsByHist;
            public BinInfo(TX min, TX max, int[] countsByHist)
            {
                Min = min;
                Max = max;
                CountsByHist = countsByHist;
            }
            /// <summary>
            /// Gives "[min:max] c1,c2,..." with the trailing comma trimmed, so counts {3,0,5} print
            /// as "3,0,5". An empty counts array leaves nothing after the bracket.
            /// </summary>
            public override string ToString()
            {
                string comma = "";
                foreach (int item in CountsByHist)
                {
                    comma += item.ToString() + ",";
                }
                if (comma.Length > 0)
                    comma = comma.Substring(0, comma.Length - 1);
                return $"[{AxisDemarcations.GoodString(Min.Value)}:{AxisDemarcations.GoodString(Max.Value)}] {comma}";
            }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Maximum number of possible bins in the histogram at one time
        /// </summary>
        public const int MaxNumberOfHistogramBins = 300;

        /// <summary>
        /// Every histogram by name, in insertion order. Density functions drawn as curves are kept
        /// here too, but they are never binned into bars.
        /// </summary>
        private OrderedDictionary<string, IHistogram> _Hists;

        /// <summary>
        /// Holds the user-set values (UserZeroPoint, UserBinWidth, UserMinValue, UserMaxValue)
        /// beside the Auto values this class computes. Value() produces the BinSpec used for
        /// binning.
        /// </summary>
        private UserBinSpec _BinSpec = new UserBinSpec();

        private Dictionary<Name, BinInfo> _BinsByName = new Dictionary<Name, BinInfo>();

        /// <summary>
        /// When set, indicates that the histogram graph has been selected by the user at a certain point.
        /// </summary>
        private BinInfo _SelectedBin;

        /// <summary>
        /// Displays values for the current identified bin
        /// </summary>
        private ScreenPlatform _AnnotationPlatform = new ScreenPlatform();

        /// <summary>
        /// Turns doubles into TX and V2 values for drawing. ToTX is a shortcut for its X converter.
        /// </summary>
        protected TypeFactory<TX, Real> _Factory = new TypeFactory<TX, Real>();

        /// <summary>
        /// Drawings relating to density functions
        /// </summary>
        private Dictionary<string, Drawing2<TX, Real>> _SuperDrawings
            = new Dictionary<string, Drawing2<TX, Real>>();

        /// <summary>
        /// Bar faces as triangles, on layer 2. Like the other helper layers it is excluded from
        /// data min/max, so DataMinMax computes the extent itself.
        /// </summary>
        private Drawing2<TX, Real> _DrawingTris = new Drawing2<TX, Real>(8, 2);

        /// <summary>
        /// Bar edges as lines, on layer 1.
        /// </summary>
        private Drawing2<TX, Real> _DrawingLins = new Drawing2<TX, Real>(8, 2);

        /// <summary>
        /// The filter bracket drawn by UpdateFilteringRangeIcon, on layer 2.
        /// </summary>
        private Drawing2<TX, Real> _DrawingFilter = new Drawing2<TX, Real>(8, 2);

        /// <summary>
        /// Shows statistics for the Histogram-typed entries. A change to its filter triggers a
        /// redraw, and its Min and Max place the filter bracket.
        /// </summary>
        public HistogramStatsBox StatsBox;

        /// <summary>
        /// Receives one source per bar histogram on every redraw: the counts below and above the
        /// bin range, the bars clipped at the visible top, and the X of a clipped bar.
        /// </summary>
        public HistOutOfRangeIndicators OutOfRange = new HistOutOfRangeIndicators();

        /// <summary>
        /// Collects face quads under _TriName and is marked special. _VertexLins collects edge
        /// lines under _LinName, and clicks report these names as ids.
        /// </summary>
        private VertexCache<Point2<TX, Real>, V2<TX, Real>> _VertexTris;

        private VertexCache<Point2<TX, Real>, V2<TX, Real>> _VertexLins;

        /// <summary>
        /// Auto pick names 0 and 1. OnClick ignores any click whose Id matches neither.
        /// </summary>
        private readonly Name _TriName;
        private readonly Name _LinName;

        /// <summary>
        /// Keyed by the Guid that AddIndicatorLine returns. The X values of these lines widen the X
        /// range in DataMinMax.
        /// </summary>
        private Dictionary<Guid, HistLineIndicator<TX>> _IndicatorLines
            = new Dictionary<Guid, HistLineIndicator<TX>>();

        private Drawing2<TX, Real> _IndicatorLineDrawing = new Drawing2<TX, Real>(8, 2);

        private ScreenPlatform _IndicatorPlatform = new ScreenPlatform();

        /// <summary>
        /// Names listed here are left out of the bars and out of DataMinMax.
        /// </summary>
        private HashSet<string> _Hidden = new HashSet<string>();

        /// <summary>
        /// When false and bars are not stacked, bars are drawn opaque through superposition.
        /// Otherwise each histogram is drawn with a reduced face alpha.
        /// </summary>
        private bool _AllowTransparency = true;
        #endregion

        #region Public Properties
        /// <summary>
        /// Raised at the end of the sync-time click handling, with the bin that was just annotated.
        /// </summary>
        public event Action<BinInfo> BinSelected;
        public event Action BinUnselected;
        /// <summary>
        /// True only when TX is Real and every histogram reports all-integer data. When true, bin
        /// widths move in whole steps and the zero point sits on half-integers.
        /// </summary>
        public bool IsIntegers { get; private set; }
        /// <summary>
        /// The pointer position the next drag step is measured from. _LastZoomFine records the mode
        /// of the last step, so a change of mode restarts from the current position.
        /// </summary>
        private Vector2d? _LastMouseZoom;
        private bool _LastZoomFine;
        /// <summary>
        /// Where the last press over the histogram was, in pixels.
        /// </summary>
        private Vector2d _PressedAt;
        /// <summary>
        /// Passed to BarStack.CreateBars: stacked bars rise on top of each other instead of
        /// overlapping.
        /// </summary>
        public bool IsStacked { get; private set; }
        public event Action<HistCountingMode> CountingModeUpdated;
        /// <summary>
        /// Turns raw counts into displayed heights through GetValueForCount(count, histogram size,
        /// total). It is used for bars, click labels and density curves.
        /// </summary>
        public HistCountingMode CountingMode { get; private set; }
        /// <summary>
        /// Raised by changes that can alter bar heights: stacking, counting mode and bin width.
        /// </summary>
        public event Action DataRangeYAxisUpdated;
        #endregion

        #region Constructors
        /// <summary>
        /// Wraps a single array as one histogram named name. With no faceColor, the display
        /// settings come from edgeColor alone.
        /// </summary>
        public HistogramSyncable(
            TX[] values,
            ObservatoryLib.Drawing.Color edgeColor,
            ObservatoryLib.Drawing.Color? faceColor = null,
            string name = "hist"
        )
        : this(MakeHists(name, values, edgeColor, faceColor), name)
        {

        }
        /// <summary>
        /// Each array becomes a histogram, with colours taken in turn from a ColorHelper in the
        /// order the dictionary is enumerated.
        /// </summary>
        public HistogramSyncable(
            Dictionary<string, TX[]> values,
            string name = "hist"
        ) : this(MakeHists(values), name)
        {

        }
        /// <summary>
        /// The main constructor adds the drawing layers, stats box, out-of-range markers and screen
        /// platforms to the tree, then hooks settings updates and mouse events. Only values that
        /// are concrete Histogram objects reach the stats box. No binning happens here: the first
        /// bin spec is built in WasAddedToSync.
        /// </summary>
        public HistogramSyncable(
            Dictionary<string, IHistogram> values,
            string name = "hist"
        ) : base(name)
        {
            // The data format for TX, handed to the stats box.
            var factory = DataFormatExtensions.GetFormat(typeof(TX));
            var hists = values.Where(i => i.Value is Histogram).ToDictionary(
                i => i.Key,
                i => (i.Value as Histogram)
            );
            // These names serve both as vertex cache names and as the ids that OnClick tests.
            _TriName = Actions.PickNames.Auto(0).Name;
            _LinName = Actions.PickNames.Auto(1).Name;
            _VertexTris = new VertexCache<Point2<TX, Real>, V2<TX, Real>>(_TriName, _TriName);
            _VertexTris.IsSpecial = true;
            _VertexLins = new VertexCache<Point2<TX, Real>, V2<TX, Real>>(_LinName, _LinName);
            _DrawingTris.SetLayer(2);
            _DrawingTris.ExcludeFromDataMinMax = true;
            AddChildToTree(_DrawingTris);
            _DrawingLins.SetLayer(1);
            _DrawingLins.ExcludeFromDataMinMax = true;
            AddChildToTree(_DrawingLins);
            _DrawingFilter.SetLayer(2);
            _DrawingFilter.ExcludeFromDataMinMax = true;
            AddChildToTree(_DrawingFilter);
            StatsBox = new HistogramStatsBox(
                hists,
                factory,
                24
            );
            AddChildToTree(StatsBox);
            // A filter change redraws at sync time, which also moves the bracket drawn by
            // UpdateFilteringRangeIcon.
            StatsBox.FilterUpdated += () =>
                DoAtSync(() =>
                {
                    UpdateDrawingSources();
                }, null, false, null);
            
            AddChildToTree(OutOfRange);
            _AnnotationPlatform.SyncableName = "Annotations";
            AddChildToTree(_AnnotationPlatform);
            _IndicatorPlatform.SyncableName = "Indicators";
            AddChildToTree(_IndicatorPlatform);
            _Hists = new OrderedDictionary<string, IHistogram>(values);
            // IsAllIntegers is checked only when TX is Real, so any other X type always gets
            // continuous bin widths.
            IsIntegers = typeof(TX) == typeof(Real) && values.All(i => i.Value.IsAllIntegers());

            // Set up detection of changes to the histogram settings
            foreach (var key in _Hists.Keys)
            {
                // Each histogram's settings changes are routed to OnSourceUpdatedInternally.
                var hist = _Hists[key];
                hist.Settings.Updated += OnSourceUpdatedInternally;
                var den = hist as IDensityFunction;
                if (den != null && den.ShowAsCurve)
                {
                    // Add a layer just for the curved density representation
                    var layer = new Drawing2<TX, Real>(8, 2);
                    // The layer number is the total histogram count at this point, so every curve
                    // layer made here gets the same number.
                    layer.SetLayer(_Hists.Count);
                    layer.ExcludeFromDataMinMax = true;
                    _SuperDrawings.Add(key, layer);
                    AddChildToTree(layer);
                }
            }
            _IndicatorLineDrawing.ExcludeFromDataMinMax = true;
            _IndicatorLineDrawing.SetLayer(3);
            AddChildToTree(_IndicatorLineDrawing);
            // The press position is kept so that OnClick can tell a click on a bar from a drag of
            // the plot.
            Actions.MouseDownReceived += m => _PressedAt = new Vector2d(m.X, m.Y);
            Actions.Click += Actions_Click;
        }

        private void Actions_Click(MouseEventActivatedArgs obj)
        {
            OnClick(obj);
        }

        #endregion

        #region Methods/Statics
        /// <summary>
        /// A face colour, when given, yields HistogramDisplayInfo(face, edge, 2); otherwise the
        /// settings come from the edge colour. TX values become doubles through .Value.
        /// </summary>
        private static Dictionary<string, IHistogram> MakeHists(
            string name, 
            TX[] values, 
            ObservatoryLib.Drawing.Color edge,
            ObservatoryLib.Drawing.Color? face
        )
        {
            var hist_info = face.HasValue
                ? new HistogramDisplayInfo(face.Value, edge, 2)
                : HistogramDisplayInfo.FromColor(edge);
            var data = values.Select(i => i.Value).ToArray();
            var hist = new Histogram(data, hist_info);
            return new Dictionary<string, IHistogram>()
            {
                { name, hist }
            };
        }
        /// <summary>
        /// Builds one Histogram per entry, each with the next colour from a shared ColorHelper.
        /// </summary>
        private static Dictionary<string, IHistogram> MakeHists(
            Dictionary<string, TX[]> values
        )
        {
            var helper = new ColorHelper();
            var o = new Dictionary<string, IHistogram>();
            foreach (var pair in values)
            {
                var hist_info = HistogramDisplayInfo.FromColor(helper.NextColor());
                var value = pair.Value.Select(i => i.Value).ToArray();
                o.Add(pair.Key, new Histogram(value, hist_info));
            }
            return o;
        }

        /// <summary>
        /// Both the conversion and the insertion run at sync time, so the histogram never appears
        /// halfway through a redraw.
        /// </summary>
        public void AddHistogram(string name, TX[] values, ObservatoryLib.Drawing.Color color)
        {
            DoAtSync(() =>
            {
                var data = values.Select(i => i.Value).ToArray();
                var hist = new Histogram(data, HistogramDisplayInfo.FromColor(color));
                AddHistogramSyncTime(name, hist);
            }, null, false, null);
        }
        /// <summary>
        /// Must run at sync time. The name is passed through NameHelpers.NextName against the
        /// existing keys, so a repeated name does not replace an entry. IsIntegers is recomputed
        /// over all histograms, the stats box gets the Histogram-typed set, and the default bin
        /// width is reset, which also raises the data-range update.
        /// </summary>
        private void AddHistogramSyncTime(string name, IHistogram hist)
        {
            name = NameHelpers.NextName(name, _Hists.Keys);
            _Hists.Add(name, hist);

            // Determine if this is a density function drawn as curves
            var den = hist as IDensityFunction;
            if (den != null && den.ShowAsCurve)
            {
                // Add a layer just for the curved density representation
                var layer = new Drawing2<TX, Real>(8, 2);
                layer.SetLayer(_Hists.Count);
                layer.ExcludeFromDataMinMax = true;
                _SuperDrawings.Add(name, layer);
                AddChildToTree(layer);
            }

            // Determine if all values are integers
            IsIntegers = typeof(TX) == typeof(Real) && _Hists.All(i => i.Value.IsAllIntegers());

            // Update stats box
            var hists = _Hists.Where(i => i.Value is Histogram).ToDictionary(
                i => i.Key,
                i => i.Value as Histogram
            );
            StatsBox.UpdateSource(hists);

            // Reset the default bin width
            UpdateBinWidthDefault();
        }
        public void ShowHideHistogram(string name, bool show)
        {
            // Returns without queueing work when the name is already in the requested state.
            // Otherwise the hidden set is toggled and the bars are rebuilt.
            if ((show && !_Hidden.Contains(name)) || (!show && _Hidden.Contains(name)))
                return;
            DoAtSync(() =>
            {
                if (show)
                    _Hidden.Remove(name);
                else
                    _Hidden.Add(name);
                UpdateDrawingSources();
            }, null, false, null);
        }

        /// <summary>
        /// Use when there is no way that the histogram contents will change.
        /// </summary>
        public void AddHistogram(IHistogram hist)
        {
            // Always uses "HistGraph" as the base name, which NextName changes if that name is
            // taken.
            DoAtSync(() =>
            {
                AddHistogramSyncTime("HistGraph", hist);
            }, null, false, null);
        }

        private void OnMouseCaptureSuperseded()
        {
            DoAtSync(() =>
            {
                _AnnotationPlatform.ClearChildren();
                _SelectedBin = default;
                if (BinUnselected != null)
                    BinUnselected();
            }, null, false, null);
        }
        /// <summary>
        /// The bin under the pixel, or null past the last one.
        /// </summary>
        private BinInfo? BinAt(double x, double y)
        {
            // Only the X of the converted data point decides the bin. Bins ascend in X, so a point
            // left of the first bin maps to the first bin. Example: with bins [0,1) and [1,2), x =
            // 1.5 gives the second bin, and x = 2 gives null.
            Vector2d data_pos = _PlotSync.ToDataCoords<TX, Real>(new Vector2d(x, y));
            // Bins are ordered by X, so the first one whose Max lies past the point holds it.
            for (int i = 0; i < _BinInfos.Length; i++)
            {
                // Pick the first bin whose max value is greater than the clicked
                // value. Since primary axis is horizontal
                if (_BinInfos[i].Max.Value > data_pos.X)
                {
                    return _BinInfos[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Works only on presses and releases that fall in the same bin. It records _SelectedBin
        /// and the per-histogram totals, then at sync time draws gray lines at the bin edges, bound
        /// labels, and a guide line with a count label for each histogram, before raising
        /// BinSelected.
        /// </summary>
        private void OnClick(MouseEventIdArgs obj)
        {
            // Check if within either triangle or line strokes
            if (obj.Id != _TriName && obj.Id != _LinName)
                return;

            // Find the recipient bin
            BinInfo? target_bin = BinAt(obj.X, obj.Y);
            // A release past the last bin selects nothing.
            if (!target_bin.HasValue)
                return;
            // A press on another bin made this a drag of the plot (which moves the bars under the
            // pointer), not a click on a bar.
            BinInfo? pressed_bin = BinAt(_PressedAt.X, _PressedAt.Y);
            // Bins are compared by their Min value.
            if (!pressed_bin.HasValue || pressed_bin.Value.Min.Value != target_bin.Value.Min.Value)
                return;
            // Holds the rectangles of count labels already placed, so that later labels can be
            // shifted right past them.
            var cLabels = new List<ObservatoryLib.Drawing.Rectangle>();
            _SelectedBin = target_bin.Value;

            // Totals per histogram and overall are passed to the counting mode so it can turn raw
            // counts into fractions or densities. These are indexed like CountsByHist, by the bar
            // histograms the bins were counted from.
            int[] hist_sizes = _BarHists.Select(i => i.NumPoints).ToArray();
            // The grand total is the sum over the bar histograms only, because the CountsByHist
            // indices refer to _BarHists.
            int grand = hist_sizes.Sum();

            DoAtSync(() =>
            {
                Shorthand.Start("OnClickSync");
                Func<V2<TX, Real>, Vector2d> to_pixels = v => _PlotSync.ToPixels(v.X, v.Y);

                // left and top are the visible volume's edges along the camera's right and up
                // axes. Count guide lines start at left, and the bin-edge lines reach up to top.
                var basis = _Sync.View.Camera.NearestBasis;
                var volume = _Sync.View.VisibleVolumeData();
                double left = volume.Min.GetComponent(basis.RightAxis);
                double top = volume.Max.GetComponent(basis.UpAxis);
                _AnnotationPlatform.ClearChildren();

                // Place lines
                var pixel_base = to_pixels(new V2<TX, Real>(_SelectedBin.Min, 0));
                var pixel_b_top = to_pixels(new V2<TX, Real>(_SelectedBin.Max, 0));
                var pixel_l_top = to_pixels(new V2<TX, Real>(_SelectedBin.Min, top));
                var pixel_r_top = to_pixels(new V2<TX, Real>(_SelectedBin.Max, top));
                var line = new ScreenLine(
                    pixel_base,
                    pixel_l_top,
                    1,
                    Colors.Gray
                );
                _AnnotationPlatform.PlaceChildLiteral(
                    line,
                    new Vector2d(0, 0),
                    AlignmentType.Low,
                    AlignmentType.Low,
                    0
                );
                var line2 = new ScreenLine(
                    pixel_b_top,
                    pixel_r_top,
                    1,
                    Colors.Gray
                );
                _AnnotationPlatform.PlaceChildLiteral(
                    line2,
                    new Vector2d(0, 0),
                    AlignmentType.Low,
                    AlignmentType.Low,
                    0
                );
                // Place label of top bin value
                var off_left = pixel_l_top + new Vector2d(-2, 10);
                // Each bound label is offset 2 pixels outward from its edge and 10 pixels in Y,
                // and its Y is kept at 10 or more. The mirrored High and Low horizontal alignments
                // place the two labels on either side of the bin.
                if (off_left.Y < 10)
                    off_left.Y = 10;
                var off_right = pixel_r_top + new Vector2d(2, 10);
                if (off_right.Y < 10)
                    off_right.Y = 10;
                var l1 = new ScreenLabel(AxisDemarcations.GoodString(_SelectedBin.Min.Value, 5));
                l1.SetPadding(0);
                var l2 = new ScreenLabel(AxisDemarcations.GoodString(_SelectedBin.Max.Value, 5));
                l2.SetPadding(0);
                _AnnotationPlatform.PlaceChildLiteral(
                    l1,
                    off_left,
                    AlignmentType.High,
                    AlignmentType.Low,
                    0
                );
                _AnnotationPlatform.PlaceChildLiteral(
                    l2,
                    off_right,
                    AlignmentType.Low,
                    AlignmentType.Low,
                    0
                );

                // Place counts for each bin
                for (int i = 0; i < _SelectedBin.CountsByHist.Length; i++)
                {
                    // Each histogram's count is converted by the counting mode before drawing. A
                    // horizontal line in the histogram's edge colour then runs from the left of
                    // the view to the bin's left edge at that height.
                    var count_disp = CountingMode.GetValueForCount(
                        _SelectedBin.CountsByHist[i],
                        hist_sizes[i],
                        grand
                    );
                    var color = _BarHists[i].Settings.EdgeColor;
                    var line_3d = _Factory.GetV2(new Vector2d(left, count_disp));
                    var pixel_3d = to_pixels(line_3d);
                    var pixel_3d2 = to_pixels(
                        new V2<TX, Real>(_SelectedBin.Min, count_disp)
                    );
                    var line_l = new ScreenLine(
                        pixel_3d,
                        pixel_3d2,
                        1,
                        color,
                        Colors.Gray
                    );
                    _AnnotationPlatform.PlaceChildLiteral(
                        line_l,
                        new Vector2d(0, 0),
                        AlignmentType.Low,
                        AlignmentType.Low,
                        0
                    );

                    // Place the label appropriately
                    string count_s = AxisDemarcations.GoodString(count_disp);
                    // The label sits at the guide line's left end, offset by (10, -2) pixels.
                    var loc_label = new ScreenLabel(count_s, 16, false, false, false, color);
                    loc_label.SetPadding(0);
                    var off_left_l = to_pixels(
                        _Factory.GetV2(new Vector2d(left, count_disp))
                        )
                        + new Vector2d(10, -2);
                    var q_size = ScreenLabel.SizeOfLabel(count_s);
                    // Check for repeats
                    double new_ol = off_left_l.X;
                    // Only earlier labels whose vertical span meets this one's push it right, to
                    // the far right edge among them. Example: an earlier label at X = 50 with
                    // width 30 in the same rows moves this one to X = 80.
                    foreach (var rect in cLabels)
                    {
                        // If there is some chance that they can overlap...
                        if (!(off_left_l.Y > rect.Y + rect.Height) &&
                            !(off_left_l.Y + q_size.Y < rect.Y))
                        {
                            new_ol = Math.Max(new_ol, rect.X + rect.Width);
                        }
                    }
                    off_left_l.X = new_ol;
                    // The rectangle is stored with truncated integer coordinates for the checks of
                    // later labels.
                    cLabels.Add(new ObservatoryLib.Drawing.Rectangle(
                        (int)off_left_l.X,
                        (int)off_left_l.Y,
                        (int)q_size.X,
                        (int)q_size.Y
                    ));
                    _AnnotationPlatform.PlaceChildLiteral(
                        loc_label,
                        off_left_l,
                        AlignmentType.Low,
                        AlignmentType.High,
                        0
                    );
                }

                // Notify of selection
                if (BinSelected != null)
                    BinSelected(_SelectedBin);

                Shorthand.Stop("OnClickSync");
            }, null, false, null);
        }
        public void SetIsIntegers(bool value)
        {
            // Sets the flag only. Bin widths change on the next resolution or bounds change.
            DoAtSync(() =>
            {
                IsIntegers = value;
            }, null, false, null);
        }
        public void SetIsStacked(bool value)
        {
            // Flips stacking and raises DataRangeYAxisUpdated, because stacked bars can be taller.
            DoAtSync(() =>
            {
                IsStacked = value;
                OnDataRangeYUpdated();
            }, null, false, null);
        }
        public void SetCountingMode(HistCountingMode mode)
        {
            // The Y range event is raised first, the bars are rebuilt next, and
            // CountingModeUpdated is raised last.
            DoAtSync(() =>
            {
                CountingMode = mode;
                OnDataRangeYUpdated();
                UpdateDrawingSources();
                if (CountingModeUpdated != null)
                    CountingModeUpdated(mode);
            }, null, false, null);
        }
        public void SetBinZeroPoint(double? zeroPoint)
        {
            // Null removes the user zero point.
            DoAtSync(() =>
            {
                _BinSpec.UserZeroPoint = zeroPoint;
                UpdateDrawingSources();
            }, null, false, null);
        }
        public void SetFixedSpacing(double? spacing)
        {
            // Null returns the bin width to the automatic value. Heights depend on bin width, so
            // the Y range event is raised.
            DoAtSync(() =>
            {
                _BinSpec.UserBinWidth = spacing;
                OnDataRangeYUpdated();
                UpdateDrawingSources();
            }, null, false, null);
        }
        public void SetBinSpecMinMax(double? min, double? max)
        {
            // Either bound may be null to leave that side to the automatic range.
            DoAtSync(() =>
            {
                _BinSpec.UserMinValue = min;
                _BinSpec.UserMaxValue = max;
                UpdateDrawingSources();
            }, null, false, null);
        }
        public void ShowStatsForRect(ObservatoryLib.Drawing.RectangleF pixels)
        {
            // Converts the pixel rectangle to data points and uses their smallest and largest X as
            // the stats filter, then expands the stats box.
            DoAtSync(() =>
            {
                var at_data = _PlotSync.ToDataCoords<TX, Real>(pixels);
                double min = at_data.Min(i => i.X);
                double max = at_data.Max(i => i.X);
                StatsBox.UpdateFilter(min, max);
                StatsBox.Expand(true);
            }, null, false, null);
        }
        /// <summary>
        /// A step is 1% when fine and 10% when coarse. Increasing resolution divides the width by
        /// that factor, so a coarse increase multiplies the width by 1/1.1 ≈ 0.909.
        /// </summary>
        private void UpdateForPrimaryScroll(bool increase, bool isFine)
        {
            // Scale the bin width
            double scaling_factor = isFine ? 1.01 : 1.1;
            if (increase)
                scaling_factor = 1 / scaling_factor;
            UpdateForPrimaryScroll(scaling_factor);
        }
        /// <summary>
        /// A factor below 1 means narrower bins. Any fixed user width is dropped first so that the
        /// automatic width takes effect. Integer data moves in whole steps. Otherwise the width is
        /// scaled, except that at 300 or more bins an increase sets the width to range/300, and at
        /// 2 or fewer bins a decrease sets it to range/2. Example: over 0..100, a width of 0.5
        /// scaled by 0.909 becomes about 0.4545.
        /// </summary>
        private void UpdateForPrimaryScroll(double bwFactor)
        {
            DoAtSync(() =>
            {
                Shorthand.Start("UpdateForPrimaryScroll");
                bool increase = bwFactor < 1;

                // Clear the fixed bin width if exists
                if (_BinSpec.UserBinWidth.HasValue)
                    _BinSpec.UserBinWidth = null;

                // Integer bin widths for integer data
                if (IsIntegers)
                {
                    UpdateForBinChangeInteger(increase);
                }
                else
                {
                    var bins = _BinSpec.Value();
                    double new_width = bins.BinWidth;
                    int n_bins = bins.NumberOfBins();
                    if (increase && n_bins >= MaxNumberOfHistogramBins)
                    {
                        new_width = (bins.MaxValue - bins.MinValue) / (MaxNumberOfHistogramBins);
                    }
                    else if (!increase && n_bins <= 2)
                    {
                        new_width = (bins.MaxValue - bins.MinValue) / 2;
                    }
                    else
                    {
                        new_width *= bwFactor;
                    }
                    _BinSpec.Auto.BinWidth = new_width;
                }

                // Update the graphics
                OnDataRangeYUpdated();
                UpdateDrawingSources();
                Shorthand.Stop("UpdateForPrimaryScroll");
            }, null, false, null);
        }
        /// <summary>
        /// Runs under _Baton. The baseline resets when the drag restarts, when fine mode changes,
        /// or when there is none yet. The factor is exp(k·dy), with k = 0.0005 when fine and 0.004
        /// when coarse: 100 pixels coarse gives exp(0.4) ≈ 1.49, and the opposite direction gives
        /// about 0.67. The baseline then moves to the current position, so each call applies only
        /// the new movement.
        /// </summary>
        public void ChangeResolutionFromMouse(MouseDragData mouse, bool isFine)
        {
            lock (_Baton)
            {
                if (mouse.IsResetting || _LastZoomFine != isFine
                    || _LastMouseZoom == null)
                {
                    _LastMouseZoom = mouse.IsResetting ? mouse.Start : mouse.Current;
                    _LastZoomFine = isFine;
                }
                double bf = Math.Exp((isFine ? 0.5 / 1000 : 4.0 / 1000) * (mouse.Current.Y - _LastMouseZoom.Value.Y));
                UpdateForPrimaryScroll(bf);
                _LastMouseZoom = mouse.Current;
            }
        }

        /// <summary>
        /// Fit the max and min values of the bin range to the range of values present.
        /// Max number of bins is still respected.
        /// Bin spacing is adjusted.
        /// </summary>
        private void RoundBinWidth()
        {
            // Integer data is left unchanged. If a fixed user width exists, it is only cleared.
            // Otherwise the width becomes range divided by the bin count, capped at 300, so whole
            // bins fill the range. Example: if NumberOfBins gives 4 for 0..10, the width becomes
            // 2.5.
            DoAtSync(() =>
            {
                if (IsIntegers)
                    return;
                // Undo any fixed bin widths
                if (_BinSpec.UserBinWidth.HasValue)
                    _BinSpec.UserBinWidth = null;
                else
                {
                    var bins = _BinSpec.Value();
                    int n_bins = bins.NumberOfBins();
                    if (n_bins > MaxNumberOfHistogramBins)
                        n_bins = MaxNumberOfHistogramBins;
                    var new_width = (bins.MaxValue - bins.MinValue) / n_bins;
                    _BinSpec.Auto.BinWidth = new_width;
                }

                // Update the graphics
                OnDataRangeYUpdated();
                UpdateDrawingSources();
            }, null, false, null);
        }
        /// <summary>
        /// The current width is truncated to an integer. Finer steps above 20 take 90%, truncated,
        /// and smaller widths drop by one but not below 1: 25 becomes 22, 5 becomes 4, 1 stays 1.
        /// Coarser steps above 20 take 110%, truncated, and smaller widths add one. A coarser
        /// result above half the data range steps back by one: over 0..10, 5 becomes 6 and then 5.
        /// </summary>
        private void UpdateForBinChangeInteger(bool increase)
        {
            // Keep the bars aligned to zero
            double new_width = (int)(_BinSpec.BinWidth);
            if (increase)
            {
                if (new_width > 20)
                    new_width = (int)(new_width * 0.9);
                else
                {
                    new_width--;
                    if (new_width == 0)
                        new_width = 1;
                }
            }
            else
            {
                if (new_width > 20)
                    new_width = (int)(1.1 * new_width);
                else
                {
                    new_width++;
                }
                // Test for destroyed graphs
                double data_range = (_BinSpec.MaxValue - _BinSpec.MinValue)
                    / 2;
                if (new_width > data_range)
                    new_width--;

            }
            _BinSpec.Auto.BinWidth = new_width;
        }

        private void UpdateForNewBounds(RectangularSolid volume)
        {
            // The automatic range follows the visible X span along the camera's right axis, and
            // the zero point is placed at its left edge. The annotations are cleared because the
            // bins under them move.
            DoAtSync(() =>
            {
                Shorthand.Start("UpdateForNewBounds");
                // Update bin bounds of the histogram based on the camera rotation
                var basis = _Sync.View.Camera.NearestBasis;
                var right = basis.right.ToAxis();
                double minX = volume.Min.GetComponent(right);
                double maxX = volume.Max.GetComponent(right);
                _AnnotationPlatform.ClearChildren();
                // Update bins
                double new_zero = minX;
                double new_bw = _BinSpec.BinWidth;
                // Example: minX 3.7 gives a zero point of 3.5, and a width of 2.4 rounds to 2. A
                // width that rounds to 0 becomes 1.
                if (IsIntegers)
                {
                    // The bin zero should be half an integer, bin spacing an integer.
                    new_zero = Math.Floor(new_zero) + 0.5;
                    new_bw = Math.Round(new_bw);
                    if (new_bw == 0)
                        new_bw = 1;
                }
                _BinSpec.Auto.ZeroPoint = new_zero;
                _BinSpec.Auto.BinWidth = new_bw;
                _BinSpec.Auto.MinValue = minX;
                _BinSpec.Auto.MaxValue = maxX;
                // Constrain maximum number of bins
                if (_BinSpec.Value().NumberOfBins() > MaxNumberOfHistogramBins)
                {
                    UpdateForPrimaryScroll(true, false);
                }
                Shorthand.Stop("UpdateForNewBounds");
                // Inform histogram update
                UpdateDrawingSources();
            }, null, false, null);
        }
        public override void Synchronize()
        {
            // Wraps the base synchronisation in "HistSynch" timing markers.
            Shorthand.Start("HistSynch");
            base.Synchronize();
            Shorthand.Stop("HistSynch");
        }
        public void SetAllowTransparency(bool value)
        {
            // Switches between the superposition path and the translucent path in
            // UpdateDrawingSources.
            DoAtSync(() =>
            {
                _AllowTransparency = value;
                UpdateDrawingSources();
            }, null, false, null);
        }
        #endregion

        #region Methods
        protected void UpdateDrawingSources()
        {
            // Rebuilds every graphic from _Hists and _BinSpec and must run at sync time. maxY is
            // the top of the visible volume along the up axis, and bars, markers, the filter
            // bracket and indicator lines are all measured against it.
            Shorthand.Start("UpdateDrawingSources");
            double maxY = _Sync.View.VisibleVolumeData().Max.GetComponent(_Sync.View.Camera.NearestBasis.UpAxis);

            // Workout density function curvature separate from histogram
            var hists = new List<IHistogram>();
            var names = new List<string>();
            var dens = new List<IDensityFunction>();
            var dens_names = new List<string>();
            var keys = _Hists.Keys;
            var hist_values = _Hists.Values;
            // Keys and values are paired by position in the ordered dictionary. Curve density
            // functions always go to the curve lists, and the others go to the bar lists unless
            // their name is hidden.
            for (int i = 0; i < keys.Count; i++)
            {
                if (hist_values[i] is IDensityFunction && (hist_values[i] as IDensityFunction).ShowAsCurve)
                {
                    dens.Add(hist_values[i] as IDensityFunction);
                    dens_names.Add(keys[i]);
                }
                else if (!_Hidden.Contains(keys[i]))
                {
                    hists.Add(hist_values[i]);
                    names.Add(keys[i]);
                }
            }
            // With no bar histograms there is nothing to bin: the bars and their out-of-range
            // markers are cleared, and the method returns before the binning.
            int N = names.Count;
            if (N == 0)
            {
                _VertexTris.Reset(new Point2<TX, Real>(default(TX), 0, Colors.BrightRed.ToObsColor()));
                _VertexLins.Reset(new Point2<TX, Real>(default(TX), 0, Colors.BrightRed.ToObsColor()));
                _VertexLins.Commit(_DrawingLins);
                _VertexTris.Commit(_DrawingTris);
                OutOfRange.UpdateSourceData(new HistOutOfRangeSource[0], x => _PlotSync.ToPixels(ToTX(x), (Real)maxY));
                Shorthand.Stop("UpdateDrawingSources");
                return;
            }

            // Get binned values for data
            var spec = _BinSpec.Value();
            // Every bar histogram is binned with the same spec, so index i of each Counts array
            // refers to the same bin.
            var binned = hists.Select(i => i.GetBinnedValues(spec)).ToArray();

            // Obtain Tick values for bin information
            // Compute the bins at the current viewing resolution
            var ticks = spec.EndPoints();

            // EndPoints has one more entry than there are bins, and bin i spans ticks[i] to
            // ticks[i+1]. _BinInfos and _BarHists are replaced together, so BinAt and OnClick
            // index the same histograms.
            _BinInfos = new BinInfo[ticks.Length - 1];
            _BarHists = hists;
            // Create an array of doubles from the points

            for (int i = 0; i < ticks.Length - 1; i++)
            {
                int[] counts = new int[N];
                for (int j = 0; j < N; j++)
                {
                    double val = binned[j].Counts[i];
                    // Binned counts are doubles and are rounded to the nearest integer for
                    // BinInfo.
                    counts[j] = (int)Math.Round(val);
                }
                _BinInfos[i] = new BinInfo(_Factory.X.GetValue(ticks[i]), _Factory.X.GetValue(ticks[i + 1]), counts);
            }

            // Create bars based on gathered counts
            var bars = BarStack.CreateBars(binned, CountingMode, IsStacked);

            // Prepare to clip for overloads
            int[] n_clipped = new int[N];
            // CreateBars applies the counting mode and stacking, so the heights below are in
            // display units. n_clipped and oor then gather, per histogram, how much rises above
            // maxY.
            double?[] oor = new double?[N];


            // Clear cached vertex values, we're now drawing
            _VertexTris.Reset(new Point2<TX, Real>(default(TX), 0, Colors.BrightRed.ToObsColor()));
            // The vertex caches are emptied before this redraw's geometry is added.
            _VertexLins.Reset(new Point2<TX, Real>(default(TX), 0, Colors.BrightRed.ToObsColor()));

            // A specific draw generates an array of values between which you divide
            // For each histogram

            var clr_array = new ObservatoryLib.Drawing.Color[N];
            // Face colours in bar-histogram order, for the superposition path.
            for (int i = 0; i < N; i++)
            {
                clr_array[i] = hists[i].Settings.FaceColor;
            }

            for (int k = 0; k < bars.Length; k++)
            {
                // Clip all bars
                var bar = bars[k];
                // Bar X is clipped to the spec's bounds. clr marks the bar that exactly matches
                // the selected bin.
                var leftX = ToTX(Math.Max(_BinSpec.MinValue, bar.MinX));
                var rightX = ToTX(Math.Min(_BinSpec.MaxValue, bar.MaxX));
                bool clr = (bar.MinX == _SelectedBin.Min.Value && bar.MaxX == _SelectedBin.Max.Value);
                // Provide opaque vertices
                for (int i = 0; i < N; i++)
                {
                    // oor[i] ends up as the MinX of the last bar in the loop whose top exceeds
                    // maxY. n_clipped sums NumberExceeding over all bars.
                    if (bar.Bars[i].ValueTop > maxY)
                    {
                        oor[i] = bar.MinX;
                    }
                    n_clipped[i] += bar.Bars[i].NumberExceeding(maxY);
                }

                // If not using stacked mode, we superimpose the colors
                if (!bar.IsStacked && !_AllowTransparency)
                {
                    // Each returned item is drawn from the previous item's top up to its own top,
                    // with a face brightened by 0.3 and a red top edge when it rises above maxY.
                    var supers = BarStack.ProcessForSuperposition(bar, clr_array, _AllowTransparency);

                    double last_top = 0;
                    var c_oor = Colors.BrightRed.ToObsColor();
                    foreach (var super in supers)
                    {
                        var v_top = super.Item1.ValueTop;
                        var i_color = super.Item2.ToObsColor();
                        var b_color = super.Item2.Brighten(0.3).ToObsColor();

                        AddBarItem(
                            leftX,
                            rightX,
                            last_top,
                            v_top,
                            i_color,
                            b_color,
                            v_top > maxY ? c_oor : i_color
                        );
                        last_top = v_top;
                    }
                }
                else
                {
                    // Each histogram is drawn separately, and empty bars are skipped so that no
                    // zero-height outline appears.
                    for (int i = 0; i < N; i++)
                    {
                        // Prevent bars which are invisible
                        if (bar.Bars[i].Count == 0)
                            continue;

                        var f_color = hists[i].Settings.FaceColor;
                        // Reduce the face alpha
                        f_color = f_color.WithAlpha(0.6 * f_color.A / 255.0);
                        // The face alpha is scaled to 60% of the original: alpha 255 gives 0.6,
                        // and alpha 128 gives about 0.30. The selected bin's face is brightened.
                        var e_color = hists[i].Settings.EdgeColor.ToObsColor();


                        // Modify colors based on UI
                        if (clr)
                        {
                            f_color = f_color.Brighten();
                        }

                        IColor t_color = bar.Bars[i].ValueTop > maxY
                            ? Colors.BrightRed.ToObsColor()
                            : e_color;

                        // Clip y
                        var t_bot = Math.Min(maxY, bar.Bars[i].ValueBottom);
                        // Both ends are clipped to maxY, while the red top edge still shows that
                        // the bar was cut.
                        var t_top = Math.Min(maxY, bar.Bars[i].ValueTop);
                        AddBarItem(
                            leftX,
                            rightX,
                            t_bot,
                            t_top,
                            e_color,      //out
                            f_color.ToObsColor(),      //in
                            t_color
                        );
                    }
                }
            }

            // Both caches go to their layers only after all bars have been added.
            _VertexLins.Commit(_DrawingLins);
            _VertexTris.Commit(_DrawingTris);
            
            // Draw density functions
            for (int i = 0; i < dens_names.Count; i++)
            {
                // Sample from the histogram the most
                var bin_super = dens[i].GetSuperBinResolution(
                    spec,
                    (int)_Sync.GetWindowArea(WindowAreaType.VizOnly).SideLengths.X
                );
                // Each curve samples the density at a finer resolution tied to the plot's pixel
                // width. bin_w_ratio rescales the fine counts to the main bin width so curves line
                // up with bars. Example: a width of 2 against a fine width of 0.25 gives a ratio
                // of 8, so a fine value of 5 is drawn at 40.
                int n_super = bin_super.NumBins;
                double bin_width_s = (bin_super.EndPoints[n_super] - bin_super.EndPoints[0]) / n_super;
                double bin_w_ratio = spec.BinWidth / bin_width_s;
                int n = dens[i].NumPoints;
                TX[] bin_x_s = new TX[n_super];
                Real[] bin_y_s = new Real[n_super];
                for (int j = 0; j < n_super; j++)
                {
                    bin_x_s[j] = ToTX((bin_super.EndPoints[j] + bin_super.EndPoints[j + 1]) * 0.5);
                    bin_y_s[j] = (Real)(bin_w_ratio * CountingMode.GetValueForCount(bin_super.Counts[j], n, n));
                }

                // Draw as oscillating graph
                var layer = _SuperDrawings[dens_names[i]];
                // Points sit at the midpoints of the fine bins and are joined into one line in the
                // curve's own layer.
                layer.Clear();
                layer.AddLinesConnected(
                    bin_x_s,
                    bin_y_s,
                    dens[i].Settings.EdgeColor
                );
            };

            // Provide out of range settings

            var oor2 = new HistOutOfRangeSource[N];
            // One source per bar histogram: the rounded counts below and above the range, the
            // clipped count, the X of a clipped bar, and the edge colour. The mapping turns an X
            // into a pixel at height maxY.
            for (int i = 0; i < N; i++)
            {
                oor2[i] = new HistOutOfRangeSource(
                    (int)Math.Round(binned[i].NumBelow),
                    (int)Math.Round(binned[i].NumAbove),
                    n_clipped[i],
                    oor[i],
                    hists[i].Settings.EdgeColor
                );
            }
            OutOfRange.UpdateSourceData(
                oor2,
                x => _PlotSync.ToPixels(ToTX(x), (Real)maxY)
            );


            // The filter bracket and indicator lines use the same maxY as the bars, so they stay
            // at the top of the view.
            UpdateFilteringRangeIcon(maxY);

            UpdateIndicatorLines(maxY);

            Shorthand.Stop("UpdateDrawingSources");
            return;
        }
        /// <summary>
        /// x and X are the bar's left and right edges. The face is a quad in cf. The edges are two
        /// vertical lines in ce and a top line in ct, with no bottom edge.
        /// </summary>
        private void AddBarItem(
            TX x,
            TX X,
            double bot,
            double top,
            IColor ce,
            IColor cf,
            IColor ct
            )
        {
            var p1 = new Point2<TX, Real>(x, bot, cf);
            var p2 = new Point2<TX, Real>(X, bot, cf);
            var p3 = new Point2<TX, Real>(X, top, cf);
            var p4 = new Point2<TX, Real>(x, top, cf);
            var l1 = new Point2<TX, Real>(x, bot, ce);
            var l2 = new Point2<TX, Real>(X, bot, ce);
            var l3 = new Point2<TX, Real>(X, top, ct);
            var l4 = new Point2<TX, Real>(x, top, ct);
            var l5 = new Point2<TX, Real>(x, top, ce);
            var l6 = new Point2<TX, Real>(X, top, ce);
            _VertexTris.AddQuad(p1, p2, p3, p4);
            _VertexLins.AddLine(l1, l5);
            _VertexLins.AddLine(l2, l6);
            _VertexLins.AddLine(l4, l3);
        }

        /// <summary>
        /// The bins of the last redraw that had bar histograms, in ascending X.
        /// </summary>
        private BinInfo[] _BinInfos;
        /// <summary>
        /// The bar histograms that _BinInfos counted, in the order of their CountsByHist.
        /// </summary>
        private List<IHistogram> _BarHists;

        private void UpdateFilteringRangeIcon(double maxY)
        {
            // Draws a bracket only when the stats box has both filter bounds: a line across the
            // top at maxY and two ticks down to 98% of maxY. With maxY = 50, the ticks end at 49.
            var draw = _DrawingFilter;
            draw.Clear();
            if (this.StatsBox.Min == null|| this.StatsBox.Max == null)
                return;
            TX x0 = _Factory.X.GetValue(this.StatsBox.Min.Value);
            TX x1 = _Factory.X.GetValue(this.StatsBox.Max.Value);
            draw.AddLine(
                x0,
                (Real)maxY,
                x1,
                (Real)maxY,
                Colors.Black
            );
            draw.AddLine(
                x0,
                (Real)maxY,
                x0,
                (Real)(maxY * 0.98),
                Colors.Black
            );
            draw.AddLine(
                x1,
                (Real)maxY,
                x1,
                (Real)(maxY * 0.98),
                Colors.Black
            );

        }

        public double CurrentMaxValue(out double poissonStd)
        {
            // The tallest bar for the current spec, and that bar's Poisson standard deviation.
            return PeekAtMaxValue(_BinSpec.Value(), out poissonStd);
        }
        public double PeekAtMaxValue(Bounds<TX> bounds, out double poissonStd)
        {
            // Keeps the current zero point and width and swaps in the given X bounds, so callers
            // can ask for the height of a range before the view moves there.
            var spec = new BinSpec(
                _BinSpec.ZeroPoint,
                _BinSpec.BinWidth,
                bounds.MinValue.Value,
                bounds.MaxValue.Value
            );
            return PeekAtMaxValue(spec, out poissonStd);
        }
        public double PeekAtMaxValue(BinSpec newSpec, out double poissonStd)
        {
            double max_val = 0;
            poissonStd = 0;
            // Bins every histogram not drawn as a curve, including hidden ones, and builds bars as
            // the redraw does. With no such histograms the result is 0, with a deviation of 0.
            var hists = _Hists.Values.Where(i => !(i is IDensityFunction && (i as IDensityFunction).ShowAsCurve)).ToList();
            if (hists.Count == 0)
                return max_val;
            var binned = hists.Select(i => i.GetBinnedValues(newSpec)).ToArray();
            var bars = BarStack.CreateBars(binned, CountingMode, IsStacked);
            // Maximize picks the bar with the largest MaxY, and its PoissonStd is returned with
            // it.
            var val = ObsMath.Maximize(bars, i => i.MaxY);
            max_val = val.MaxY;
            poissonStd = val.PoissonStd;
            return max_val;
        }

        public override Bounds<V2<TX, Real>> DataMinMax()
        {
            // Returns null when the plot is invisible or when no visible histogram has points.
            lock(_Baton)
            { 
                if (!IsVisible)
                {
                    return null;
                }

                var non_zero_hist = _Hists.Where(i => i.Value.NumPoints > 0 && !_Hidden.Contains(i.Key)).Select(i => i.Value).ToArray();
                if (non_zero_hist.Length == 0)
                    return null;

                double minX = double.MaxValue;
                double maxX = double.MinValue;

                foreach (var hist in non_zero_hist)
                {
                    // Only bar histograms add to the X range.
                    if (!(hist is IDensityFunction && (hist as IDensityFunction).ShowAsCurve))
                    {
                        double hist_minX = hist.MinX;
                        double hist_maxX = hist.MaxX;
                        minX = Math.Min(minX, hist_minX);
                        maxX = Math.Max(maxX, hist_maxX);
                    }
                }
                //deal with value lines
                foreach (var line in _IndicatorLines.Values)
                {
                    // Indicator lines widen the X range even when no bar histogram is present.
                    maxX = Math.Max(maxX, line.Value.Value);
                    minX = Math.Min(minX, line.Value.Value);
                }

                // The Y extent is the tallest bar under the current spec, from 0.
                double maxY = PeekAtMaxValue(_BinSpec.Value(), out double poisson);

                // With only curve histograms and no indicator lines, minX stays at
                // double.MaxValue, which is greater than maxX, so no bounds are reported.
                if (minX > maxX)
                {
                    return null;
                }
                V2<TX, Real> min = _Factory.GetV2(new Vector2d(minX, 0));
                V2<TX, Real> max = _Factory.GetV2(new Vector2d(maxX, maxY));

                var retval = new Bounds<V2<TX, Real>>(min, max);

                return retval;
            }
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            // The order matters: the default width needs the histograms, and the bounds update
            // needs the sync and view before the volume event is hooked.
            lock (_Baton)
            { 
                base.WasAddedToSync(sync);
                // Set up initial bin spec
                UpdateBinWidthDefault();
                var volume = sync.View.VisibleVolumeData();
                UpdateForNewBounds(volume);
                sync.View.VisibleVolumeUpdated += OnVisibleVolumeUpdated;
            }
        }

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                // The volume handler is unhooked only while a sync is attached, before the base
                // detaches.
                if (_Sync != null)
                    _Sync.View.VisibleVolumeUpdated -= OnVisibleVolumeUpdated;
                base.RemoveFromSync();
            }
        }

        /// <summary>
        /// Each change of the visible volume rebins the histograms to the new X span.
        /// </summary>
        void OnVisibleVolumeUpdated() => UpdateForNewBounds(_Sync.View.VisibleVolumeData());

        public List<UserActionBase> BackgroundInteractions()
        {
            // Shift with the wheel changes the bin width in coarse steps, and Shift with Ctrl in
            // fine steps. A positive Delta makes bins narrower. Shift-drag and Ctrl-Shift-drag do
            // the same through ChangeResolutionFromMouse. H with 1 to 4 toggles stacking, cycles
            // the counting mode, cycles the out-of-range mode, and rounds the width to fit the
            // range.
            var result = new List<UserActionBase>();

            #region Actions for Changing Histogram Resolution
            // Scroll to increase bin resolution
            result.Add(new UserActionMouse(
                 new ActivationPrecondition(
                     true,
                     HoldingState.KeysOnly(ObservatoryLib.Forms.Keys.Shift)
                 ),
                 "Change resolution of histogram",
                 (b) =>
                 {
                     UpdateForPrimaryScroll(b.Delta > 0, false);
                 },
                 InputEventType.Wheel,
                 MenuItemInfo.HistResolution()
            ));

            // Scroll to increase bin resolution
            result.Add(new UserActionMouse(
                new ActivationPrecondition(
                    true,
                    HoldingState.KeysOnly(ObservatoryLib.Forms.Keys.Shift, ObservatoryLib.Forms.Keys.ControlKey)
                ),
                "Change resolution of histogram with fine precision",
                (b) =>
                {
                    UpdateForPrimaryScroll(b.Delta > 0, true);
                },
                 InputEventType.Wheel,
                MenuItemInfo.HistResolution()
            ));

            // Click-up/down in order to control fine bins
            result.Add(new UserActionMouseDrag(
                new ActivationPrecondition(
                    true,
                    HoldingState.LeftClickAndKeys(ObservatoryLib.Forms.Keys.Shift)
                ),
                "Change resolution of histogram",
                (d) =>
                {
                    ChangeResolutionFromMouse(d.Data(), false);
                },
                MenuItemInfo.Hidden(true)
            ));

            // Click-up/down in order to control fine bins
            result.Add(new UserActionMouseDrag(
                new ActivationPrecondition(
                    true,
                    HoldingState.LeftClickAndKeys(
                        ObservatoryLib.Forms.Keys.Control,
                        ObservatoryLib.Forms.Keys.Shift
                    )
                ),
                "Change resolution of histogram with fine precision",
                (d) =>
                {
                    ChangeResolutionFromMouse(d.Data(), true);
                },
                MenuItemInfo.Hidden(true)
            ));

            // Key to toggle stack mode
            result.Add(new UserAction(
                new ActivationPrecondition(
                    true,
                    HoldingState.KeysOnly(
                        ObservatoryLib.Forms.Keys.H,
                        ObservatoryLib.Forms.Keys.D1
                    )
                ),
                "Toggle Stack Mode",
                () =>
                {
                    this.SetIsStacked(!IsStacked);
                },
                InputEventType.KeyPress,
                MenuItemInfo.Hidden(true),
                () =>
                {
                    // The text names the state that the action would switch to.
                    return IsStacked ? "Not Stacked" : "Stacked";
                }
            ));

            // Key to toggle counting mode
            result.Add(new UserAction(
                new ActivationPrecondition(
                    true,
                    HoldingState.KeysOnly(
                        ObservatoryLib.Forms.Keys.H,
                        ObservatoryLib.Forms.Keys.D2
                    )
                ),
                "Toggle Count Mode",
                () =>
                {
                    SetCountingMode(CountingMode.Next());
                },
                InputEventType.KeyPress,
                MenuItemInfo.Hidden(true),
                () =>
                {
                    return CountingMode.Next().ToString();
                }
            ));

            // Key to toggle out of range mode
            result.Add(new UserAction(
                new ActivationPrecondition(
                    true,
                    HoldingState.KeysOnly(
                        ObservatoryLib.Forms.Keys.H,
                        ObservatoryLib.Forms.Keys.D3
                        )
                ),
                "Toggle Out-of-Range Mode",
                OutOfRange.ToggleOutOfRangeMode,
                InputEventType.KeyPress,
                MenuItemInfo.Hidden(true),
                () =>
                {
                    return OutOfRange.Mode.Next().ToString();
                }
            ));

            // Key to round bin widths
            result.Add(new UserAction(
                new ActivationPrecondition(
                    true,
                    HoldingState.KeysOnly(
                        ObservatoryLib.Forms.Keys.H,
                        ObservatoryLib.Forms.Keys.D4
                        )
                ),
                "Round bin to fit range",
                RoundBinWidth,
                InputEventType.KeyPress,
                MenuItemInfo.Hidden(true),
                null
            ));
            #endregion

            return result;
        }

        private void UpdateBinWidthDefault()
        {
            // The width is the span of all non-empty histograms, including curves and hidden ones,
            // divided by DefaultNumberOfBins for the largest point count. A zero span, or no data
            // at all, counts as a span of 1. The data-range event is raised afterwards.
            double spacingX = 1;
            var nonEmpty = _Hists.Values.Where(i => i.NumPoints > 0);
            int max_n_pts = 1;
            if (nonEmpty.Any())
            {
                spacingX = nonEmpty.Max(i => i.MaxX) - nonEmpty.Min(i => i.MinX);
                max_n_pts = nonEmpty.Max(i => i.NumPoints);
                if (spacingX == 0)
                    spacingX = 1;
            }
            _BinSpec.Auto.BinWidth = spacingX / BinSpec.DefaultNumberOfBins(max_n_pts);
            
            // Inform of a modified data range
            OnDataRangeHasUpdated(true);

        }
        private TX ToTX(double value)
        {
            // Converts a double to TX through the factory.
            return _Factory.X.GetValue(value);
        }

        public Guid AddIndicatorLine(HistLineIndicator<TX> line)
        {
            // The id is made and returned at once, while the line is added at sync time. The data
            // range is refreshed because lines widen the X extent.
            Guid id = Guid.NewGuid();
            DoAtSync(() =>
            {
                _IndicatorLines.Add(id, line);
                OnDataRangeHasUpdated(true);
            }, null, false, null);
            return id;
        }
        public void RemoveIndicatorLine(Guid id)
        {
            // Unknown ids are ignored, and the data range is refreshed only when a line was
            // actually removed.
            DoAtSync(() =>
            {
                if (_IndicatorLines.ContainsKey(id))
                {
                    _IndicatorLines.Remove(id);
                    OnDataRangeHasUpdated(true);
                }
            }, null, false, null);
        }
        private void UpdateIndicatorLines(double maxY)
        {
            // Lines outside the visible X span are skipped. Each line rises from 0 to 95% of maxY
            // with Label centred above it. LowerLabel and UpperLabel sit at 95% of that height on
            // either side of the line. Example: with maxY = 100, a line reaches 95 and its side
            // labels sit at 90.25.
            var visible_volume = _Sync.View.VisibleVolumeData();
            var basis = _Sync.View.Camera.NearestBasis;
            var x_axis = basis.RightAxis;
            var max_x = ToTX(visible_volume.Max.GetComponent(x_axis));
            var min_x = ToTX(visible_volume.Min.GetComponent(x_axis));

            _IndicatorPlatform.ClearChildren();
            _IndicatorLineDrawing.Clear();
            double draw_mult = 0.95 * maxY;

            foreach (var line in _IndicatorLines.Values)
            {
                if (line.Value.Value > max_x.Value || line.Value.Value < min_x.Value)
                {
                    continue;
                }
                _IndicatorLineDrawing.AddLine(
                    line.Value,
                    (Real)0,
                    line.Value,
                    (Real)draw_mult,
                    line.Color
                );
                if (line.Label != null)
                {
                    var t_text_coord = _PlotSync.ToPixels(
                        line.Value,
                        (Real)draw_mult
                    );
                    _IndicatorPlatform.PlaceChildLiteral(
                        new ScreenLabel(line.Label),
                        t_text_coord,
                        AlignmentType.Center,
                        AlignmentType.High
                    );
                }
                if (line.LowerLabel != null)
                {
                    var t_text_coord = _PlotSync.ToPixels(
                        line.Value,
                        (Real)(draw_mult * 0.95)
                    );
                    _IndicatorPlatform.PlaceChildLiteral(
                        new ScreenLabel(line.LowerLabel),
                        t_text_coord,
                        AlignmentType.High,
                        AlignmentType.Center
                    );
                }
                if (line.UpperLabel != null)
                {
                    var t_text_coord = _PlotSync.ToPixels(
                        line.Value,
                        (Real)(draw_mult * 0.95)
                    );
                    _IndicatorPlatform.PlaceChildLiteral(
                        new ScreenLabel(line.UpperLabel),
                        t_text_coord,
                        AlignmentType.Low,
                        AlignmentType.Center
                    );
                }
            }
        }


        private void OnDataRangeYUpdated()
        {
            // Notifies listeners that the Y extent may have changed.
            if (DataRangeYAxisUpdated != null)
                DataRangeYAxisUpdated();
        }
        #endregion
    }
}

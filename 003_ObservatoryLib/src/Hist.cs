/*
 * Builds histogram plots. ComposeSource wires one shared lock, a histogram viewing manager over
 * the unit square, a Y-mode selection window with Zoom, Cancel and Stats items, axes with a
 * "Counts" label, hover text, an optional viewing menu and a HistogramSyncable into one PlotSync2,
 * and packs them into a HistSource. Hist<TX> takes that source and keeps its histogram and axes
 * parts. Event handlers set the initial camera bounds after the first render and rescale the Y
 * axis from 0 whenever the Y data range updates. The remaining public methods pass settings
 * through to the HistogramSyncable, and the non-generic Hist accepts plain double arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    public class Hist : Hist<Real> {
        public Hist() : base() { }
        public void AddHistogram(double[] values, Color? color = null, string name = null) {
            // Each double becomes a Real before the generic overload runs, so colour defaulting,
            // the range update and the legend behave as they do for TX values.
            base.AddHistogram(values.Select((i)=>new Real(i)).ToArray(), color, name);
        }
    }

    public class Hist<TX> : BasicViz2d<TX, Real> where TX : struct, IReal<TX> {
        HistogramSyncable<TX> _Hists;
        DynamicAxes2d<TX, Real> _Axes;
        public bool AutoLegend = false;
        public ScreenLegend SyncableAutoLegend;
        /// <summary>
        /// The parameterless constructor composes a fresh source with the interaction menu hidden.
        /// </summary>
        public Hist() : this(ComposeSource()) { }
        public Hist(HistSource<TX> source) : base(source, source.View, source.XAxis, source.YAxis) {
            this._Hists = source.Hists;
            this._Axes = source.Axes;
        }
        public static HistSource<TX> ComposeSource(bool hideInteractionMenu = true) {
            // This baton is passed to the colour manager, the view and the sync, so all three lock
            // through the same object.
            NamedLock baton = new NamedLock("H");
            var colorViewer = ColorViewManager.Default(baton);

            // The view starts over (0,0)-(1,1) with X pointing right and Y pointing up, at the
            // default figure size.
            var view = new ViewingManagerHistogram(baton, RectangularArea.FromMinMax(new Vector2d(0, 0), new Vector2d(1, 1)), SignedAxisBasis.FromRightAndUp(SignedAxis.Xp, SignedAxis.Yp), Viz.DefaultWidth, Viz.DefaultHeight);
            var selection = SetupSelectionWindow(view, SelectionMode.Y);
            var view2 = view;
            var cameraMan = new HistCameraMan<TX>(null);

            BackgroundInteractions background = new BackgroundInteractions("Main");
            var sync = new PlotSync2<TX, Real>(baton, view2, colorViewer, background.RegisterAction, Viz.DefaultSize, cameraMan);
            sync.AddItem(selection);
            sync.AddItem(background);
            
            var drawAxes = new DynamicAxes2d<TX, Real>(view2);
            var xSettings = drawAxes.X.Settings;
            var ySettings = drawAxes.Y.Settings;
            
            ySettings.AxisLabel = "Counts";
            xSettings.DisableMouseOverRegion = true;
            sync.AddItem(drawAxes);

            var saver = SetupScreenShotSaver(sync, background);

            MouseHoverText hover = new MouseHoverText(new MouseInfoProvider2d(view2, () => sync.Camera.NearestBasis));
            sync.AddItem(hover);
            InteractionMenu menu = new InteractionMenu();
            // The menu is always created and handed to the source, but it joins the sync and gets
            // viewing-category actions only when hideInteractionMenu is false.
            if (!hideInteractionMenu) {
                sync.AddItem(menu);
                menu.AddTopLevelMenu(new ViewingMenu(background.Actions.GetAllActions().Where(i => i.MenuInfo.Category == MenuCategory.Viewing).ToList()));
            }

            var hists = new HistogramSyncable<TX>(new Dictionary<string, TX[]>(), "Hists");
            sync.AddItem(hists);
            // The data range is refreshed before the recommendation is read, and the view is reset
            // only after the camera limits are set.
            sync.FirstRenderComplete += () => {
                hists.OnDataRangeHasUpdated(true);
                var rec = cameraMan.GetRecommendation(true);
                cameraMan.SetMinMax(rec.MinValue.X, rec.MaxValue.X, rec.MinValue.Y, rec.MaxValue.Y);
                view.Reset(new ResetWaiter(), false);
            };

            // Holds at most one pending Y rescale; hBaton guards it between the range handler and
            // the chase-complete handler.
            Action onVolumeChaseComplete = null;
            var hBaton = new object();
            hists.DataRangeYAxisUpdated += () => {
                double maxPoint;
                var maxHist = hists.CurrentMaxValue(out maxPoint);
                // A zero maximum leaves the Y axis as it is.
                if (maxHist == 0)
                    return;
                var potentialMax = HistCameraMan<TX>.RecommendedYMax(maxHist, maxPoint);
                Action chase = () => {
                    view2.ResetConversionSingleAxis(D2.Y, 0, potentialMax, null, false);
                };

                // If the view is complete, the rescale runs now; otherwise it is stored and
                // replaces any earlier pending rescale, so only the newest maximum is applied.
                lock (hBaton) {
                    if (view2.IsComplete()) {
                        chase();
                        return;
                    }
                    onVolumeChaseComplete = chase;
                }
            };

            // Runs and clears the pending rescale under the same lock, so each stored rescale runs
            // at most once.
            view2.VolumeChaseComplete += () => {
                lock (hBaton) {
                    if (onVolumeChaseComplete != null)
                        onVolumeChaseComplete();
                    onVolumeChaseComplete = null;
                }
            };


            // The Y axis label follows the counting mode.
            hists.CountingModeUpdated += new Action<HistCountingMode>((mode) => {
                ySettings.AxisLabel = mode.AxisLabel();
            });
            // Adds a third action to the Zoom and Cancel items made by SetupSelectionWindow; it
            // shows statistics for the selected rectangle.
            selection.AddMenuItem("Stats", (string s, RectangleF r) => {
                hists.ShowStatsForRect(r);
            });
            return new HistSource<TX>(sync, new ColorController(sync, colorViewer), view2, xSettings, ySettings, saver, hists, menu, background, selection, drawAxes);
        }
        /// <summary>
        /// A null colour takes ColorHelper.NextColor() and a null name is stored as "Histogram".
        /// The legend receives the name as passed, so an unnamed histogram gets no legend entry
        /// even when AutoLegend is true.
        /// </summary>
        public void AddHistogram(TX[] values, Color? color = null, string name = null) {
            if (color == null)
                color = ColorHelper.NextColor();
            _Hists.AddHistogram(name??"Histogram", values, color.Value);
            _Hists.OnDataRangeHasUpdated(true);
            if (AutoLegend) {
                TryAddLegendItem(name, color.Value);
            }
        }
        /// <summary>
        /// Unlike the array overload, this one neither calls OnDataRangeHasUpdated nor adds a
        /// legend item.
        /// </summary>
        public void AddHistogram(IHistogram histogram) {
            _Hists.AddHistogram(histogram);
        }
        public void ShowHideHistogram(string name, bool show) {
            _Hists.ShowHideHistogram(name, show);
        }
        /// <summary>
        /// The legend is created on the first named histogram and reused for every later one.
        /// </summary>
        void TryAddLegendItem(string name, Color color) {
            if (name == null)
                return;
            if (SyncableAutoLegend == null) {
                SyncableAutoLegend = AddLegend(null, false, Placement.UpperRight(0.05, 0.1), 24);
            }
            SyncableAutoLegend.AddItem(name, color);
        }
        public void SetBinSpacing(double? spacing) {
            _Hists.SetFixedSpacing(spacing);
        }
        public void SetBinZeroPoint(double? value) {
            _Hists.SetBinZeroPoint(value);
        }
        public void SetBinSpecMinMax(double? min, double? max) {
            _Hists.SetBinSpecMinMax(min, max);
        }
        public void SetIsIntegers(bool value) {
            _Hists.SetIsIntegers(value);
        }
        public void SetIsStacked(bool value) {
            _Hists.SetIsStacked(value);
        }
        
        public void SetCountingMode(HistCountingMode mode) {
            _Hists.SetCountingMode(mode);
        }
        public void ShowHideStatsBox(bool show) {
            _Hists.StatsBox.ShowHide(show);
        }
        public void ExpandStatsBox(bool expand) {
            _Hists.StatsBox.Expand(expand);
        }
        public void UpdateStatsBoxPlacement(Placement placement) {
            _Hists.StatsBox.UpdateStatsBoxPlacement(placement);
        }
        /// <summary>
        /// The arguments are passed to HistLineIndicator in the order label, upperLabel,
        /// lowerLabel, which differs from this method's parameter order. The returned Guid comes
        /// from the histogram collection.
        /// </summary>
        public Guid AddIndicatorLine(TX value, Color color, double fracHeight = 1, string label = null, double labelFracHeight = 1, string lowerLabel = null,
            double lowerLabelFracHeight = 0.95, string upperLabel = null, double upperLabelFracHeight = 0.95) {
            return AddIndicatorLine(new HistLineIndicator<TX>(value, color, label,upperLabel,lowerLabel,fracHeight,labelFracHeight, lowerLabelFracHeight, upperLabelFracHeight));
        }
        public Guid AddIndicatorLine(HistLineIndicator<TX> line) {
            return _Hists.AddIndicatorLine(line);
        }
        public void SetOutOfRangeIndicationMode(OutOfRangeIndicationMode mode) {
            _Hists.OutOfRange.SetMode(mode);
        }
        public void SetAllowTransparency(bool allow) {
            _Hists.SetAllowTransparency(allow);
        }
    }
    /// <summary>
    /// Carries the histogram-specific parts built by ComposeSource into the Hist constructor.
    /// </summary>
    public class HistSource<TX> : BasicVizSource where TX :IReal<TX> {
        public HistogramSyncable<TX> Hists;
        public ViewingManagerHistogram View { get; private set; }
        public SinglePhysicalAxisSettings XAxis { get; private set; }
        public SinglePhysicalAxisSettings YAxis { get; private set; }
        public DynamicAxes2d<TX, Real> Axes { get; private set; }
        public HistSource(PlotSyncBase sync, ColorController colorRange, ViewingManagerHistogram view, SinglePhysicalAxisSettings xAxis, SinglePhysicalAxisSettings yAxis, IScreenShotSaver saver, HistogramSyncable<TX> hists, IInteractionMenu menu, BackgroundInteractions background, SelectionManager selection, DynamicAxes2d<TX, Real> axes) : base(sync, colorRange, saver, menu, background, selection) {
            View = view;
            XAxis = xAxis;
            YAxis = yAxis;
            Hists = hists;
            Axes = axes;
        }
    }
}

/*
 * Decides the data range that the colour map spans and pushes it to a ColorViewManager. User
 * limits are kept in two nullable fields. Whenever they change, or the sync object reports new
 * items or a new colour data range, RawColorMinMax merges them with the union of the colour ranges
 * of the IColorSyncable items. The result goes to the viewer's UpdateVisibleRange. Every setter
 * except SetBounds runs through the display queue's QueueAndWait and hands the queue's waiter to
 * the viewer, while map and special-value colours pass straight through.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ColorController : IBoundsProvider<Real>
    {
        /// <summary>
        /// Re-queries the sync object on each call, so items added after construction are counted.
        /// </summary>
        private Func<List<IColorSyncable>> _ColorContent;
        private ColorViewManager _Viewer;
        private SyncDisplayQueue _Async;
        /// <summary>
        /// Null means no user limit on that side, and RawColorMinMax then falls back to the
        /// content's range for it.
        /// </summary>
        private double? _UserMinValue;
        private double? _UserMaxValue;

        // IColorSync = 1 sync
        // IColorViewManager = 1 viewer

        public ColorController(IPlotSyncBase sync, ColorViewManager viewer)
        {
            _Viewer = viewer;
            _Async = sync.DisplayQueue;
            // Both events rerun the range recommendation directly on the raising thread, outside
            // the display queue and without a waiter.
            sync.PresentItemsUpdated += _Sync_PresentItemsUpdated;
            sync.ColorDataRangeHasUpdated += _Sync_PresentItemsUpdated;

            _ColorContent = () => sync.ContentOfType<IColorSyncable>();
        }

        /// <summary>
        /// Reports the range the viewer shows, not _UserMinValue, so after SetColorMin(null) it
        /// returns the value derived from content.
        /// </summary>
        public double? GetColorMin()
        {
            return _Viewer.ShowingMinMax().MinValue.Value;
        }

        public double? GetColorMax()
        {
            return _Viewer.ShowingMinMax().MaxValue.Value;
        }

        public ColorMap GetColorMap()
        {
            return _Viewer.Map;
        }

        /// <summary>
        /// Passing null clears the user limit on that side, and the new range is worked out inside
        /// the queued action.
        /// </summary>
        public void SetColorMin(double? min)
        {
            _UserMinValue = min;

            BlockingRequestColorUpdate();
        }

        public void SetColorMax(double? max)
        {
            _UserMaxValue = max;

            BlockingRequestColorUpdate();
        }
        public void SetColorMinMax(double? min, double? max)
        {
            _UserMinValue = min;
            _UserMaxValue = max;

            BlockingRequestColorUpdate();
        }

        public void SetColorMap(ColorMapType map)
        {
            // Builds a map of the given type with all other constructor arguments null.
            SetColorMap(new ColorMap(map, null, null, null, null, null));
        }

        public void SetColorMap(ColorMap map)
        {
            _Async.QueueAndWait((m) =>
            {
                _Viewer.SetColorMap(map, m);
            });
        }
        public void SetTooLowColor(Color color)
        {
            _Async.QueueAndWait((m) => _Viewer.SetTooLowColor(color, m));
        }

        public void SetTooHighColor(Color color)
        {
            _Async.QueueAndWait((m) => _Viewer.SetTooHighColor(color, m));
        }

        public void SetNaNColor(Color color)
        {
            _Async.QueueAndWait((m) => _Viewer.SetNaNColor(color, m));
        }

        public void SetNegInfColor(Color color)
        {
            _Async.QueueAndWait((m) => _Viewer.SetNegInfColor(color, m));
        }

        public void SetPosInfColor(Color color)
        {
            _Async.QueueAndWait((m) => _Viewer.SetPosInfColor(color, m));
        }

        /// <summary>
        /// The colour range menu's limits: set as SetColorMinMax sets them, so they hold, but
        /// without waiting for the frame that shows them, as the menu runs on the window's thread.
        /// </summary>
        public void SetBounds(Bounds<Real> value)
        {
            _UserMinValue = value.MinValue.Value;
            _UserMaxValue = value.MaxValue.Value;

            _Sync_PresentItemsUpdated();
        }

        public Bounds<Real> GetBounds()
        {
            return _Viewer.ShowingMinMax();
        }

        public event Action<Bounds<Real>> BoundsUpdated
        {
            add { _Viewer.BoundsUpdated += value; }
            remove { _Viewer.BoundsUpdated -= value; }
        }

        /// <summary>
        /// Applies the recommended range at once on the calling thread, and unlike
        /// BlockingRequestColorUpdate it registers no waiter.
        /// </summary>
        private void _Sync_PresentItemsUpdated()
        {
            ColorBounds newMinMax = RecommendedColorMinMax();

            _Viewer.UpdateVisibleRange(newMinMax.MinValue.Value, newMinMax.MaxValue.Value);
        }
        private void BlockingRequestColorUpdate()
        {
            // The recommendation is computed inside the queued action and the queue's waiter goes
            // to the viewer, which sets it at its next RenderAll.
            _Async.QueueAndWait((m) =>
            {
                ColorBounds newMinMax = RecommendedColorMinMax();

                _Viewer.UpdateVisibleRange(newMinMax.MinValue.Value, newMinMax.MaxValue.Value, m);
            });
        }

        public ColorBounds RecommendedColorMinMax()
        {
            return new ColorBounds(RawColorMinMax().SanitizeExt());
        }

        private ColorBounds RawColorMinMax()
        {
            // With both user limits set the content is not consulted, and only SanitizeExt in
            // RecommendedColorMinMax touches the pair.
            if(_UserMinValue != null && _UserMaxValue != null)
            {
                return new ColorBounds(_UserMinValue.Value, _UserMaxValue.Value);
            }

            // Union of every item's colour bounds; when it yields null the result is replaced with
            // an empty ColorBounds below.
            Bounds<IColor> totalContentMinMax = _ColorContent()
                .Select(i=>i.ColorMinMax())
                .ToList()
                .Union();

            if(totalContentMinMax == null)
            {
                totalContentMinMax = new ColorBounds();
            }

            totalContentMinMax = totalContentMinMax.SanitizeExt();

            // Only RealColor ends yield a number, so any other colour type leaves that side null.
            double? contentMin = (totalContentMinMax.MinValue as RealColor)?.Value;
            double? contentMax = (totalContentMinMax.MaxValue as RealColor)?.Value;
            // A user limit overrides the content on its own side only, so one end can be user-set
            // and the other content-derived.
            double? userMin = _UserMinValue != null ? _UserMinValue.Value : contentMin;
            double? userMax = _UserMaxValue != null ? _UserMaxValue.Value : contentMax;

            // Missing ends are filled to make a range one unit wide: no ends gives 0..1, only a
            // max of 5 gives 4..5, and only a min of 5 gives 5..6.
            if (!userMin.HasValue && !userMax.HasValue)
            {
                return new ColorBounds(0.0, 1.0);
            }
            else if (!userMin.HasValue)
            {
                return new ColorBounds(userMax.Value - 1.0, userMax.Value);
            }
            else if (!userMax.HasValue)
            {
                return new ColorBounds(userMin.Value, userMin.Value + 1);
            }
            else
            {
                return new ColorBounds(userMin.Value, userMax.Value).Sanitize();
            }
        }
    }
}

/*
 * Holds the data-to-colour conversion and the colour map for one plot and hands both to the
 * renderer. A TwoStepLinearConverter maps a data value to a GL value (A to B) and on to a texture
 * position (B to C). Its update events mark the manager out of sync and raise
 * ConversionDataGlChanged or ConversionGlTexChanged, then BoundsUpdated. Range and map changes run
 * through DoAtSync and may register an IResetWaiter, which RenderAll sets after buffering the map.
 * Reads and RenderAll lock the sync baton, the same object passed to the converter.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ColorViewManager : SyncableBase,
                                    IColorViewManager,
                                    IColorConverter,
                                    IRenderAll
    {
        /// <summary>
        /// A is the data range shown on the colour scale, and B is the interval buffered with the
        /// map in RenderAll.
        /// </summary>
        private TwoStepLinearConverter _Converter;
        private object _SyncBaton;
        public ColorMap Map { get; private set; }

        /// <summary>
        /// Starts with a data range of 0 to 1 and a rainbow map.
        /// </summary>
        public static ColorViewManager Default(object syncBaton)
        {
            return new ColorViewManager(syncBaton,
                                        new Bounds<IColor>(new RealColor(0), new RealColor(1)),
                                        new ColorMap(ColorMapType.Rainbow, null, null, null, null, null));
        }

        /// <summary>
        /// Waiters for changes not yet rendered, filled by the setters and emptied by RenderAll
        /// under the sync baton.
        /// </summary>
        private List<IResetWaiter> _Waiters = new List<IResetWaiter>();

        public ColorViewManager(object syncBaton, Bounds<IColor> bounds, ColorMap map, IObsLogger logger = null)
            :base("colorviewmanager")
        {
            _SyncBaton = syncBaton;

            if (logger != null) { _Logger.Subscribe(logger); }

            double min = bounds.MinValue.Value;
            double max = bounds.MaxValue.Value;

            // A zero-width range is widened by one, so bounds of 3..3 become 3..4 and the
            // converter is never given an empty interval.
            if (max == min) { max++; }

            _Converter = new TwoStepLinearConverter(syncBaton, min, max);

            // Subscribed once here, so every later range change, whichever method makes it,
            // reaches the handlers below.
            _Converter.ConversionAToBUpdated += OnConversionDataGlChanged;
            _Converter.ConversionBToCUpdated += OnConversionGlTexChanged;

            Map = map;
        }

        public Bounds<Real> GetBounds()
        {
            return ShowingMinMax();
        }

        public void RenderAll(IRenderer renderer)
        {
            lock (_SyncBaton)
            {
                // A window's plots share one renderer and so one colour-map texture, so each plot
                // buffers its own map before it draws.
                renderer.BufferColorMap(Map, new Interval(_Converter.MinB, _Converter.MaxB));

                // Waiters are set only after the map is buffered, so anything waiting on one finds
                // its change already handed to the renderer.
                foreach (var waiter in _Waiters)
                {
                    waiter.Set();
                }

                _Waiters.Clear();
            }
        }

        /// <summary>
        /// Keeps the current maximum and moves only the minimum. Unlike UpdateVisibleRange, it runs
        /// directly under the lock and takes no waiter.
        /// </summary>
        public void UpdateMinColorValue(double value)
        {
            lock (_SyncBaton)
            {
                _Converter.UpdateDataRange(value, _Converter.MaxA);

                IsOutOfSync = true;
            }
        }

        public void UpdateMaxColorValue(double value)
        {
            lock (_SyncBaton)
            {
                _Converter.UpdateDataRange(_Converter.MinA, value);

                IsOutOfSync = true;
            }
        }

        /// <summary>
        /// Sets both ends at once, and the optional waiter is held until the next RenderAll.
        /// </summary>
        public void UpdateVisibleRange(double dataMin, double dataMax, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                _Converter.UpdateDataRange(dataMin, dataMax);

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public void SetTooLowColor(Color color, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                // Changes the current map in place, whereas SetColorMap swaps the whole map; both
                // raise ColorMapUpdated.
                Map.SetTooLowColor(color);
                OnColorMapUpdated();

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public void SetTooHighColor(Color color, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                Map.SetTooHighColor(color);
                OnColorMapUpdated();

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public void SetPosInfColor(Color color, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                Map.SetPosInfColor(color);
                OnColorMapUpdated();

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public void SetNegInfColor(Color color, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                Map.SetNegInfColor(color);
                OnColorMapUpdated();

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public void SetNaNColor(Color color, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                Map.SetNaNColor(color);
                OnColorMapUpdated();

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public void SetColorMap(ColorMap map, IResetWaiter waiter = null)
        {
            DoAtSync(() =>
            {
                Map = map;
                OnColorMapUpdated();

                if (waiter != null)
                {
                    _Waiters.Add(waiter);
                }
            });
        }

        public GLColor GetColor(double value)
        {
            lock (_SyncBaton)
            {
                // Applies only the first converter step (A to B); ToGl returns the same number as
                // a plain double.
                return new GLColor(_Converter.AToB(value));
            }
        }

        public double ToGl(double value)
        {
            lock (_SyncBaton)
            {
                return _Converter.AToB(value);
            }
        }

        public Color EvaluateColor(double value)
        {
            lock (_SyncBaton)
            {
                // Data goes through both converter steps (A to C), and the resulting position is
                // looked up in the current map.
                double evaluateAt = _Converter.AToC(value);
                return this.Map.GetColor(evaluateAt);
            }
        }

        public void Reset(Bounds<IColor> bounds)
        {
            // Same zero-width rule as the constructor, but it calls the converter's Reset rather
            // than UpdateDataRange.
            DoAtSync(() =>
            {
                double min = bounds.MinValue.Value;
                double max = bounds.MaxValue.Value;

                if (max == min) { max++; }

                _Converter.Reset(min, max);
            });
        }

        public Bounds<Real> ShowingMinMax()
        {
            // Read under the lock so both ends come from the same converter state.
            lock (_SyncBaton)
            {
                return new Bounds<Real>(_Converter.MinA, _Converter.MaxA);
            }
        }

        public event Action ConversionDataGlChanged;
        private void OnConversionDataGlChanged()
        {
            _Logger.Debug("Data->GL changed");
            PrintRange();

            IsOutOfSync = true;

            if (ConversionDataGlChanged != null)
            {
                ConversionDataGlChanged();
            }

            OnBoundsUpdated();
        }
        public event Action ConversionGlTexChanged;
        private void OnConversionGlTexChanged()
        {
            _Logger.Debug("GL->Tex changed");
            PrintRange();

            IsOutOfSync = true;

            if (ConversionGlTexChanged != null)
            {
                ConversionGlTexChanged();
            }

            OnBoundsUpdated();
        }

        private void PrintRange()
        {
            _Logger.Debug("Min/Max A | " + _Converter.MinA.ToString() + " | " + _Converter.MaxA.ToString());
            _Logger.Debug("Min/Max B | " + _Converter.MinB.ToString() + " | " + _Converter.MaxB.ToString()); ;
        }

        public event Action ColorMapUpdated;
        public event Action<Bounds<Real>> BoundsUpdated;

        /// <summary>
        /// ShowingMinMax is called only when there is a subscriber, and each raise passes the A
        /// range read afresh.
        /// </summary>
        private void OnBoundsUpdated()
        {
            if (BoundsUpdated != null)
            {
                var bounds = ShowingMinMax();
                BoundsUpdated(bounds);
            }
        }
        private void OnColorMapUpdated()
        {
            if (ColorMapUpdated != null)
            {
                ColorMapUpdated();
            }
        }
        /// <summary>
        /// Always visible; assignments are ignored.
        /// </summary>
        public override bool IsVisible { get { return true; } set {; } }

        /// <summary>
        /// Applies the range with no waiter, so the call is not tied to a render.
        /// </summary>
        public void SetBounds(Bounds<Real> value)
        {
            UpdateVisibleRange(value.MinValue.Value, value.MaxValue.Value);
        }
    }

}

/*
 * Collects named points, lines and triangles in an IrregularWorldPrimBuilder and feeds its
 * serializers to the plot's world buffer. Public add, update and clear calls are deferred with
 * DoAtSync. Add calls also record the name in Actions.PickNames, so click and mouse-over events
 * raised by the sync are passed on only for names this drawing registered. Synchronize, under
 * _Baton, reinstalls the stencil and the data and color conversion functions on the builder only
 * when one of the three update flags is set, then pushes every serializer at Layer. DataMinMax and
 * ColorMinMax read the builder's own bounds unless ExcludeFromDataMinMax is set.
 */
using ObservatoryLib;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;


namespace ObservatoryLib
{
    public class Drawing<TP, TV> : PhysicalSyncableBase<TP, TV>, IDrawingBuilder<TP, TV> where TP : IPoint<TP, TV> where TV : IV<TV>
    {
        public int Layer { get; protected set; }
        public void SetLayer(int layer)
        {
            DoAtSync(() => Layer = layer);
        }

        /// <summary>
        /// When true, both DataMinMax and ColorMinMax return null, and the base color bounds are
        /// dropped as well.
        /// </summary>
        public bool ExcludeFromDataMinMax;

        /// <summary>
        /// Holds all primitives; every add, update, clear and count call forwards to it.
        /// </summary>
        IrregularWorldPrimBuilder<TP, TV> _Dynamic;

        public void UpdatePointSize(double size)
        {
            DoAtSync(() => _Dynamic.UpdateAllPointSizes(size, true));
        }

        public void UpdateLineWidth(double width)
        {
            DoAtSync(() => _Dynamic.UpdateAllLineWidths(width, true));
        }

        public void UpdateLineWidth(Name name, double width, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdateLineWidth(name, width, commit));
        }

        /// <summary>
        /// Layer starts at 0 here; the 2D subclass raises it after this constructor has run.
        /// </summary>
        public Drawing(double pointSize = 8, double lineWidth = 2) : base("dynamicprims")
        {
            Layer = 0;
            _Dynamic = new IrregularWorldPrimBuilder<TP, TV>(SyncableOwnerId, pointSize, lineWidth);
            VisibilityChanged += WorldPrims_VisibilityChanged;
        }

        void WorldPrims_VisibilityChanged()
        {
            // Pushes visibility to the builder only when the two differ, so an event that changes
            // nothing leaves the builder untouched.
            if (IsVisible != _Dynamic.IsVisible)
            {
                _Dynamic.UpdateVisibility(IsVisible);
            }
        }

        #region Sync

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // The data-range notification is queued through DoAtSync instead of running inside
                // this lock.
                DoAtSync(() =>
                {
                    OnDataRangeHasUpdated(true);
                });
                sync.NamedItemClicked += sync_NamedItemClicked;
                sync.NamedItemMouseOver += sync_NamedItemMouseOver;
            }
        }

        public event Action<MouseEventActivatedArgs> NamedItemClicked;
        void sync_NamedItemClicked(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
            {
                // Forwards only ids registered in PickNames, so events for other items in the plot
                // are filtered out.
                if (NamedItemClicked != null && Actions.PickNames.Contains(obj.Id))
                {
                    NamedItemClicked(obj);
                }
            });
        }

        public event Action<Name> NamedItemMouseOver;
        void sync_NamedItemMouseOver(Name obj)
        {
            DoAtSync(() =>
            {
                if (NamedItemMouseOver != null && Actions.PickNames.Contains(obj))
                {
                    NamedItemMouseOver(obj);
                }
            });
        }

        public override void Synchronize()
        {
            lock (_Baton)
            {
                // Conversion functions are rebuilt only after a physical, color or stencil change.
                // The lambdas read _PlotSync when the builder calls them, not when they are
                // created.
                if (_PhysicalConversionUpdated || _ColorConversionUpdated || _StencilUpdated)
                {
                    Func<TV, Vector3> toDataCoords = v => _PlotSync.ToScaled(v);
                    Func<IColor, GLColor> toGlColor = c => c.GetColor(_PlotSync.ColorConversion);
                    _Logger.Info("_Sync is " + _Sync, null);
                    _Logger.Info("_PlotSync is " + _PlotSync, null);
                    _Dynamic.Stencil = Stencil;
                    _Dynamic.SetConversionFunctions(toDataCoords, toGlColor);
                    _PhysicalConversionUpdated = false;
                    _ColorConversionUpdated = false;
                    _StencilUpdated = false;
                }
                base.Synchronize();
                // Every serializer is pushed on each call, keyed by SyncableOwnerId, whether or
                // not anything changed.
                foreach (IVaoSerializer s in _Dynamic.GetSerializers())
                {
                    _Sync.BufferSet.World.AddOrUpdateItemDynamic(SyncableOwnerId, s, Layer);
                }
            }
        }

        public override Bounds<TV> DataMinMax()
        {
            lock (_Baton)
            {
                if (ExcludeFromDataMinMax)
                {
                    return null;
                }
                // The builder's bounds are null when it has no data; otherwise only the physical
                // part is returned.
                var minMax = _Dynamic.DataMinMax();
                if (minMax == null)
                {
                    return null;
                }
                return minMax.PhysicalBounds;
            }
        }

        public override Bounds<IColor> ColorMinMax()
        {
            lock (_Baton)
            {
                if (ExcludeFromDataMinMax)
                {
                    return null;
                }
                // Color bounds join the base's with the builder's; when the builder has none, the
                // base bounds alone are returned, and they may be null.
                var baseBounds = base.ColorMinMax();
                var minMax = _Dynamic.DataMinMax();
                if (minMax == null)
                {
                    return baseBounds;
                }
                return minMax.ColorBounds.Lone().Union(baseBounds);
            }
        }

        #endregion

        /// <summary>
        /// Registers a name for pick events only on a top-level drawing (Parent null) and never for
        /// null, UnNamedName or MissName, then runs the builder call; both happen inside the same
        /// deferred action.
        /// </summary>
        void DoAtSyncAndRegister(Action a, Name name)
        {
            DoAtSync(() =>
            {
                if(Parent == null && name != null && name != PickId.UnNamedName && name != PickId.MissName)
                {
                    Actions.PickNames.AddManual(name);
                }
                a();
            });
        }

        public void AddPoint(TP item, double? size = null, Name name = null, bool commit = true)
        {
            DoAtSyncAndRegister(() => _Dynamic.AddPoint(item, size, name, commit), name);
        }

        public void AddPoints(TP[] items, double?[] sizes = null, Name name = null, bool commit = true)
        {
            DoAtSyncAndRegister(() => _Dynamic.AddPoints(items, sizes, name, commit), name);
        }

        public void UpdatePointColors(Name name, IColor[] c1, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdatePointColors(name, c1, commit));
        }

        public void AddLines(TP[] p1, TP[] p2, double? width = null, Name name = null, bool commit = true)
        {
            DoAtSyncAndRegister(() => _Dynamic.AddLines(p1, p2, width, name, commit), name);
        }

        public void AddLinesWithWidths(TP[] p1, TP[] p2, double?[] width, Name name = null, bool commit = true)
        {
            // The same width array is passed for both ends of each line.
            DoAtSyncAndRegister(() => _Dynamic.AddLines(p1, p2, width, width, name, commit), name);
        }

        public void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdateLineColors(name, c1, c2, commit));
        }

        public void AddTris(TP[] p1, TP[] p2, TP[] p3, Name name = null, bool commit = true)
        {
            DoAtSyncAndRegister(() => _Dynamic.AddTris(p1, p2, p3, name, commit), name);
        }

        public void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdateTriColors(name, c1, c2, c3, commit));
        }

        /// <summary>
        /// A null name clears every manually registered pick name and, through the builder, every
        /// primitive; a given name removes only that name.
        /// </summary>
        public void Clear(Name name = null, bool commit = true)
        {
            DoAtSync(() =>
            {
                if (name != null)
                {
                    Actions.PickNames.RemoveManual(name);
                }
                else
                {
                    Actions.PickNames.ClearManual();
                }
                _Dynamic.Clear(name, commit);
            });
        }

        public void Commit()
        {
            DoAtSync(() => _Dynamic.Commit());
        }

        /// <summary>
        /// Count queries read the builder directly rather than through DoAtSync, so the count
        /// leaves out changes that are still queued.
        /// </summary>
        public int NumberOfTriElements(Name name)
        {
            return _Dynamic.NumberOfTriElements(name);
        }

        public void UpdateTriPositions(Name name, TV[] v1, TV[] v2, TV[] v3, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdateTriPositions(name, v1, v2, v3, commit));
        }

        public void UpdateLinePositions(Name name, TV[] v1, TV[] v2, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdateLinePositions(name, v1, v2, commit));
        }

        public void UpdateLineWidths(Name name, double?[] widths, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdateLineWidths(name, widths, commit));
        }

        public void UpdatePointPositions(Name name, TV[] v1, bool commit = true)
        {
            DoAtSync(() => _Dynamic.UpdatePointPositions(name, v1, commit));
        }

        public int NumberOfPointElements(Name name)
        {
            return _Dynamic.NumberOfPointElements(name);
        }

        public int NumberOfLineElements(Name name)
        {
            return _Dynamic.NumberOfLineElements(name);
        }
    }
}

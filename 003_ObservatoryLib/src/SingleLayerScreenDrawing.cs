/*
 * A screen element that wraps an IrregularScreenPrimBuilder holding named points, lines and
 * triangles, and serializes its primitives into the screen buffer on a single layer. The add,
 * update, remove, clear and commit methods forward to the builder inside DoAtSync, while the
 * element counts are read straight from it. At layout time, a change in location, size, color
 * conversion or stretchy stencil gives the builder a new stencil and a new vertex conversion built
 * by the toGl factory. The serializers are then added or updated on every pass. Visibility is
 * pushed to the builder both by the VisibilityChanged event and in Synchronize.
 */
using System;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class SingleLayerScreenDrawing : ScreenBase, IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>>, IColorSyncable
    {
        public override Bounds<IColor> ColorMinMax()
        {
            return _Dynamic.MinMaxColors();
        }


        protected NameGenerator _ItemIds = new NameGenerator();
        protected NameGenerator _OwnerIds = new NameGenerator();
        private IrregularScreenPrimBuilder _Dynamic;
        /// <summary>
        /// A factory that takes the layout location and size and returns the function turning each
        /// point into a Vertex2. It is called again only when the layout-change check in
        /// LayoutAndSerialize passes.
        /// </summary>
        private Func<Vector2d, Vector2d, Func<Point2<Real, Real>, Vertex2>> _ToGl;
        /// <summary>
        /// Its bounds are fractions of the allocated area, which MakeCompleteStencil converts to
        /// screen coordinates; Stencil.None turns this off.
        /// </summary>
        public Stencil StretchyStencil = Stencil.None;
        public Vector2d MinSize = new Vector2d(0, 0);
        /// <summary>
        /// Set by SetStretchyStencil and cleared once the next layout has applied the new stencil.
        /// </summary>
        bool _StretchyStencilUpdated = false;
        /// <summary>
        /// When this is set, the reported content size is MinSize instead of the size the builder
        /// measures.
        /// </summary>
        public bool IsStretchy = false;
        public void SetStretchyStencil(Stencil s)
        {
            DoAtSync(() =>
            {
                this.StretchyStencil = s;
                _StretchyStencilUpdated = true;
            }); 
        }

        /// <summary>
        /// Creates a single-layer screen drawing. 
        /// </summary>
        /// <param name="toGl">Conversion function</param>
        /// <param name="stencil">Stencil to use; no stencil if not given.</param>
        public SingleLayerScreenDrawing(double pointSize, double lineWidth, Func<Vector2d, Vector2d, Func<Point2<Real, Real>, Vertex2>> toGl, Stencil? stencil = null)
            :base("dynamicscreen")
        {
            _ToGl = toGl;
            
            // A missing stencil becomes Stencil.None, and the same value goes to both this element
            // and the builder.
            if(!stencil.HasValue)
                stencil = Stencil.None;
            
            Stencil = stencil.Value;
            _Dynamic = new IrregularScreenPrimBuilder(stencil.Value, pointSize, lineWidth);

            VisibilityChanged += WorldPrims_VisibilityChanged;
        }

        void WorldPrims_VisibilityChanged()
        {
            if(this.IsVisible != _Dynamic.IsVisible )
                _Dynamic.UpdateVisibility(this.IsVisible);
        }

        public override void Synchronize()
        {
            lock (_Baton)
            {
                // Checked again under the lock on every sync, so any mismatch between this
                // element's and the builder's visibility is corrected at the next sync.
                if (this.IsVisible != _Dynamic.IsVisible)
                    _Dynamic.UpdateVisibility(this.IsVisible);

                base.Synchronize();
            }
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            if(this.ShortCircuit(baseLayer, location, size)) {this.DoneSerializing(baseLayer, location, size);return;}

            // The last location, last allocated size and color-conversion flag come from the base
            // class. Both flags are cleared only after the stencil and conversion have been
            // rebuilt.
            if (_LastLocation != location || _LastAllocatedSize != size || _ColorConversionUpdated || _StretchyStencilUpdated)
            {
                var fullStencil = MakeCompleteStencil(location, size);
                _Dynamic.Stencil = fullStencil;

                _Dynamic.SetConversionFunction(_ToGl(location, size));
                
                _ColorConversionUpdated = false;
                _StretchyStencilUpdated = false;
            }

            
            // Every serializer is submitted on each pass, whether or not anything changed.
            var serializers = _Dynamic.GetSerializers();
            foreach (var ser in serializers)
                _Sync.BufferSet.Screen.AddOrUpdate(SyncableOwnerId, baseLayer, ser);

            this.DoneSerializing(baseLayer, location, size);
           
        }

        private Stencil MakeCompleteStencil(Vector2d location, Vector2d size)
        {
            // For example, location (100, 50), size (200, 80) and fractions MinX 0.1, MaxX 0.9,
            // MinY 0, MaxY 0.5 give x 120 to 280 and y 50 to 90. That rectangle is then combined
            // with the fixed Stencil.
            if (StretchyStencil.Equals(Stencil.None))
                return Stencil;

            return Stencil.Combine(new Stencil(location.X + size.X * StretchyStencil.MinX, location.X + size.X * StretchyStencil.MaxX, location.Y + size.Y * StretchyStencil.MinY, location.Y + size.Y * StretchyStencil.MaxY), Stencil);
        }

        public override Vector2d CalculateContentSize()
        {
            if (IsStretchy)
                return MinSize;

            return _Dynamic.ContentSizeHack();
        }

        /// <summary>
        /// The commit flag is passed through unchanged, and Commit below forwards the builder's own
        /// commit.
        /// </summary>
        public void AddPoint(Point2<Real, Real> item, double? size = null, Name name = null, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.AddPoint(item, size: size, name: name, commit: commit);
            });
        }
        public void AddPoints(Point2<Real, Real>[] items, double?[] sizes = null, Name name = null, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.AddPoints(items, sizes: sizes, name: name, commit: commit);
            });
        }
        public void UpdatePointColors(Name name, IColor[] c1, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.UpdatePointColors(name: name, c1: c1, commit: commit);
            });
        }
        public void AddLines(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, double? width = null, Name name = null, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.AddLines(p1: p1, p2: p2, lineWidth: width, name: name, commit: commit);
            });
        }
        public void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.UpdateLineColors(name: name, c1: c1, c2: c2, commit: commit);
            });
        }
        public void AddTris(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, Point2<Real, Real>[] p3, Name name = null, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.AddTris(p1: p1, p2: p2, p3: p3, name: name, commit: commit);
            });
        }
        public void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.UpdateTriColors(name: name, c1: c1, c2: c2, c3: c3, commit: commit);
            });
        }
        public void RemoveItem(Name name, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.RemoveItem(name: name, commit: commit);
            });
        }
        public void Clear(Name name = null, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.Clear(name: name, commit: commit);
            });
        }
        public void Commit()
        {
            DoAtSync(() =>
            {
                _Dynamic.Commit();
            });
        }

        /// <summary>
        /// The counts are read from the builder directly, not through DoAtSync as the changing
        /// methods are.
        /// </summary>
        public int NumberOfTriElements(Name name)
        {
            return _Dynamic.NumberOfTriElements(name);
        }
        public void UpdateTriPositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, V2<Real, Real>[] v3, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.UpdateTriPositions(name: name, v1: v1, v2: v2, v3: v3, commit: commit);
            });
        }
        public void UpdateLinePositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.UpdateLinePositions(name: name, v1: v1, v2: v2, commit: commit);
            });
        }
        /// <summary>
        /// Takes no name or commit argument and applies the width to all lines in the builder.
        /// </summary>
        public void UpdateLineWidth(double width)
        {
            DoAtSync(() =>
                {
                    _Dynamic.UpdateAllLineWidths(width);
                });
        }
        public void UpdatePointPositions(Name name, V2<Real, Real>[] v1, bool commit = true)
        {
            DoAtSync(() =>
            {
                _Dynamic.UpdatePointPositions(name: name, v1: v1, commit: commit);
            });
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

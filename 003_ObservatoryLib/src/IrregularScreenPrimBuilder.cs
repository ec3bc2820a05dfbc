/*
 * Keeps 2D points, line segments and triangles in three CPU-side builders and mirrors each add or
 * update into one of three serializers that hold the GL vertex data. Every GL location and colour
 * is produced by passing a stored point through a replaceable conversion function. Most mutators
 * take the shared lock and, when commit is false, queue a closure that Commit replays later in
 * first-in order. Segments are expanded to six vertices each, carrying the opposite endpoint and a
 * signed half-width, so the colour, position and width updates must keep that same vertex layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    /// <summary>
    /// Builds the points, lines and triangles of a screen prim plot
    /// </summary>
    public class IrregularScreenPrimBuilder : IDrawingBuilder<Point2<Real, Real>, V2<Real, Real>>
    {
        /// <summary>
        /// One serializer per primitive kind; GetSerializers returns them in point, line, triangle
        /// order.
        /// </summary>
        private IrregularScreenPrimSerializer _PointSerializer;
        private IrregularScreenPrimSerializer _LineSerializer;
        private IrregularScreenPrimSerializer _TriSerializer;

        /// <summary>
        /// The CPU builders keep the source points, sizes, widths and names, so GL data can be
        /// regenerated from them when the conversion function or line positions change.
        /// </summary>
        private PointDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> _Points = new PointDrawingBuilder<Point2<Real, Real>, V2<Real, Real>>();
        private LineDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> _Lines = new LineDrawingBuilder<Point2<Real, Real>, V2<Real, Real>>();
        private TriDrawingBuilder<Point2<Real, Real>, V2<Real, Real>> _Tris = new TriDrawingBuilder<Point2<Real, Real>, V2<Real, Real>>();

        /// <summary>
        /// These defaults are read only when an item is added with a null size or width, so
        /// changing them later leaves already built vertices as they are.
        /// </summary>
        public double PointSize;
        public double LineWidth;
        public Stencil Stencil;

        /// <summary>
        /// Colour updates read the colour back from the converted vertex rather than from the
        /// IColor arguments, so this function decides both where a point goes and what colour it
        /// has.
        /// </summary>
        private Func<Point2<Real, Real>, Vertex2> _ConvertToGl;

        /// <summary>
        /// Queued closures run in Commit; _Baton guards the queue, the builders and the
        /// serializers.
        /// </summary>
        private Queue<Action> _PendingActions = new Queue<Action>();
        private object _Baton = new object();

        public IrregularScreenPrimBuilder(Stencil stencil, double pointSize = 5, double lineWidth = 2)
        {
            IsVisible = true;
            Stencil = stencil;
            _PointSerializer = new IrregularScreenPrimSerializer(Name.NewName(), PrimType.Points, VaoType.ScreenPrim);
            // Segments are drawn as pairs of triangles, so the line serializer uses the triangle
            // primitive type.
            _LineSerializer = new IrregularScreenPrimSerializer(Name.NewName(), PrimType.Tris, VaoType.ScreenPrim);
            _TriSerializer = new IrregularScreenPrimSerializer(Name.NewName(), PrimType.Tris, VaoType.ScreenPrim);
            PointSize = pointSize;
            LineWidth = lineWidth;
            // default return
            _ConvertToGl = p => new Vertex2(0, 0, 0);
        }

        /// <summary>
        /// Snapshots every stored primitive grouped by name, clears both the CPU builders and the
        /// serializers, then re-adds each group so its vertices come from the new function. The
        /// snapshot has to be taken before the clears or there would be nothing left to rebuild.
        /// The nested Add calls take the same lock again, which a C# lock allows on the same
        /// thread. Queued actions are left in the queue.
        /// </summary>
        public void SetConversionFunction(Func<Point2<Real, Real>, Vertex2> convertToGl)
        {
            lock (_Baton)
            {
                _ConvertToGl = convertToGl;
                // offload the cpu arrays
                var pc1 = _Points.GetPointsFlattened(out var pc2);
                var lc1 = _Lines.GetPointsFlattened(out var lc2, out var lc3);
                var tc1 = _Tris.GetPointsFlattenedAsTris();

                // clear to reset all the buffers
                _PointSerializer.Clear();
                _LineSerializer.Clear();
                _TriSerializer.Clear();
                _Points.Clear();
                _Lines.Clear();
                _Tris.Clear();

                // populate the buffers with the new _ConvertToGl
                foreach (var kvp in pc1)
                {
                    // pc2 holds the per-point sizes under the same name key as pc1.
                    AddPoints(kvp.Value, pc2[kvp.Key], kvp.Key);
                }
                foreach (var kvp in lc1)
                {
                    // Each lc1 entry is a list of endpoint pairs; lc2 and lc3 hold the start and
                    // end widths under the same name.
                    AddLines(kvp.Value.Select(i => i.Item1).ToArray(),
                             kvp.Value.Select(i => i.Item2).ToArray(),
                             lc2[kvp.Key], lc3[kvp.Key], kvp.Key);
                }
                foreach (var kvp in tc1)
                {
                    AddTris(kvp.Value.Select(i => i.Item1).ToArray(),
                            kvp.Value.Select(i => i.Item2).ToArray(),
                            kvp.Value.Select(i => i.Item3).ToArray(),
                            kvp.Key);
                }
            }
        }

        // commit = false will enqueue this add
        public void AddPoint(Point2<Real, Real> item, double? size = null, Name name = null, bool commit = true)
            => AddPoints(new[] {item}, size == null ? null : new[] {size}, name, commit);

        /// <summary>
        /// Records the points, converts each through _ConvertToGl and resolves sizes: a null array
        /// gives PointSize to every point, a null entry gives PointSize to that point alone. For
        /// example, sizes [3, null] with PointSize 5 become [3, 5]. sizes must be at least as long
        /// as items. Every vertex gets the current Stencil, is marked visible and shares one pick
        /// id built from name.
        /// </summary>
        public void AddPoints(Point2<Real, Real>[] items, double?[] sizes = null, Name name = null, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    // The closure omits commit, so the default true applies and the replay in
                    // Commit really adds instead of queueing again; the arrays are captured by
                    // reference, so edits to them before Commit are seen.
                    _PendingActions.Enqueue(() => AddPoints(items, sizes, name));
                    return;
                }
                // ++ update cpu tracking
                _Points.Add(items.ToList(), sizes?.ToList(), name);

                // update gl representation
                var pts = items.Select(i => _ConvertToGl(i)).ToArray();
                var numPts = items.Length;
                var ptSize = new double[numPts];
                if (sizes == null)
                {
                    for (var i = 0; i < numPts; i++)
                    {
                        ptSize[i] = PointSize;
                    }
                }
                else
                {
                    for (var i = 0; i < numPts; i++)
                    {
                        ptSize[i] = sizes[i] ?? PointSize;
                    }
                }
                var pickId = new PickId(name);

                _PointSerializer.AddVertices(pickId, pts, ptSize, pts.Select(i => Stencil).ToArray(), pts.Select(i => true).ToArray());
            }
        }

        /// <summary>
        /// Applies one width to both ends of every segment; a null width stays null so the
        /// LineWidth default applies later.
        /// </summary>
        public void AddLines(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, double? lineWidth = null,
                             Name name = null, bool commit = true)
        {
            var n = p1.Length;
            var _w1 = new double?[n];
            var _w2 = new double?[n];
            for (var i = 0; i < n; i++)
            {
                _w1[i] = lineWidth;
                _w2[i] = lineWidth;
            }

            AddLines(p1, p2, _w1, _w2, name, commit);
        }
        /// <summary>
        /// p1, p2, w1 and w2 are indexed together, so the width arrays must be at least as long as
        /// p1.
        /// </summary>
        public void AddLines(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, double?[] w1, double?[] w2, Name name = null, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => AddLines(p1, p2, w1, w2, name));
                    return;
                }
                // ++ update cpu tracking
                _Lines.AddSegments(p1, p2, w1, w2, name);

                // update gl representation
                var v1s = p1.Select(i => _ConvertToGl(i)).ToArray();
                var v2s = p2.Select(i => _ConvertToGl(i)).ToArray();
                // Each segment becomes two triangles in the order v1, v2, v1 then v2, v1, v2.
                // Every vertex stores the opposite endpoint in orths and a signed half-width in
                // pixelSize.
                var n = p1.Length * 6; // 6 verts per line
                var pts = new Vertex2[n];
                var orths = new Vector2d[n];
                var pixelSize = new double[n];
                var idx = 0;

                // Widths are full widths and are halved here. With LineWidth 2 and null widths,
                // one segment gets sizes -1, 1, 1, 1, 1, -1; UpdateAllLineWidths rebuilds this
                // same sign pattern.
                var dftSize = LineWidth * 0.5;
                for (var i = 0; i < p1.Length; i++)
                {
                    var w1Cur = w1[i] == null ? dftSize : w1[i].Value * 0.5;
                    var w2Cur = w2[i] == null ? dftSize : w2[i].Value * 0.5;

                    pts[idx] = v1s[i];
                    orths[idx] = v2s[i].Location;
                    pixelSize[idx++] = -w1Cur;
                    pts[idx] = v2s[i];
                    orths[idx] = v1s[i].Location;
                    pixelSize[idx++] = w2Cur;
                    pts[idx] = v1s[i];
                    orths[idx] = v2s[i].Location;
                    pixelSize[idx++] = w1Cur;

                    pts[idx] = v2s[i];
                    orths[idx] = v1s[i].Location;
                    pixelSize[idx++] = w2Cur;
                    pts[idx] = v1s[i];
                    orths[idx] = v2s[i].Location;
                    pixelSize[idx++] = w1Cur;
                    pts[idx] = v2s[i];
                    orths[idx] = v1s[i].Location;
                    pixelSize[idx++] = -w2Cur;
                }
                var pickId = new PickId(name);

                // The opposite endpoints go in as the extra orths argument, which the triangle
                // serializer receives as null.
                _LineSerializer.AddVertices(pickId, pts, pixelSize, pts.Select(i => Stencil).ToArray(), 
                                            pts.Select(i => true).ToArray(), orths);
            }
        }

        /// <summary>
        /// Stores three vertices per triangle in p1, p2, p3 order; the update methods read back in
        /// the same order.
        /// </summary>
        public void AddTris(Point2<Real, Real>[] p1, Point2<Real, Real>[] p2, Point2<Real, Real>[] p3, Name name = null, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => AddTris(p1, p2, p3, name));
                    return;
                }
                // ++ update cpu tracking
                _Tris.AddTriangles(p1, p2, p3, name);

                // update gl representation
                var nt = p1.Length;
                var verts = new Vertex2[nt * 3];
                for (var i = 0; i < nt; i++)
                {
                    verts[3 * i] = _ConvertToGl(p1[i]);
                    verts[3 * i + 1] = _ConvertToGl(p2[i]);
                    verts[3 * i + 2] = _ConvertToGl(p3[i]);
                }
                var pickId = new PickId(name);
                // these ones are dummy
                var pixelSize = new double[3 * nt];
                var stencils = new Stencil[3 * nt];
                var visible = new bool[3 * nt];
                for (var i = 0; i < 3 * nt; i++)
                {
                    stencils[i] = Stencil;
                    visible[i] = true;
                }

                _TriSerializer.AddVertices(pickId, verts, pixelSize, stencils, visible, null);
            }
        }
        
        public bool IsVisible { get; private set; }

        /// <summary>
        /// Sets the flag and forwards it to all three serializers without taking the lock.
        /// </summary>
        public void UpdateVisibility(bool isVisible)
        {
            IsVisible = isVisible;
            _PointSerializer.UpdateVisibility(isVisible);
            _LineSerializer.UpdateVisibility(isVisible);
            _TriSerializer.UpdateVisibility(isVisible);
        }

        // c1, c2 and c3 are the colors at the three corners
        public void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdateTriColors(name, c1, c2, c3));
                    return;
                }

                // The count comes from c1.Length, so the name must hold at least that many
                // triangles. Each corner is converted again and its colour taken from the result,
                // three per triangle in the AddTris order.
                _Tris.UpdateTriangleColors(name, c1, c2, c3);
                var pts = _Tris.GetPointsForNameTris(name);

                var n1 = c1.Length;
                var n = n1 * 3;
                var idx = 0;
                var colors = new GLColor[n];
                for (var i = 0; i < n1; i++)
                {
                    colors[idx++] = _ConvertToGl(pts[i].Item1).Color;
                    colors[idx++] = _ConvertToGl(pts[i].Item2).Color;
                    colors[idx++] = _ConvertToGl(pts[i].Item3).Color;
                }

                _TriSerializer.UpdateColors(name, colors, 1);
            }
        }

        public void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdateLineColors(name, c1, c2));
                    return;
                }

                // Stores the new colours first so the points read back below carry them into the
                // conversion.
                _Lines.UpdateLinesColors(name, c1, c2);
                var pts = _Lines.GetPointsForNameLines(name);

                var n1 = c1.Length;
                // Six colours per segment, following the vertex layout of AddLines.
                var n = n1 * 6;
                var idx = 0;
                var colors = new GLColor[n];
                for (var i = 0; i < n1; i++)
                {
                    var col1 = _ConvertToGl(pts[i].Item1).Color;
                    var col2 = _ConvertToGl(pts[i].Item2).Color;
                    // Writing col1, col2 three times gives v1, v2, v1, v2, v1, v2, which is the
                    // order AddLines lays out the six vertices.
                    for (var k = 0; k < 3; k++)
                    {
                        colors[idx++] = col1;
                        colors[idx++] = col2;
                    }
                }

                _LineSerializer.UpdateColors(name, colors, 1);
            }
        }

        public void UpdatePointColors(Name name, IColor[] c1, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdatePointColors(name, c1));
                    return;
                }
                
                // One colour per point; the name must hold at least c1.Length points.
                _Points.UpdatePointsColors(name, c1);
                var pts = _Points.GetPointsForNamePoints(name);

                var n = c1.Length;
                var idx = 0;
                var colors = new GLColor[n];
                for (var i = 0; i < n; i++)
                {
                    colors[idx++] = _ConvertToGl(pts[i]).Color;
                }

                _PointSerializer.UpdateColors(name, colors, 1);
            }
        }

        public void UpdateTriPositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, V2<Real, Real>[] v3, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdateTriPositions(name, v1, v2, v3));
                    return;
                }

                // Stores the new positions, then reads back and converts the triangles under the
                // name, three locations per triangle in the AddTris order.
                _Tris.UpdateTrianglePositions(name, v1, v2, v3);
                var pts = _Tris.GetPointsForNameTris(name);

                var n1 = v1.Length;
                var n = n1 * 3;
                var idx = 0;
                var verts = new Vector2d[n];
                for (var i = 0; i < n1; i++)
                {
                    verts[idx++] = _ConvertToGl(pts[i].Item1).Location;
                    verts[idx++] = _ConvertToGl(pts[i].Item2).Location;
                    verts[idx++] = _ConvertToGl(pts[i].Item3).Location;
                }
                
                _TriSerializer.UpdatePositions(name, verts);
            }
        }

        public void UpdateLinePositions(Name name, V2<Real, Real>[] v1, V2<Real, Real>[] v2, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdateLinePositions(name, v1, v2));
                    return;
                }

                _Lines.UpdateLinesPositions(name, v1, v2);
                var pts = _Lines.GetPointsForNameLines(name);

                // Each vertex also carries the other end of its segment, so the segments under
                // the name are rebuilt with their stored widths.
                _Lines.GetPointsFlattened(out var lw1, out var lw2);
                var w1 = lw1[name];
                var w2 = lw2[name];
                var p1 = pts.Select(i => i.Item1).ToArray();
                var p2 = pts.Select(i => i.Item2).ToArray();

                // The name is removed from both sides and added again through the committed path,
                // so its vertices and the orths they carry are rebuilt from the updated endpoints
                // with the stored widths.
                _Lines.Clear(name);
                _LineSerializer.Clear(name);
                AddLines(p1, p2, w1, w2, name);
            }
        }

        public void UpdatePointPositions(Name name, V2<Real, Real>[] v1, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdatePointPositions(name, v1));
                    return;
                }
                
                // Stores the new positions, then converts the stored points under the name to
                // obtain the GL locations.
                _Points.UpdatePointsPositions(name, v1);
                var pts = _Points.GetPointsForNamePoints(name);

                var n = v1.Length;
                var idx = 0;
                var verts = new Vector2d[n];
                for (var i = 0; i < n; i++)
                {
                    verts[idx++] = _ConvertToGl(pts[i]).Location;
                }

                _PointSerializer.UpdatePositions(name, verts);
            }
        }

        public void UpdateAllLineWidths(double lineWidth, bool commit = true)
        {
            // only the pixel sizes of the line vertices change
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => UpdateAllLineWidths(lineWidth));
                    return;
                }
                // With lineWidth 4 each segment gets -2, 2, 2, 2, 2, -2, matching slots 0 and 5 of
                // the AddLines layout.
                var dftSize = lineWidth * 0.5;
                var negSize = - dftSize;

                // Only names the line serializer still holds are visited. The per-segment width is
                // also stored in the CPU builder, so later rebuilds keep it, but the LineWidth
                // default used by new adds is unchanged.
                foreach (var name in _LineSerializer.AllNames())
                {
                    var numElements = NumberOfLineElements(name);
                    var pointSizes = new double[numElements * 6];
                    for (var j = 0; j < numElements * 6; j++)
                    {
                        if (j % 6 == 0 || j % 6 == 5)
                        {
                            pointSizes[j] = negSize;
                        }
                        else
                        {
                            pointSizes[j] = dftSize;
                        }
                    }

                    _Lines.UpdateLinesWidths(name, Enumerable.Repeat((double?)lineWidth, numElements).ToArray());
                    _LineSerializer.UpdatePointSizes(name, pointSizes);
                }
            }
        }

        public int TotalNumberOfPoints() => _Points.TotalNumPoints();
        public int TotalNumberOfLines() => _Lines.TotalNumLines();
        public int TotalNumberOfTris() => _Tris.TotalNumTris();

        public int NumberOfPointElements(Name name) => _Points.NumPointsWithName(name);
        public int NumberOfLineElements(Name name) => _Lines.NumLinesWithName(name);
        public int NumberOfTriElements(Name name) => _Tris.NumTrisWithName(name);

        /// <summary>
        /// A null name clears everything; otherwise only that name is removed. commit is passed on
        /// so either path can be queued.
        /// </summary>
        public void Clear(Name name = null, bool commit = true)
        {
            lock (_Baton)
            {
                if (name != null)
                {
                    RemoveItem(name, commit);
                    return;
                }

                ClearAll(commit);
            }
        }

        /// <summary>
        /// Removes the name from all three CPU builders and all three serializers, so one name can
        /// cover points, lines and triangles at once.
        /// </summary>
        public void RemoveItem(Name name, bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    _PendingActions.Enqueue(() => RemoveItem(name));
                    return;
                }

                _Points.Clear(name);
                _Lines.Clear(name);
                _Tris.Clear(name);
                _PointSerializer.Clear(name);
                _LineSerializer.Clear(name);
                _TriSerializer.Clear(name);
            }
        }

        public void ClearAll(bool commit = true)
        {
            lock (_Baton)
            {
                if (!commit)
                {
                    // Replaying Clear() with a null name and commit true reaches ClearAll with
                    // commit true.
                    _PendingActions.Enqueue(() => Clear());
                    return;
                }

                _Points.Clear();
                _Lines.Clear();
                _Tris.Clear();
                _PointSerializer.Clear();
                _LineSerializer.Clear();
                _TriSerializer.Clear();
            }
        }

        /// <summary>
        /// Runs queued actions in the order they were queued while holding the lock; each closure
        /// calls its method with commit true, so none is queued again.
        /// </summary>
        public void Commit()
        {
            lock (_Baton)
            {
                while (_PendingActions.Count > 0)
                {
                    _PendingActions.Dequeue()();
                }
            }
        }
        
        /// <summary>
        /// Merges the bounds of the stored points, segments and triangles and keeps the location
        /// part.
        /// </summary>
        private Bounds<V2<Real, Real>> PhysicalBounds()
        {
            return PointBoundsExtensions.Union(new[] {_Points.MinMax(), _Lines.MinMax(), _Tris.MinMax()})
                                        .PhysicalBounds;
        }

        /// <summary>
        /// Returns the maximum corner of the bounds, not their width and height, and a zero vector
        /// when there are no bounds.
        /// </summary>
        public Vector2d ContentSizeHack()
        {
            var b = PhysicalBounds();
            if (b == null) return new Vector2d(0, 0);
            return b.MaxValue.Point;
        }

        /// <summary>
        /// Same merge as PhysicalBounds, keeping the colour range instead.
        /// </summary>
        public Bounds<IColor> MinMaxColors()
        {
            return PointBoundsExtensions.Union(new[] { _Points.MinMax(), _Lines.MinMax(), _Tris.MinMax() })
                                        .ColorBounds;
        }

        /// <summary>
        /// A new list on each call, in point, line, triangle order.
        /// </summary>
        public List<IVaoSerializer> GetSerializers() => new List<IVaoSerializer> { (IVaoSerializer)_PointSerializer, (IVaoSerializer)_LineSerializer, (IVaoSerializer)_TriSerializer };
    }
}

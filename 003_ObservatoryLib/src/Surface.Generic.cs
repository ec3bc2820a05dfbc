using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// A drawing of a 2D surface in 3D space.
    /// </summary>
    /// <typeparam name="TX"></typeparam>
    /// <typeparam name="TY"></typeparam>
    /// <typeparam name="TZ"></typeparam>
    public class Surface<TX, TY, TZ> : 
        Drawing3<TX, TY, TZ>, IColorSyncable
        where
        TX : IReal<TX>
        where
        TY : IReal<TY>
        where
        TZ : IReal<TZ>
    {
        #region Events

        /// <summary>
        /// An event fired when a vertex is clicked.
        /// </summary>
        public event Action<V3<TX, TY, TZ>> VertexClicked;
        /// <summary>
        /// An event fired when a gridline is clicked.
        /// </summary>
        public event Action<V3<TX, TY, TZ>, V3<TX, TY, TZ>> GridLineClicked;
        /// <summary>
        /// An event fired when a surface is clicked.
        /// </summary>
        public event Action<V3<TX, TY, TZ>, V3<TX, TY, TZ>, V3<TX, TY, TZ>> SurfaceClicked;

        #endregion

        #region Fields

        /// <summary>
        /// Each pick name is computed on every access; none of these three properties is read
        /// inside this class.
        /// </summary>
        private Name _IdPoints => Actions.PickNames.Auto(0).Name;
        private Name _IdLines => Actions.PickNames.Auto(1).Name;
        private Name _IdTris => Actions.PickNames.Auto(2).Name;

        /// <summary>
        /// Row-major grid: index i = x + _NumX * y, so a 3x2 grid puts vertex (x=2, y=1) at 2 + 3*1
        /// = 5.
        /// </summary>
        private V3<TX, TY, TZ>[]        _Vertices  ;   // all (unique) vertices
        /// <summary>
        /// The three colour arrays always have one entry per vertex, indexed the same way as
        /// _Vertices.
        /// </summary>
        private IColor[]                _VertColors;
        private IColor[]                _GridColors;
        private IColor[]                _SurfColors;

        private readonly TX[]   _UX;
        private readonly TY[]   _UY;
        private readonly int    _NumX;
        private readonly int    _NumY;

        private readonly Bounds<V3<TX, TY, TZ>> _Bounds;

        /// <summary>
        /// These maps are filled only while EnablePickId is true, and each is cleared when its
        /// child drawing is removed, so a click id always refers to the current child drawing.
        /// </summary>
        private Dictionary<Name, Vert> _IdVerts = new Dictionary<Name, Vert>();
        private Dictionary<Name, GridLine> _IdGrids = new Dictionary<Name, GridLine>();
        private Dictionary<Name, SurfTri> _IdSurfs = new Dictionary<Name, SurfTri>();

        private Drawing3<TX, TY, TZ> _PointDrawing;
        private Drawing3<TX, TY, TZ> _LineDrawing;
        private Drawing3<TX, TY, TZ> _TriDrawing;

        double _PointSize = 8;
        double _LineWidth = 2;

        private Bounds<IColor> _ColorBounds;

        #endregion

        #region Constructors

        /// <summary>
        /// 2D Surface with vertices at every given (x,y) coordinate.
        /// </summary>
        /// <param name="uniqueX">The unique list of x coorindates.</param>
        /// <param name="uniqueY">The unique list of y coorindates.</param>
        /// <param name="z">The z-coordinate of each vertex, where y is the primary index (vertices are listed as x-values
        /// for all vertices along uniqueY[0], then x-values for all vertiecs along uniqueY[1], etc.)</param>
        /// <param name="colors">The optional colors for each vertex, where the vertices iterate in the same order as the z values.</param>
        /// <param name="showVertices">Should the vertices of the surface be displayed?</param>
        /// <param name="showGrid">Should the grid (edges of squares along x and y axes) be displayed?</param>
        /// <param name="showSurface">Should the surface be shown?</param>
        public Surface(TX[] uniqueX, TY[] uniqueY, TZ[] z,
            IColor[] colors = null,
            bool showVertices = true,
            bool showGrid = true,
            bool showSurface = false):
            base(8, 2)
        {
            // Validation must run before MakePoints, because MakePoints indexes colors[i] and z[i]
            // on the assumption that the lengths already match.
            this.CheckInputs(uniqueX, uniqueY, z, colors);
            this.MakePoints(uniqueX, uniqueY, z, colors);

            _UX = uniqueX;
            _UY = uniqueY;
            _NumX = _UX.Length;
            _NumY = _UY.Length;

            // At least four z values exist here, since CheckInputs requires two or more X and Y
            // values, so Min and Max never see an empty sequence.
            var zmin = z.Min();
            var zmax = z.Max();

            // Taking the corners from the first and last entries relies on CheckInputs having
            // confirmed ascending order. Z bounds come from the data instead, because z is not
            // sorted.
            _Bounds = new Bounds<V3<TX, TY, TZ>>(
                new V3<TX, TY, TZ>(uniqueX[0]        , uniqueY[0]        , zmin),
                new V3<TX, TY, TZ>(uniqueX[_NumX - 1], uniqueY[_NumY - 1], zmax));

            // This seeds the colour range from vertex colours only; the grid and surface arrays
            // hold the same values at this point.
            _ColorBounds = Bounds<IColor>.FromValues(_VertColors);

            this.ShowVertices = showVertices;
            this.ShowGrid = showGrid;
            this.ShowSurface = showSurface;

            // The handler is attached before UpdateDrawing, so it is in place by the time pickable
            // children are added.
            this.Actions.Click += Surface_NamedItemClicked;

            UpdateDrawing();
        }

        private void Surface_NamedItemClicked(MouseEventActivatedArgs obj)
        {
            // One id can match several maps, because each child drawing numbers its pick names
            // from zero. Every matching event is raised.
            var id = obj.Id;
            if (_IdVerts.ContainsKey(id))
            {
                // Launch already skips a null handler, so the null checks on the other two
                // branches are redundant.
                this.Launch(this.VertexClicked, this._IdVerts[id].P0);
            }
            if (_IdGrids.ContainsKey(id) && (GridLineClicked != null))
            {
                this.Launch(this.GridLineClicked, this._IdGrids[id].P0, this._IdGrids[id].P1);
            }
            if (_IdSurfs.ContainsKey(id) && (SurfaceClicked != null))
            {
                this.Launch(this.SurfaceClicked, this._IdSurfs[id].P0, this._IdSurfs[id].P1, this._IdSurfs[id].P2);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// <para>If true, the surface's vertices are rendered. If false, the vertices are not visible. If ShowVertices is false,
        /// the PickId can also not be retrieved when clicking on a vertex.</para>
        /// <para>To change this property after the shape has been created, use the method <see cref="SetShowVertices"/>.</para>
        /// </summary>
        public bool ShowVertices { get; private set; }

        /// <summary>
        /// Sets whether the vertices are displayed (this is an asynchronous action that can be applied while the surface is
        /// running - unlike changing the ShowVertices property directly).
        /// </summary>
        public void SetShowVertices(bool show) => DoAtSync(() => {
            // Returning early on an unchanged value avoids an extra UpdateDrawing pass.
            if (this.ShowVertices == show)
                return;

            this.ShowVertices = show;
            this.UpdateDrawing();
        });

        /// <summary>
        /// <para>If true, the surface's gridlines are rendered as lines along the x- and y- axes of the surface. If false, the grid
        /// is not visible. If ShowGrid is false, the PickId can also not be retrieved when clicking on a gridline.</para>
        /// <para>To change this property after the shape has been created, use the method <see cref="SetShowGrid"/>.</para>
        /// </summary>
        public bool ShowGrid { get; private set; }

        /// <summary>
        /// Sets whether the gridlines are displayed (this is an asynchronous action that can be applied while the surface is
        /// running - unlike changing the ShowGrid property directly).
        /// </summary>
        public void SetShowGrid(bool show) => DoAtSync(() => {
            if (this.ShowGrid == show)
                return;

            this.ShowGrid = show;
            this.UpdateDrawing();
        });

        /// <summary>
        /// <para>If true, the surface's areas is rendered as surfaces along the x- and y- axes of the surface. If false, the surface
        /// is not visible. If ShowSurface is false, the PickId can also not be retrieved when clicking on the surface.</para>
        /// <para>To change this property after the shape has been created, use the method <see cref="SetShowSurface"/>.</para>
        /// </summary>
        public bool ShowSurface { get; private set; }

        /// <summary>
        /// Sets whether the surfaces are displayed (this is an asynchronous action that can be applied while the surface is
        /// running - unlike changing the ShowSurface property directly).
        /// </summary>
        public void SetShowSurface(bool show) => DoAtSync(() => {
            if (this.ShowSurface == show)
                return;

            this.ShowSurface = show;
            this.UpdateDrawing();
        });

        /// <summary>
        /// <para>Whether PickId is enabled on child surface objects.</para>
        /// </summary>
        public bool EnablePickId { get; private set; }
        /// <summary>
        /// <para>Enables or disables PickId on child surface objects.</para>
        /// </summary>
        public void EnablePickIdentifications(bool enable) => DoAtSync(() => {
            // Existing children were built with the old pick setting, so all three are torn down
            // and rebuilt. Otherwise UpdateDrawing would only toggle their visibility.
            this.ClearVertDrawing();
            this.ClearGridDrawing();
            this.ClearSurfDrawing();
            this.EnablePickId = enable;
            UpdateDrawing();
        });

        #region Setting Color

        #region Drawing Color

        /// <summary>
        /// Sets the color of the entire surface (all vertices, lines and grid points) to the same color.
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(ObservatoryLib.Drawing.Color color) => SetColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of just the surface's vertices..
        /// </summary>
        /// <param name="color"></param>
        public void SetVerticesColor(ObservatoryLib.Drawing.Color color) => SetVerticesColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of just the surface's gridlines.
        /// </summary>
        /// <param name="color"></param>
        public void SetGridColor(ObservatoryLib.Drawing.Color color) => SetGridColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of just the surface's plane's faces.
        /// </summary>
        /// <param name="color"></param>
        public void SetSurfaceColor(ObservatoryLib.Drawing.Color color) => SetSurfaceColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of the entire surface's vertices, grid points and surface to these new values (or gradient
        /// between the values). The length of this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color"></param>
        public void SetColors(ObservatoryLib.Drawing.Color[] color) => SetColors(color.ToObsColors());
        /// <summary>
        /// Sets the color of just the surface's vertices to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color"></param>
        public void SetVerticesColors(ObservatoryLib.Drawing.Color[] color) => SetVerticesColors(color.ToObsColors());
        /// <summary>
        /// Sets the color of just the surface's gridlines to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color"></param>
        public void SetGridColors(ObservatoryLib.Drawing.Color[] color) => SetGridColors(color.ToObsColors());
        /// <summary>
        /// Sets the color of just the surface's planes to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color"></param>
        public void SetSurfaceColors(ObservatoryLib.Drawing.Color[] color) => SetSurfaceColors(color.ToObsColors());

        #endregion

        #region Real Colors

        /// <summary>
        /// Sets the color of the entire surface (all vertices, lines and grid points) to the same color.
        /// </summary>
        /// <param name="color">The number between 0 and 1 for linear color mapping.</param>
        public void SetColor(double color) => SetColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of just the surface's vertices.
        /// </summary>
        /// <param name="color">The number between 0 and 1 for linear color mapping.</param>
        public void SetVerticesColor(double color) => SetVerticesColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of just the surface's gridlines.
        /// </summary>
        /// <param name="color">The number between 0 and 1 for linear color mapping.</param>
        public void SetGridColor(double color) => SetGridColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of just the surface's plane's faces.
        /// </summary>
        /// <param name="color">The number between 0 and 1 for linear color mapping.</param>
        public void SetSurfaceColor(double color) => SetSurfaceColor(color.ToObsColor());
        /// <summary>
        /// Sets the color of the entire surface's vertices, grid points and surface to these new values (or gradient
        /// between the values). The length of this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color">The numbers between 0 and 1 representing a linear color map.</param>
        public void SetColors(double[] color) => SetColors(color.ToObsColors());
        /// <summary>
        /// Sets the color of just the surface's vertices to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color">The numbers between 0 and 1 representing a linear color map.</param>
        public void SetVerticesColors(double[] color) => SetVerticesColors(color.ToObsColors());
        /// <summary>
        /// Sets the color of just the surface's gridlines to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color">The numbers between 0 and 1 representing a linear color map.</param>
        public void SetGridColors(double[] color) => SetGridColors(color.ToObsColors());
        /// <summary>
        /// Sets the color of just the surface's planes to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        /// <param name="color">The numbers between 0 and 1 representing a linear color map.</param>
        public void SetSurfaceColors(double[] color) => SetSurfaceColors(color.ToObsColors());

        #endregion

        #region IColor

        /// <summary>
        /// Sets the color of the entire surface (all vertices, lines and grid points) to the same color.
        /// </summary>
        public void SetColor(IColor color) => SetColors(Many(color));
        /// <summary>
        /// Sets the color of just the surface's vertices.
        /// </summary>
        public void SetVerticesColor(IColor color) => SetVerticesColors(Many(color));
        /// <summary>
        /// Sets the color of just the surface's gridlines.
        /// </summary>
        public void SetGridColor(IColor color) => SetGridColors(Many(color));
        /// <summary>
        /// Sets the color of just the surface's plane's faces.
        /// </summary>
        public void SetSurfaceColor(IColor color) => SetSurfaceColors(Many(color));
        /// <summary>
        /// Sets the color of the entire surface's vertices, grid points and surface to these new values (or gradient
        /// between the values). The length of this array must be the same length as the number of vertices.
        /// </summary>
        public void SetColors(IColor[] colors) => DoAtSync(() =>
        {
            // Validation runs inside the sync action, so a null array or null entry throws there
            // and leaves the current colours in place. The array length is not checked here, so a
            // short array fails later in Make.
            Surface<TX, TY, TZ>.CheckColorInputs(colors);
            // All three fields share one array reference, so later per-part setters swap out a
            // reference rather than mutating a shared array.
            this._VertColors = colors;
            this._GridColors = colors;
            this._SurfColors = colors;

            // Colours are baked into the child drawings when they are built, so each child is
            // removed and rebuilt to show the new colours.
            this.ClearVertDrawing();
            this.ClearGridDrawing();
            this.ClearSurfDrawing();

            // Colour bounds must be refreshed before the redraw so listeners see the new range.
            UpdateColorBounds();
            UpdateDrawing();
        });
        /// <summary>
        /// Sets the color of just the surface's vertices to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        public void SetVerticesColors(IColor[] colors) => DoAtSync(() =>
        {
            Surface<TX, TY, TZ>.CheckColorInputs(colors);
            this._VertColors = colors;

            this.ClearVertDrawing();

            UpdateColorBounds();
            UpdateDrawing();
        });
        /// <summary>
        /// Sets the color of just the surface's gridlines to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        public void SetGridColors(IColor[] colors) => DoAtSync(() =>
        {
            Surface<TX, TY, TZ>.CheckColorInputs(colors);
            this._GridColors = colors;

            this.ClearGridDrawing();

            UpdateColorBounds();
            UpdateDrawing();
        });
        /// <summary>
        /// Sets the color of just the surface's planes to these new values (or gradient between the values). The length of
        /// this array must be the same length as the number of vertices.
        /// </summary>
        public void SetSurfaceColors(IColor[] colors) => DoAtSync(() =>
        {
            Surface<TX, TY, TZ>.CheckColorInputs(colors);
            this._SurfColors = colors;

            this.ClearSurfDrawing();

            UpdateColorBounds();
            UpdateDrawing();
        });

        #endregion

        #endregion

        /// <summary>
        /// Sets the size of the rendered points.
        /// </summary>
        /// <param name="size">The size in pixels.</param>
        public void SetPointSize(double size) => DoAtSync(() =>
        {
            // The size is stored even when no point child exists, so a later AddVertices uses it.
            _PointSize = size;
            if (this._PointDrawing != null)
                this._PointDrawing.UpdatePointSize(size);
        });

        /// <summary>
        /// Sets the width of the rendered grid lines.
        /// </summary>
        /// <param name="width">The width in pixels.</param>
        public void SetLineWidth(double width) => DoAtSync(() =>
        {
            // The width is stored even when no line child exists, so a later AddGrid picks it up.
            _LineWidth = width;
            if (this._LineDrawing != null)
                this._LineDrawing.UpdateLineWidth(width);
        });

        #endregion

        #region Overrides

        public override Bounds<IColor> ColorMinMax() => _ColorBounds;
        public override Bounds<V3<TX, TY, TZ>> DataMinMax() => _Bounds;

        #endregion

        #region Constructor Initialization Methods


        /// <summary>
        /// A child is built only the first time its part becomes visible. After that, hiding only
        /// toggles IsVisible, so a hidden child keeps its geometry and its pick ids.
        /// </summary>
        private void UpdateDrawing() => DoAtSync(() => {
            if (_PointDrawing == null && this.ShowVertices)
                this.AddVertices();
            else if (_PointDrawing != null)
                this._PointDrawing.IsVisible = this.ShowVertices;

            if (_LineDrawing == null && this.ShowGrid)
                this.AddGrid();
            else if (_LineDrawing != null)
                this._LineDrawing.IsVisible = this.ShowGrid;

            if (_TriDrawing == null && this.ShowSurface)
                this.AddSurfs();
            else if (_TriDrawing != null)
                this._TriDrawing.IsVisible = this.ShowSurface;
        });

        private void ClearVertDrawing()
        {
            if (_PointDrawing != null)
            {
                // The reference is nulled so that UpdateDrawing rebuilds the child, and the id map
                // is cleared so that stale pick names cannot fire events.
                this.RemoveChild(_PointDrawing);
                this._PointDrawing = null;
                this._IdVerts.Clear();
            }
        }

        private void ClearGridDrawing()
        {
            if (_LineDrawing != null)
            {
                this.RemoveChild(_LineDrawing);
                this._LineDrawing = null;
                this._IdGrids.Clear();
            }
        }

        private void ClearSurfDrawing()
        {
            if (_TriDrawing != null)
            {
                this.RemoveChild(_TriDrawing);
                this._TriDrawing = null;
                this._IdSurfs.Clear();
            }
        }

        private void AddVertices()
        {
            this._PointDrawing = new Drawing3<TX, TY, TZ>(_PointSize, 2);
            AddChildToTree(_PointDrawing);
            var i = 0;

            // The index i follows the same row-major order as _Vertices, so pick name i maps to
            // vertex i.
            if (this.EnablePickId)
            {
                for (int y = 0; y < _NumY; y++)
                {
                    for (int x = 0; x < _NumX; x++)
                    {
                        var id = _PointDrawing.Actions.PickNames.Auto(i).Name;
                        _IdVerts.Add(id, new Vert() { P0 = _Vertices[i] });
                        _PointDrawing.AddPoint(Make(i, _VertColors), null, id, true);
                        i++;
                    }
                }
            }
            else
            {
                // Without picking, all points are added in one batch; the loop variable here is a
                // flat vertex index, not a row.
                var points = new Point3<TX, TY, TZ>[_Vertices.Length];
                for (int y = 0; y < _Vertices.Length; y++)
                    points[y] = Make(y, _VertColors);

                this._PointDrawing.AddPoints(points, null, null, true);
            }

        }

        private void AddGrid()
        {
            // Each row has _NumX-1 horizontal edges and each column has _NumY-1 vertical edges.
            // For a 3x2 grid that is 3*1 + 2*2 = 7 lines.
            var simpleLines = _NumX * (_NumY - 1) + _NumY * (_NumX - 1);

            var l0 = new Point3<TX, TY, TZ>[simpleLines];
            var l1 = new Point3<TX, TY, TZ>[simpleLines];

            int c = 0;
            int i = 0;
            for (int y = 0; y < _NumY; y++)
            {
                // The last row has no row below it, so it gets no vertical edges.
                var hasRowBelow = y < _NumY - 1;
                for (int x = 0; x < _NumX; x++)
                {
                    // The last vertex in a row has no right neighbour, so it gets no horizontal
                    // edge.
                    if (x < _NumX - 1) // this is not the end of the row
                    {
                        l0[c] = Make(i, _GridColors);    // left
                        l1[c] = Make(i + 1, _GridColors);  // right
                        c++;
                    }
                    if (hasRowBelow) // this is not the end of the column
                    {
                        l0[c] = Make(i, _GridColors);    // top
                        l1[c] = Make(i + _NumX, _GridColors);  // bottom
                        c++;
                    }
                    i++;
                }
            }

            // The point size is fixed at 8 here; only _LineWidth follows SetLineWidth.
            this._LineDrawing = new Drawing3<TX, TY, TZ>(8, _LineWidth);
            AddChildToTree(_LineDrawing);

            if (this.EnablePickId)
            {
                for (int j = 0; j < l0.Length; j++)
                {
                    // Pick names restart at zero inside this child, independent of the point and
                    // triangle children.
                    var id = _LineDrawing.Actions.PickNames.Auto(j).Name;
                    _IdGrids.Add(id, new GridLine() { P0 = l0[j].Point, P1 = l1[j].Point });
                    _LineDrawing.AddLine(l0[j], l1[j], null, id);
                }
            }
            else
            {
                _LineDrawing.AddLines(l0, l1);
            }


        }

        private void AddSurfs()
        {
            // Each grid cell is split into two triangles. For a 3x2 grid that is 2 * 2 * 1 = 4
            // triangles.
            var simpleNTris = 2 * (_NumX - 1) * (_NumY - 1);
            var s0 = new Point3<TX, TY, TZ>[simpleNTris];
            var s1 = new Point3<TX, TY, TZ>[simpleNTris];
            var s2 = new Point3<TX, TY, TZ>[simpleNTris];
            int t = 0;
            for (int y = 0; y < _NumY - 1; y++)
            {
                for (int x = 0; x < _NumX - 1; x++)
                {
                    int n0 = x + (_NumX) * (y); // index of the square's first vertex
                    int n1 = n0 + _NumX;        // index of the vertex in the next row

                    // First triangle of the cell: top-left, top-right, bottom-left.
                    s0[t] = Make(n0, _SurfColors);
                    s1[t] = Make(n0 + 1, _SurfColors);
                    s2[t] = Make(n1, _SurfColors);
                    t++;

                    // Second triangle: top-right, bottom-right, bottom-left. Together the two
                    // cover the cell along the top-right to bottom-left diagonal.
                    s0[t] = Make(n0 + 1, _SurfColors);
                    s1[t] = Make(n1 + 1, _SurfColors);
                    s2[t] = Make(n1, _SurfColors);
                    t++;
                }
            }

            this._TriDrawing = new Drawing3<TX, TY, TZ>(8, 2);
            AddChildToTree(_TriDrawing);

            if (this.EnablePickId)
            {
                for (int i = 0; i < s0.Length; i++)
                {
                    var id = _TriDrawing.Actions.PickNames.Auto(i).Name;
                    _IdSurfs.Add(id, new SurfTri() { P0 = s0[i].Point, P1 = s1[i].Point, P2 = s2[i].Point });
                    _TriDrawing.AddTri(s0[i], s1[i], s2[i], id);
                }
            }
            else
            {
                _TriDrawing.AddTris(s0, s1, s2);
            }

        }

        /// <summary>
        /// k is a row-major vertex index, and cc must have at least as many entries as _Vertices.
        /// </summary>
        private Point3<TX, TY, TZ> Make(int k, IColor[] cc)
        {
            return new Point3<TX, TY, TZ>(
                this._Vertices[k], cc[k]);
        }

        private void MakePoints(TX[] uniqueX, TY[] uniqueY, TZ[] z, IColor[] colors)
        {
            this._Vertices = new V3<TX, TY, TZ>[z.Length];
            this._VertColors = new IColor[z.Length];
            this._GridColors = new IColor[z.Length];
            this._SurfColors = new IColor[z.Length];
            int i = 0;
            for (int y = 0; y < uniqueY.Length; y++)
            {
                var y0 = uniqueY[y];
                for (int x = 0; x < uniqueX.Length; x++)
                {
                    var x0 = uniqueX[x];
                    // Without explicit colours, each vertex is coloured by its z value, so colour
                    // follows height.
                    var cc = colors != null ? colors[i] : new RealColor(z[i].Value);
                    this._Vertices[i] = new V3<TX, TY, TZ>(x0, y0, z[i]);
                    this._VertColors[i] = cc;
                    this._GridColors[i] = cc;
                    this._SurfColors[i] = cc;
                    i++;
                }
            }
        }

        /// <summary>
        /// This builds an array with one entry per vertex, which is the length that the setters for
        /// colour arrays expect.
        /// </summary>
        private IColor[] Many(IColor c)
        {
            var L = this._Vertices.Length;
            var list = new IColor[L];
            for (int i = 0; i < L; i++)
                list[i] = c;
            return list;
        }

        private void CheckInputs(TX[] uniqueX, TY[] uniqueY, TZ[] z, IColor[] colors = null)
        {
            // z must hold exactly one height per grid point. For example, 3 X values and 4 Y
            // values need 12 z values.
            if (z.Length != uniqueX.Length * uniqueY.Length)
                throw new ArgumentException("Cannot make surface with those points because the wrong number of vertices are specified.");

            if (colors != null && colors.Length != z.Length)
                throw new ArgumentException("The number of colors must be equal to the number of Z values.");

            // uniqueX
            var distinctX = uniqueX.Distinct();
            // Duplicate coordinates are rejected, since a repeated X or Y would place zero-width
            // cells in the grid.
            if (distinctX.Count() != uniqueX.Length)
                throw new ArgumentException("X values must be distinct.");
            var distinctY = uniqueY.Distinct();
            if (distinctY.Count() != uniqueY.Length)
                throw new ArgumentException("Y values must be distinct.");


            // This check runs after the length checks, so empty inputs that pass the product test
            // are rejected here.
            if (uniqueX.Length < 2 || uniqueY.Length < 2)
                throw new ArgumentException("Must have at least 2 elements in both X and Y.");

            var lastX = uniqueX[0];
            for (int i = 1; i < uniqueX.Length; i++)
            {
                var v = uniqueX[i];
                // The comparison is strict, so equal neighbours pass this loop; the distinct
                // checks above already reject them.
                if (v.Value < lastX.Value)
                    throw new Exception("Input unique X must be in ascending order");
                lastX = v;
            }

            var lastY = uniqueY[0];
            for (int i = 1; i < uniqueY.Length; i++)
            {
                var v = uniqueY[i];
                if (v.Value < lastY.Value)
                    throw new Exception("Input unique Y must be in ascending order");
                lastY = v;
            }
        }

        private static void CheckColorInputs(IColor[] c)
        {
            if (c == null)
                throw new Exception("Cannot set colors to null.");
            // A null entry would otherwise reach Point3 and the colour-bounds calculation.
            if (c.Any(i => i == null))
                throw new Exception("All colors must not be null.");
        }

        #endregion

        #region Color Sync

        private void UpdateColorBounds()
        {
            // The range covers all three colour arrays, so a custom grid or surface colour widens
            // the shared colour range.
            this._ColorBounds = Bounds<IColor>.FromValues(this._AllColorValuesForBridge());
            OnColorDataRangeHasUpdated();
        }

        /// <summary>
        /// Generates an enumeration of all values contained within this object to perform bounds analysis.
        /// </summary>
        private IEnumerable<IColor> _AllColorValuesForBridge()
        {
            foreach (var y0 in _VertColors) yield return y0;
            foreach (var x0 in _GridColors) yield return x0;
            foreach (var y0 in _SurfColors) yield return y0;
        }

        #endregion

        #region Private

        private class Vert
        {
            public V3<TX, TY, TZ> P0;
        }

        private class GridLine
        {
            public V3<TX, TY, TZ> P0;
            public V3<TX, TY, TZ> P1;
        }

        private class SurfTri
        {
            public V3<TX, TY, TZ> P0;
            public V3<TX, TY, TZ> P1;
            public V3<TX, TY, TZ> P2;
        }

        /// <summary>
        /// Handlers run through PlatformInjectionFactory.TaskRun, so the events fire asynchronously
        /// rather than on the click path.
        /// </summary>
        void Launch<T>(Action<T> a, T data) => PlatformInjectionFactory.TaskRun(() =>
        {
            if (a != null)
                a(data);
        });

        void Launch<T>(Action<T, T> a, T arg0, T arg1) => PlatformInjectionFactory.TaskRun(() =>
        {
            if (a != null)
                a(arg0, arg1);
        });

        void Launch<T>(Action<T, T, T> a, T arg0, T arg1, T arg2) => PlatformInjectionFactory.TaskRun(() =>
        {
            if (a != null)
                a(arg0, arg1, arg2);
        });
        #endregion
    }


}

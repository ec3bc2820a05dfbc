/*
 * Keeps a CPU-side copy of points, line segments and triangles in three builders and mirrors each
 * kind into its own GPU serializer, converting positions and colors to GL form along the way.
 * Every public mutator takes the same lock. With commit set to false, a mutator only queues a
 * closure, and Commit later replays it with commit left at its default of true. Each line segment
 * is expanded into six vertices so it can be drawn as two triangles. Adds, position updates and
 * removals drop the cached bounds, and DataMinMax rebuilds them on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	// Handles many points where each point can have an individual color
    public class IrregularWorldPrimBuilder<TP, TV> : IDrawingBuilder<TP, TV> where TP : IPoint<TP, TV> where TV : IV<TV>
    {
	    /// <summary>
	    /// There is one serializer per primitive kind; GetSerializers hands all three out in the
	    /// order points, lines, triangles.
	    /// </summary>
	    private IrregularWorldPrimSerializer _PointSerializer;
	    private IrregularWorldPrimSerializer _LineSerializer;
	    private IrregularWorldPrimSerializer _TriSerializer;

	    /// <summary>
	    /// The builders keep the unconverted points, so SetConversionFunctions can rebuild all GL
	    /// data and the update methods can look items up again by name.
	    /// </summary>
	    private PointDrawingBuilder<TP, TV> _Points = new PointDrawingBuilder<TP, TV>();
	    private LineDrawingBuilder<TP, TV> _Lines = new LineDrawingBuilder<TP,TV>();
	    private TriDrawingBuilder<TP, TV> _Tris = new TriDrawingBuilder<TP,TV>();
	    /// <summary>
	    /// Read when vertices are added, so changing it later affects only geometry added
	    /// afterwards.
	    /// </summary>
	    public Stencil Stencil = Stencil.None;

	    /// <summary>
	    /// These are the default point size and full line width, used wherever a per-item size or
	    /// width is null; line widths are later halved into offsets on each side of the segment.
	    /// </summary>
	    public double PointSize;
	    public double LineWidth;

		private Guid _SyncableId;
		/// <summary>
		/// Both must be set through SetConversionFunctions before anything is added, because ToGl
		/// and the update methods call them directly.
		/// </summary>
		private Func<TV, Vector3> _ConvertToGl;
		private Func<IColor, GLColor> _ToGlColors;
		/// <summary>
		/// Holds the cached union of the three builders' bounds; null means DataMinMax must
		/// recompute it.
		/// </summary>
		private PointBounds<TP, TV> _LastBounds;

		/// <summary>
		/// Holds the calls deferred when commit is false. The closures keep the caller's arrays by
		/// reference, so changing an array before Commit changes what gets applied.
		/// </summary>
		private Queue<Action> _PendingActions = new Queue<Action>();
		private object _Baton = new object();

		public IrregularWorldPrimBuilder(Guid syncableId, double pointSize = 5, double lineWidth = 2)
		{
			_SyncableId = syncableId;
			IsVisible = true;

			// For now all of these are tied to the world VAO
			_PointSerializer = new IrregularWorldPrimSerializer(Name.NewName(), PrimType.Points, VaoType.WorldPrim);
			// The line serializer uses triangles because AddLines turns each segment into a quad
			// made of two triangles.
			_LineSerializer = new IrregularWorldPrimSerializer(Name.NewName(), PrimType.Tris, VaoType.WorldPrim);
			_TriSerializer = new IrregularWorldPrimSerializer(Name.NewName(), PrimType.Tris, VaoType.WorldPrim);
			PointSize = pointSize;
			LineWidth = lineWidth;
		}

		/// <summary>
		/// Swaps both converters and rebuilds all GL data. It flattens the stored geometry per
		/// name, clears builders and serializers, then re-adds each name through AddPoints,
		/// AddLines and AddTris so every vertex passes through the new converters. Those nested
		/// calls take _Baton again, which works because a C# lock is reentrant on the same thread.
		/// </summary>
		public void SetConversionFunctions(Func<TV, Vector3> convertToGl, Func<IColor, GLColor> toGlColors)
		{
			Shorthand.Start("SetConversionFunction");
			lock (_Baton)
			{
				_ConvertToGl = convertToGl;
				_ToGlColors = toGlColors;

				// The flattening must happen before the builders are cleared below, since the
				// re-add loops depend on its results.
				var pointsFlattens = _Points.GetPointsFlattened(out var pointSizes);
				var segPoints = _Lines.GetPointsFlattened(out var startWidths, out var endWidths);
				var triPoints = _Tris.GetPointsFlattenedAsTris();

				_PointSerializer.Clear();
				_LineSerializer.Clear();
				_TriSerializer.Clear();

				_Points.Clear();
				_Lines.Clear();
				_Tris.Clear();

				foreach (var kvp in pointsFlattens)
				{
					// Each name's sizes are looked up by the same key in pointSizes, so both
					// dictionaries must share their keys.
					AddPoints(kvp.Value, pointSizes[kvp.Key], kvp.Key);
				}

				foreach (var kvp in segPoints)
				{
					// Splits each name's stored segment pairs back into separate start and end
					// arrays for AddLines.
					AddLines(kvp.Value.Select(i => i.Item1).ToArray(), kvp.Value.Select(i => i.Item2).ToArray(), startWidths[kvp.Key], endWidths[kvp.Key], kvp.Key);
				}

				foreach (var kvp in triPoints)
				{
					AddTris(kvp.Value.Select(i => i.Item1).ToArray(), kvp.Value.Select(i => i.Item2).ToArray(), kvp.Value.Select(i => i.Item3).ToArray(), kvp.Key);
				}
			}
			Shorthand.Stop("SetConversionFunction");
		}

		public void AddPoint(TP item, double? size = null, Name name = null, bool commit = true)
		{
			lock (_Baton)
			{
				// When commit is false, the call is only queued; the replayed call uses the
				// default commit of true, so it actually runs.
				if (!commit)
				{
					_PendingActions.Enqueue(() => AddPoint(item, size, name));
					return;
				}

				ResetBounds();
				// A null size is passed on as a null list rather than as a list holding null.
				_Points.Add(new List<TP> { item }, size == null ? null : new List<double?> { size }, name);
				var glP = ToGl(item);
				var pS = size ?? PointSize;

				var n = new PickId(name);
				_PointSerializer.AddPoint(n, glP, pS, true, Stencil);
			}
		}

		public void AddPoints(TP[] items, double?[] sizes = null, Name name = null, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => AddPoints(items, sizes, name));
					return;
				}

				ResetBounds();

				_Points.Add2(items, sizes, name);
				var n = items.Length;
				Vertex3[] gls = new Vertex3[n];

				for(int i = 0; i < n; i++)
				{
					gls[i] = ToGl(items[i]);
				}

				float[] ptSizes = new float[n];
				float defaultPtSize = (float)PointSize;
				// Sizes fall back to PointSize per entry; for example, with PointSize 5 and sizes
				// {2, null}, ptSizes becomes {2, 5}. A non-null sizes array needs at least as many
				// entries as items.
				if (sizes == null)
				{
					for (int i = 0; i < n; i++)
						ptSizes[i] = defaultPtSize;
				}
				else
				{
					for (int i = 0; i < n; i++)
						ptSizes[i] = sizes[i].HasValue ? (float)sizes[i].Value : defaultPtSize;
				}

				var pn = new PickId(name);
				_PointSerializer.AddPoints(pn, gls, ptSizes, new[] { true }, new[] { Stencil }, null);
			}
		}

		/// <summary>
		/// Gives every segment the same start and end width; a null lineWidth leaves each entry
		/// null, so the other overload falls back on LineWidth.
		/// </summary>
		public void AddLines(TP[] p1, TP[] p2, double? lineWidth = null, Name name = null, bool commit = true)
		{
			var n = p1.Length;
			var w1 = new double?[n];
			var w2 = new double?[n];
			for (int i = 0; i < n; ++i)
			{
				w1[i] = lineWidth;
				w2[i] = lineWidth;
			}
			AddLines(p1, p2, w1, w2, name, commit);
		}

		/// <summary>
		/// Expects p1, p2, w1 and w2 to be indexable up to p1.Length, one entry per segment.
		/// </summary>
		public void AddLines(TP[] p1, TP[] p2, double?[] w1, double?[] w2, Name name = null, bool commit = true)
		{
			Shorthand.Start("AddLines");
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => AddLines(p1, p2, w1, w2, name));
					return;
				}

				ResetBounds();
				_Lines.AddSegments(p1, p2, w1, w2, name);

				var gl1 = p1.Select(i => ToGl(i)).ToArray();
				var gl2 = p2.Select(i => ToGl(i)).ToArray();
				// Each segment needs six vertices, enough for two triangles.
				int totalNum = p1.Length * 6;
				var glP = new Vertex3[totalNum];
				var axis = new Vector3[totalNum];
				float[] offsets = new float[totalNum];

				int count = 0;

				var defaultSW = (float)(LineWidth * 0.5);
				for (int i = 0; i < p1.Length; ++i)
				{
					var sW = w1[i].HasValue ? (float)(w1[i].Value * 0.5) : defaultSW;
					var eW = w2[i].HasValue ? (float)(w2[i].Value * 0.5) : defaultSW;
					// Vertices alternate between the start point at even indices and the end point
					// at odd indices, and each carries the opposite endpoint as its axis. Each
					// also carries a signed half-width offset. For start width 4 and end width 2,
					// the six offsets are -2, 1, 2, 1, 2, -1. UpdateLineColors, the width updates
					// and UpdateLinePositions all depend on this order.
					glP[count] = gl1[i];
					axis[count] = gl2[i].Location;
					offsets[count] = -sW;
					count += 1;

					glP[count] = gl2[i];
					axis[count] = gl1[i].Location;
					offsets[count] = eW;
					count += 1;

					glP[count] = gl1[i];
					axis[count] = gl2[i].Location;
					offsets[count] = sW;
					count += 1;

					glP[count] = gl2[i];
					axis[count] = gl1[i].Location;
					offsets[count] = eW;
					count += 1;

					glP[count] = gl1[i];
					axis[count] = gl2[i].Location;
					offsets[count] = sW;
					count += 1;

					glP[count] = gl2[i];
					axis[count] = gl1[i].Location;
					offsets[count] = -eW;
					count += 1;
				}

				var nn = new PickId(name);
				// Every vertex gets a true flag and the current Stencil value.
				_LineSerializer.AddPoints(nn, glP, offsets, glP.Select(i => true).ToArray(), glP.Select(i => Stencil).ToArray(), axis);
			}
			Shorthand.Stop("AddLines");
		}

		/// <summary>
		/// Combines the converted position and the converted color into a single GL vertex.
		/// </summary>
		private Vertex3 ToGl(TP point)
		{
			try
			{
				var rr = _ConvertToGl(point.Point);
				var f = _ToGlColors(point.Color);
				return new Vertex3(rr, f);
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public void AddTris(TP[] p1, TP[] p2, TP[] p3, Name name = null, bool commit = true)
		{
			lock (_Baton) 
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => AddTris(p1, p2, p3, name));
					return;
				}

				ResetBounds();
				_Tris.AddTriangles(p1, p2, p3, name);

				var n = p1.Length;

				var glP1 = new Vertex3[n];
				var glP2 = new Vertex3[n];
				var glP3 = new Vertex3[n];
				for (int i = 0; i < n; ++i)
				{
					glP1[i] = ToGl(p1[i]);
					glP2[i] = ToGl(p2[i]);
					glP3[i] = ToGl(p3[i]);
				}
								
				// Three vertices per triangle are written in the order p1, p2, p3; the sizes array
				// stays at zero.
				var t = n * 3;
				var verts = new Vertex3[t];
				float[] sizes = new float[t];
				bool[] isWorldSpace = new bool[t];
				Stencil[] stencils = new Stencil[t];
				var iwrld = true;
				var cc = 0;
				for(int i = 0; i < p1.Length; ++i)
				{
					isWorldSpace[cc] = iwrld;
					stencils[cc] = Stencil;
					verts[cc++] = glP1[i];
					isWorldSpace[cc] = iwrld;
					stencils[cc] = Stencil;
					verts[cc++] = glP2[i];
					isWorldSpace[cc] = iwrld;
					stencils[cc] = Stencil;
					verts[cc++] = glP3[i];
				}

				var nn = new PickId(name);
				_TriSerializer.AddPoints(nn, verts, sizes, isWorldSpace, stencils, null);
			}
		}

		public bool IsVisible { get; private set; }

	    public void UpdateVisibility(bool isVisible)
	    {
		    lock (_Baton)
		    {
			    IsVisible = isVisible;
			    _PointSerializer.UpdateVisibility(isVisible);
			    _LineSerializer.UpdateVisibility(isVisible);
			    _TriSerializer.UpdateVisibility(isVisible);
		    }
	    }

		public void UpdateTriColors(Name name, IColor[] c1, IColor[] c2, IColor[] c3, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateTriColors(name, c1, c2, c3));
					return;
				}

				// Colors are read back from the stored triangles after the update rather than
				// taken from c1 to c3. They are written three per triangle in the AddTris order.
				// The count comes from c1.Length, so c1 must not be longer than the name's
				// triangle list.
				_Tris.UpdateTriangleColors(name, c1, c2, c3);
				var vs = _Tris.GetPointsForNameTris(name);
				var n = c1.Length;
				var t = n * 3;
				var j = 0;
				var cs = new GLColor[t];

				for (int i = 0; i < n; ++i)
				{
					cs[j++] = _ToGlColors(vs[i].Item1.Color);
					cs[j++] = _ToGlColors(vs[i].Item2.Color);
					cs[j++] = _ToGlColors(vs[i].Item3.Color);
				}

				_TriSerializer.UpdateColors(name, cs);
			}	
		}

		public void UpdateLineColors(Name name, IColor[] c1, IColor[] c2, bool commit = true)
		{
			Shorthand.Start("UpdateLineColors");
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateLineColors(name, c1, c2));
					return;
				}

				_Lines.UpdateLinesColors(name, c1, c2);
				var vs = _Lines.GetPointsForNameLines(name);
				var n = c1.Length;
				var t = n * 6;
				var j = 0;
				var cs = new GLColor[t];

				for (int i = 0; i < n; ++i)
				{
					var f = _ToGlColors(vs[i].Item1.Color);
					var b = _ToGlColors(vs[i].Item2.Color);
					cs[j++] = f;
					cs[j++] = b;
					cs[j++] = f;
					cs[j++] = b;
					cs[j++] = f;
					cs[j++] = b;
				}

				_LineSerializer.UpdateColors(name, cs);
			}
			Shorthand.Stop("UpdateLineColors");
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

				// The colors for the serializer are rebuilt from the stored points after the
				// update, one per entry of c1.
				_Points.UpdatePointsColors(name, c1);
				var vs = _Points.GetPointsForNamePoints(name);
				var n = c1.Length;
				var j = 0;
				var cs = new GLColor[n];

				for (int i = 0; i < n; ++i)
				{
					cs[j++] = _ToGlColors(vs[i].Color);
				}

				_PointSerializer.UpdateColors(name, cs);
			}
		}

		public void UpdateAllPointSizes(double pointSize, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateAllPointSizes(pointSize));
					return;
				}

				// Sizes go straight to the serializer, with one entry per point that _Points
				// counts for each name.
				var vs = _PointSerializer.AllNames();
				foreach (var name in vs)
				{
					var totalSections = NumberOfPointElements(name);
					var sizes = new double[totalSections];
					for (int i = 0; i < totalSections; ++i)
					{
						sizes[i] = pointSize;
					}

					_PointSerializer.UpdatePointSizes(name, sizes);
				}
			}
		}

		public void UpdateAllLineWidths(double lineWidth, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateAllLineWidths(lineWidth));
					return;
				}

				var vs = _LineSerializer.AllNames();
				foreach (var name in vs)
				{
					DoUpdateLineWidth(name, lineWidth);
				}
			}
		}

		private void DoUpdateLineWidth(Name name, double lineWidth)
		{
			// This uses the sign pattern from AddLines: for width 4, positions 0 and 5 of each
			// group of six get -2, and positions 1 to 4 get 2.
			double aS = lineWidth * .5;
			double a0 = -aS;
			int totalSections = NumberOfLineElements(name);
			double[] widths = new double[totalSections * 6];
			for (int i = 0; i < totalSections * 6; ++i)
			{
				if (i % 6 == 0 || i % 6 == 5)
					widths[i] = a0;
				else
					widths[i] = aS;
			}

			// The builder stores the full width per segment, while the serializer receives the
			// halved offsets.
			_Lines.UpdateLinesWidths(name, Enumerable.Repeat((double?)lineWidth, totalSections).ToArray());
			_LineSerializer.UpdatePointSizes(name, widths);
		}

		public void UpdateLineWidth(Name name, double lineWidth, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateLineWidth(name, lineWidth));
					return;
				}
				// A null name is mapped to the unnamed id first.
				name = PickId.UnNamedIfNull(name);
				DoUpdateLineWidth(name, lineWidth);
			}
		}

		public void UpdateLineWidths(Name name, double?[] lineWidth, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateLineWidths(name, lineWidth));
					return;
				}
				name = PickId.UnNamedIfNull(name);
				DoUpdateLineWidths(name, lineWidth);
			}
		}

		/// <summary>
		/// lineWidths needs at least one entry per segment of the name, and null entries fall back
		/// on LineWidth. For example, with LineWidth 2 and widths {null, 6}, the first segment gets
		/// ±1 and the second gets ±3.
		/// </summary>
		private void DoUpdateLineWidths(Name name, double?[] lineWidths)
		{
			var totalSections = NumberOfLineElements(name);
			var widths = new double[totalSections * 6];
			for (int i = 0; i < totalSections; ++i)
			{
				var ii = 6 * i;
				var lw = lineWidths[i];
				var aS = (lw ?? LineWidth) * .5;
				var a0 = -aS;
				widths[ii++] = a0;
				widths[ii++] = aS;
				widths[ii++] = aS;
				widths[ii++] = aS;
				widths[ii++] = aS;
				widths[ii++] = a0;
			}

			_Lines.UpdateLinesWidths(name, lineWidths);
			_LineSerializer.UpdatePointSizes(name, widths);
		}

		public void UpdateTriPositions(Name name, TV[] v1, TV[] v2, TV[] v3, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateTriPositions(name, v1, v2, v3));
					return;
				}

				ResetBounds();
				// Positions are read back from the stored triangles after the update and converted
				// three per triangle in the AddTris order.
				_Tris.UpdateTrianglePositions(name, v1, v2, v3);
				var vs = _Tris.GetPointsForNameTris(name);
				var n = v1.Length;
				var t = n * 3;
				var j = 0;
				var cs = new Vector3[t];

				for (int i = 0; i < n; ++i)
				{
					cs[j++] = _ConvertToGl(vs[i].Item1.Point);
					cs[j++] = _ConvertToGl(vs[i].Item2.Point);
					cs[j++] = _ConvertToGl(vs[i].Item3.Point);
				}

				_TriSerializer.UpdatePositions(name, cs);
			}
		}

		public void UpdateLinePositions(Name name, TV[] v1, TV[] v2, bool commit = true)
		{
			Shorthand.Start("UpdateLinePositions");
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdateLinePositions(name, v1, v2));
					return;
				}

				ResetBounds();
				_Lines.UpdateLinesPositions(name, v1, v2);
				// Endpoints are re-read for every segment stored under the name, while the vertex
				// count below comes from v1.
				var segments = _Lines.GetPointsForNameLines(name);
				var n1 = segments.Length;
				var vv1 = new Vector3[n1];
				var vv2 = new Vector3[n1];
				for (int i = 0; i < n1; ++i)
				{
					vv1[i] = _ConvertToGl(segments[i].Item1.Point);
					vv2[i] = _ConvertToGl(segments[i].Item2.Point);
				}

				// linePos only supplies the count of 6 vertices per segment passed to the
				// serializer.
				var num = v1.Length * 6;

				var linePos = new Vector3d[num];

				// i / 6 picks the segment, and even or odd picks the endpoint as in AddLines. For
				// example, index 7 belongs to segment 1, sits at its end point, and its axis is
				// the segment's start point.
				Func<int, Vector3> posFunc = i => {
					var j = i / 6;
					if (i % 2 == 0)
						return vv1[j];
					else
						return vv2[j];
				};
				Func<int, Vector3> axisFunc = i => {
					var j = i / 6;
					if (i % 2 == 0)
						return vv2[j];
					else
						return vv1[j];
				};

				// No offset function is passed, so only positions and axes are supplied here.
				Func<int, float> offFunc = null;
				_LineSerializer.UpdatePositions(name, linePos.Length, posFunc, axisFunc, offFunc);
			}
			Shorthand.Stop("UpdateLinePositions");
		}

		public void UpdatePointPositions(Name name, TV[] v1, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => UpdatePointPositions(name, v1));
					return;
				}

				ResetBounds();

				// Positions are read back from the stored points after the update and converted
				// one per entry of v1.
				_Points.UpdatePointsPositions(name, v1);
				var vs = _Points.GetPointsForNamePoints(name);
				var n = v1.Length;
				var j = 0;
				var cs = new Vector3[n];

				for (int i = 0; i < n; ++i)
				{
					cs[j++] = _ConvertToGl(vs[i].Point);
				}

				_PointSerializer.UpdatePositions(name, cs);
			}
		}

		/// <summary>
		/// This count sizes the per-name arrays in UpdateAllPointSizes.
		/// </summary>
		public int NumberOfPointElements(Name name)
		{
			return _Points.NumPointsWithName(name);
		}

		/// <summary>
		/// The width updates multiply this count by six to cover each segment's vertices.
		/// </summary>
		public int NumberOfLineElements(Name name)
		{
			return _Lines.NumLinesWithName(name);
		}

		public void Clear(Name name = null, bool commit = true)
		{
			Shorthand.Start("Clear");
			lock (_Baton)
			{
				// A name removes just that item and null clears everything; the bounds are reset
				// immediately even when the removal itself is deferred.
				if (name != null)
					RemoveItem(name, commit);
				else
					ClearAll(commit);
				
				ResetBounds();
			}
			Shorthand.Stop("Clear");
		}

		public void RemoveItem(Name name, bool commit = true)
		{
			lock (_Baton)
			{
				if (!commit)
				{
					_PendingActions.Enqueue(() => RemoveItem(name));
					return;
				}

				ResetBounds();
				// Both the stored builder data and the serializer data for the name are removed,
				// keeping the two sides in step.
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
					// This queues Clear with no name, which runs ClearAll with commit true when
					// replayed.
					_PendingActions.Enqueue(() => Clear());
					return;
				}

				ResetBounds();
				_Points.Clear();
				_Lines.Clear();
				_Tris.Clear();
				_PointSerializer.Clear();
				_LineSerializer.Clear();
				_TriSerializer.Clear();
			}
		}

		/// <summary>
		/// Drains the queue in first-in, first-out order while holding the lock; the replayed calls
		/// re-enter the lock on the same thread.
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
		/// Counts only stored point primitives; line and triangle vertices are not included.
		/// </summary>
		public int TotalPointCount()
		{
			return _Points.TotalNumPoints();
		}

		private void ResetBounds()
		{
			_LastBounds = null;
		}

		/// <summary>
		/// Returns the cached bounds when present and otherwise unions the bounds of the three
		/// builders. Color and width updates don't reset this cache, while adds, position updates
		/// and removals do.
		/// </summary>
		public PointBounds<TP, TV> DataMinMax()
		{
			if (_LastBounds != null)
				return _LastBounds;

			var r = new PointBounds<TP, TV>[] {_Points.MinMax(), _Lines.MinMax(), _Tris.MinMax()}.Union();
			_LastBounds = r;
			return r;
		}

		/// <summary>
		/// A new list is built on each call.
		/// </summary>
		public List<IVaoSerializer> GetSerializers()
		{
			return new List<IVaoSerializer>() { _PointSerializer, _LineSerializer, _TriSerializer };
		}

		/// <summary>
		/// Returns the number of triangles stored under the name.
		/// </summary>
		public int NumberOfTriElements(Name name)
		{
			return _Tris.NumTrisWithName(name);
		}
    }
}

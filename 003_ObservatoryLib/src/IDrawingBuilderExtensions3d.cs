/*
 * Turns separate x, y and z coordinates, or arrays of them, plus colors given as IColor, double or
 * Color, into Point3 values, and forwards them to the matching method of a 3D IDrawingBuilder.
 * Double and Color values are wrapped in RealColor or converted with ToObsColor or ToObsColors,
 * and when one color is given it is shared by all points of the shape. Array input flows through
 * MakeVectors, which pairs entries by index, then through MakePoints, which attaches one color per
 * point. AddSurface instead splits a grid of heights into two triangles per cell and passes three
 * parallel corner arrays to the builder. Name and commit are passed through unchanged in every
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
	/// <summary>
	/// Each method extends builders whose point type is Point3 and whose vector type is V3 over the
	/// same TX, TY and TZ, so those type arguments are inferred from the builder together with the
	/// coordinate arguments.
	/// </summary>
	public static class IDrawingBuilderExtensions3d
	{
		/// <summary>
		/// Builds one Point3 from the three coordinates and its color and hands it to the builder's
		/// own AddPoint; the nullable size is passed on as given.
		/// </summary>
		public static void AddPoint<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x, TY y, TZ z, IColor c, double? size, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddPoint(new Point3<TX, TY, TZ>(x, y, z, c), size, name, commit);
		}

		/// <summary>
		/// A double color is wrapped in a RealColor so that the IColor overload does the work.
		/// </summary>
		public static void AddPoint<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x, TY y, TZ z, double c, double? size, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPoint(b, x, y, z, new RealColor(c), size, name, commit);
		}

		/// <summary>
		/// Takes the same path as the double overload, with the Color wrapped in a RealColor.
		/// </summary>
		public static void AddPoint<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x, TY y, TZ z, Color c, double? size, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPoint(b, x, y, z, new RealColor(c), size, name, commit);
		}

		/// <summary>
		/// Each index i becomes one point at (x[i], y[i], z[i]), and all of them share c; sizes is
		/// forwarded untouched and is null by default.
		/// </summary>
		public static void AddPoints<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor c, double?[] sizes = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddPoints(MakePoints(MakeVectors(x, y, z), c), sizes, name, commit);
		}

		public static void AddPoints<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double c, double?[] sizes = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPoints(b, x, y, z, new RealColor(c), sizes, name, commit);
		}

		public static void AddPoints<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color c, double?[] sizes = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPoints(b, x, y, z, new RealColor(c), sizes, name, commit);
		}

		/// <summary>
		/// Here c[i] colors point i, so c needs at least x.Length entries; a shorter array throws
		/// IndexOutOfRangeException inside MakePoints.
		/// </summary>
		public static void AddPoints<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor[] c, double?[] sizes = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddPoints(MakePoints(MakeVectors(x, y, z), c), sizes, name, commit);
		}

		/// <summary>
		/// The Color array is converted with ToObsColors and handed to another AddPoints overload,
		/// so the converted array must also hold one color per point.
		/// </summary>
		public static void AddPoints<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color[] c, double?[] sizes = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPoints(b, x, y, z, c.ToObsColors(), sizes, name, commit);
		}

		/// <summary>
		/// The double array goes through ToObsColors in the same way as the Color array.
		/// </summary>
		public static void AddPoints<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double[] c, double?[] sizes = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPoints(b, x, y, z, c.ToObsColors(), sizes, name, commit);
		}

		/// <summary>
		/// Each end of the segment gets its own color: c1 at (x1, y1, z1) and c2 at (x2, y2, z2).
		/// Both ends are built from a V3 and passed to the builder's AddLine.
		/// </summary>
		public static void AddLine<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, IColor c1, IColor c2, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLine(new Point3<TX, TY, TZ>(new V3<TX, TY, TZ>(x1, y1, z1), c1), new Point3<TX, TY, TZ>(new V3<TX, TY, TZ>(x2, y2, z2), c2), width, name, commit);
		}

		/// <summary>
		/// Each double is wrapped in its own RealColor before the call reaches the two-color IColor
		/// overload.
		/// </summary>
		public static void AddLine<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, double c1, double c2, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLine(b, x1, y1, z1, x2, y2, z2, new RealColor(c1), new RealColor(c2), width, name, commit);
		}

		public static void AddLine<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, Color c1, Color c2, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLine(b, x1, y1, z1, x2, y2, z2, new RealColor(c1), new RealColor(c2), width, name, commit);
		}

		/// <summary>
		/// The single-color overloads pass the same color for both ends, so the call is the same as
		/// one with c1 = c2 = c.
		/// </summary>
		public static void AddLine<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, IColor c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLine(b, x1, y1, z1, x2, y2, z2, c, c, width, name, commit);
		}

		/// <summary>
		/// In this overload name comes before width, unlike its siblings, so positional callers
		/// must pass them in that order; the call then goes through the two-double overload.
		/// </summary>
		public static void AddLine<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, double c, Name name = null, double? width = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLine(b, x1, y1, z1, x2, y2, z2, c, c, width, name, commit);
		}

		public static void AddLine<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, Color c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLine(b, x1, y1, z1, x2, y2, z2, c, c, width, name, commit);
		}

		/// <summary>
		/// Builds one point per index, with c[i] as its color, and passes the ordered array to the
		/// builder's AddLinesConnected, so the order of x, y and z is the order of the vertices.
		/// </summary>
		public static void AddLinesConnected<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor[] c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLinesConnected(MakePoints(MakeVectors(x, y, z), c), width, name, commit);
		}

		public static void AddLinesConnected<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double[] c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			// Each double becomes its own RealColor by index before the points are made, which
			// keeps the colors aligned with the coordinates.
			b.AddLinesConnected(MakePoints(MakeVectors(x, y, z), c.Select(i => new RealColor(i)).ToArray()), width, name, commit);
		}

		public static void AddLinesConnected<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color[] c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLinesConnected(MakePoints(MakeVectors(x, y, z), c.Select(i => new RealColor(i)).ToArray()), width, name, commit);
		}

		/// <summary>
		/// All vertices share c, because MakePoints fills a color array of the vertex count with
		/// this one reference.
		/// </summary>
		public static void AddLinesConnected<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLinesConnected(MakePoints(MakeVectors(x, y, z), c), width, name, commit);
		}

		public static void AddLinesConnected<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLinesConnected(b, x, y, z, new RealColor(c), width, name, commit);
		}

		public static void AddLinesConnected<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLinesConnected(b, x, y, z, new RealColor(c), width, name, commit);
		}

		/// <summary>
		/// Points are built the same way as in AddLinesConnected; only the builder method differs,
		/// AddLineLoop here.
		/// </summary>
		public static void AddLineLoop<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor[] c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLineLoop(MakePoints(MakeVectors(x, y, z), c), width, name, commit);
		}

		public static void AddLineLoop<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double[] c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLineLoop(MakePoints(MakeVectors(x, y, z), c.Select(i => new RealColor(i)).ToArray()), width, name, commit);
		}

		public static void AddLineLoop<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color[] c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLineLoop(MakePoints(MakeVectors(x, y, z), c.Select(i => new RealColor(i)).ToArray()), width, name, commit);
		}

		public static void AddLineLoop<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			b.AddLineLoop(MakePoints(MakeVectors(x, y, z), c), width, name, commit);
		}

		public static void AddLineLoop<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLineLoop(b, x, y, z, new RealColor(c), width, name, commit);
		}

		public static void AddLineLoop<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color c, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddLineLoop(b, x, y, z, new RealColor(c), width, name, commit);
		}

		public static void AddPointsAndLines<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, double c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			// The double is converted with ToObsColor here, rather than wrapped in RealColor as in
			// the other scalar overloads.
			AddPointsAndLines(b, x, y, z, c.ToObsColor(), pSize, width, name, commit);
		}

		public static void AddPointsAndLines<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, Color c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			AddPointsAndLines(b, x, y, z, c.ToObsColor(), pSize, width, name, commit);
		}

		/// <summary>
		/// Draws the same vertices twice, first as points and then as a connected line through
		/// them, and both calls use the same name and commit.
		/// </summary>
		public static void AddPointsAndLines<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor c, double? pSize = null, double? width = null, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			// With pSize set, x.ToSizes builds the size array from x and that one value; without
			// pSize, sizes stays null and AddPoints forwards null.
			double?[] sizes = pSize.HasValue ? x.ToSizes(pSize.Value) : null;
			AddPoints(b, x, y, z, c, sizes, name, commit);
			AddLinesConnected(b, x, y, z, c, width, name, commit);
		}

		/// <summary>
		/// Builds the three corners as Point3 values, each with its own color, and passes them to
		/// the builder's AddTri.
		/// </summary>
		public static void AddTri<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, IColor c1, IColor c2, IColor c3, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			b.AddTri(new Point3<TX, TY, TZ>(x1, y1, z1, c1), new Point3<TX, TY, TZ>(x2, y2, z2, c2), new Point3<TX, TY, TZ>(x3, y3, z3, c3), name, commit);
		}

		public static void AddTri<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, double c1, double c2, double c3, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddTri(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, new RealColor(c1), new RealColor(c2), new RealColor(c3), name, commit);
		}

		public static void AddTri<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, Color c1, Color c2, Color c3, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddTri(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, new RealColor(c1), new RealColor(c2), new RealColor(c3), name, commit);
		}

		public static void AddTri<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, IColor c, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddTri(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, c, c, c, name, commit);
		}

		public static void AddTri<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, double c, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddTri(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, c, c, c, name, commit);
		}

		public static void AddTri<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, Color c, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddTri(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, c, c, c, name, commit);
		}

		/// <summary>
		/// All points share c; the flat point array goes to the builder's AddTris, so x, y and z
		/// must list the corners in the order that method reads them.
		/// </summary>
		public static void AddTris<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor c, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			var p = MakePoints(x, y, z, c);
			b.AddTris(p, name, commit);
		}

		public static void AddTris<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor[] c, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			// Triplicate, given the point count, replaces c before MakePoints reads one entry per
			// point, so its result must hold at least x.Length colors.
			c = c.Triplicate(x.Length);
			var points = MakePoints(x, y, z, c);
			b.AddTris(points, name, commit);
		}

		/// <summary>
		/// Works like AddTri, with four corners, each with its own color, passed to the builder's
		/// AddQuad.
		/// </summary>
		public static void AddQuad<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, TX x4, TY y4, TZ z4, IColor c1, IColor c2, IColor c3, IColor c4, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			b.AddQuad(new Point3<TX, TY, TZ>(x1, y1, z1, c1), new Point3<TX, TY, TZ>(x2, y2, z2, c2), new Point3<TX, TY, TZ>(x3, y3, z3, c3), new Point3<TX, TY, TZ>(x4, y4, z4, c4), name, commit);
		}

		public static void AddQuad<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, TX x4, TY y4, TZ z4, double c1, double c2, double c3, double c4, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddQuad(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);
		}

		public static void AddQuad<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, TX x4, TY y4, TZ z4, Color c1, Color c2, Color c3, Color c4, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddQuad(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, new RealColor(c1), new RealColor(c2), new RealColor(c3), new RealColor(c4), name, commit);
		}

		public static void AddQuad<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, TX x4, TY y4, TZ z4, IColor c, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddQuad(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, c, c, c, c, name, commit);
		}

		public static void AddQuad<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, TX x4, TY y4, TZ z4, double c, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddQuad(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, c, c, c, c, name, commit);
		}

		public static void AddQuad<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX x1, TY y1, TZ z1, TX x2, TY y2, TZ z2, TX x3, TY y3, TZ z3, TX x4, TY y4, TZ z4, Color c, Name name = null, bool commit = true)
				where TX : IReal<TX>
				where TY : IReal<TY>
				where TZ : IReal<TZ>
		{
			AddQuad(b, x1, y1, z1, x2, y2, z2, x3, y3, z3, x4, y4, z4, c, c, c, c, name, commit);
		}

		/// <summary>
		/// All points share c and are passed as one flat array to the builder's AddQuads.
		/// </summary>
		public static void AddQuads<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor c, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			var p = MakePoints(x, y, z, c);
			b.AddQuads(p, name, commit);
		}

		public static void AddQuads<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] x, TY[] y, TZ[] z, IColor[] c, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			// As in AddTris, Quadplicate's result replaces c and must hold at least x.Length
			// colors for MakePoints.
			c = c.Quadplicate(x.Length);
			var points = MakePoints(x, y, z, c);
			b.AddQuads(points, name, commit);
		}

		public static void AddSurface<TX, TY, TZ>(this IDrawingBuilder<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> b, TX[] xvals, TY[] yvals, TZ[] zgrid, IColor[] cGrid, Name name = null, bool commit = true)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			// Example: 3 x values and 2 y values need 6 heights. The index is xi + yi *
			// xvals.Length, so x runs fastest: entries 0 to 2 are the row at yvals[0], and entries
			// 3 to 5 are the row at yvals[1]. cGrid is not checked here but is read at the same
			// indices, so it needs at least as many entries.
			if (zgrid.Length != xvals.Length * yvals.Length)
				throw new Exception("Z grid must be " + xvals.Length.ToString() + "*" + yvals.Length.ToString() + " = " + (xvals.Length * yvals.Length).ToString() + " elements long, in x-major order.");
			var vertices = new List<Point3<TX, TY, TZ>>();
			var triA = new List<Point3<TX, TY, TZ>>();
			var triB = new List<Point3<TX, TY, TZ>>();
			// Both loops stop one short because each cell uses its neighbours one step up in x and
			// in y; with fewer than two x or y values no cell is made and the builder gets empty
			// arrays.
			for (int yi = 0; yi < yvals.Length - 1; yi++)
			{
				for (int xi = 0; xi < xvals.Length - 1; xi++)
				{
					// op is the cell's lowest corner, and x, nextY and diagonal are its neighbours
					// along x, along y and across. With 3 x values, the cell xi=1, yi=0 gives
					// op=1, x=2, nextY=4 and diagonal=5.
					var op = xi + yi * xvals.Length;
					var x = op + 1;
					var nextY = op + xvals.Length;
					var diagonal = nextY + 1;
					// The corners sit at (xi, yi), (xi+1, yi), (xi, yi+1) and (xi+1, yi+1), and
					// each takes its height and color from the same grid index.
					var v1 = new Point3<TX, TY, TZ>(xvals[xi], yvals[yi], zgrid[op], cGrid[op]);
					var v2 = new Point3<TX, TY, TZ>(xvals[xi + 1], yvals[yi], zgrid[x], cGrid[x]);
					var v3 = new Point3<TX, TY, TZ>(xvals[xi], yvals[yi + 1], zgrid[nextY], cGrid[nextY]);
					var v4 = new Point3<TX, TY, TZ>(xvals[xi + 1], yvals[yi + 1], zgrid[diagonal], cGrid[diagonal]);
					// The three lists are filled in step, two entries per cell each. Entry i of
					// vertices, triA and triB together make one triangle, so all three must stay
					// the same length and in the same order.
					vertices.Add(v1);
					vertices.Add(v1);
					// Triangle one is (v1, v2, v4) and triangle two is (v1, v4, v3). They share
					// the v1 to v4 diagonal and turn the same way in the x-y plane, so their
					// facing is the same across the grid.
					triA.Add(v2);
					triA.Add(v4);
					triB.Add(v4);
					triB.Add(v3);
				}
			}
			// The builder receives 2 * (xvals.Length - 1) * (yvals.Length - 1) triangles; for the
			// 3-by-2 example that is 4.
			b.AddTris(vertices.ToArray(), triA.ToArray(), triB.ToArray(), name, commit);
		}

		/// <summary>
		/// Fills a color array of the vertex count with the same c reference and reuses the
		/// per-point overload; an empty vertex array gives an empty result.
		/// </summary>
		private static Point3<TX, TY, TZ>[] MakePoints<TX, TY, TZ>(V3<TX, TY, TZ>[] xy, IColor c)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			var cArr = new IColor[xy.Length];
			for (int i = 0; i < xy.Length; i++)
			{
				cArr[i] = c;
			}
			return MakePoints(xy, cArr);
		}

		/// <summary>
		/// Pairs vertex i with c[i]. The length comes from xyz, so extra colors are ignored and too
		/// few colors throw.
		/// </summary>
		private static Point3<TX, TY, TZ>[] MakePoints<TX, TY, TZ>(V3<TX, TY, TZ>[] xyz, IColor[] c)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			var o = new Point3<TX, TY, TZ>[xyz.Length];
			for (int i = 0; i < xyz.Length; i++)
			{
				o[i] = new Point3<TX, TY, TZ>(xyz[i], c[i]);
			}
			return o;
		}

		/// <summary>
		/// These two helpers build the vectors with MakeVectors first, then attach the colors with
		/// the overloads above.
		/// </summary>
		private static Point3<TX, TY, TZ>[] MakePoints<TX, TY, TZ>(TX[] x, TY[] y, TZ[] z, IColor c)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			return MakePoints(MakeVectors(x, y, z), c);
		}

		private static Point3<TX, TY, TZ>[] MakePoints<TX, TY, TZ>(TX[] x, TY[] y, TZ[] z, IColor[] c)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			return MakePoints(MakeVectors(x, y, z), c);
		}

		/// <summary>
		/// The count comes from x, and a y array of a different length throws; z is read at the
		/// same indices, so it needs at least x.Length entries.
		/// </summary>
		private static V3<TX, TY, TZ>[] MakeVectors<TX, TY, TZ>(TX[] x, TY[] y, TZ[] z)
			where TX : IReal<TX>
			where TY : IReal<TY>
			where TZ : IReal<TZ>
		{
			if (x.Length != y.Length)
				throw new Exception("Could not make points because X and Y are not the same length.");
			var ret = new V3<TX, TY, TZ>[x.Length];
			for (int i = 0; i < x.Length; i++)
				ret[i] = new V3<TX, TY, TZ>(x[i], y[i], z[i]);
			return ret;
		}
	}
}

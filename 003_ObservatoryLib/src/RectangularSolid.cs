/*
 * An axis-aligned box fixed at construction as a centre and side lengths, with Min, Max and eight
 * corners computed once. Corner i takes Max on X when bit value 4 is set, on Y for 2 and on Z for
 * 1; the static edge lists and face index lists are written in those corner indices, so they apply
 * to every instance. The class also converts the box between coordinate systems, projects it onto
 * two axes or onto the screen, and writes and reads it as six doubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BytePackage;

namespace ObservatoryLib
{
    public class RectangularSolid
    {
        public readonly Vector3d Center;
        public readonly Vector3d SideLengths;
        public readonly Vector3d Min;
        public readonly Vector3d Max;
        /// <summary>
        /// Index = 4*x + 2*y + z, with 0 meaning Min and 1 meaning Max on each axis; for example,
        /// index 5 is (Max.X, Min.Y, Max.Z).
        /// </summary>
        public readonly Vector3d[] CornersNamed;
        /// <summary>
        /// Pairs that differ only in the X bit (4): the four edges parallel to X.
        /// </summary>
        private static List<LineElements> XEdgePairs = new List<LineElements>() { new LineElements(0, 4), new LineElements(1, 5), new LineElements(2, 6), new LineElements(3, 7) };
        /// <summary>
        /// Pairs that differ only in the Y bit (2): the edges parallel to Y.
        /// </summary>
        private static List<LineElements> YEdgePairs = new List<LineElements>() { new LineElements(0, 2), new LineElements(1, 3), new LineElements(4, 6), new LineElements(5, 7) };
        /// <summary>
        /// Pairs that differ only in the Z bit (1): the edges parallel to Z.
        /// </summary>
        private static List<LineElements> ZEdgePairs = new List<LineElements>() { new LineElements(0, 1), new LineElements(2, 3), new LineElements(4, 5), new LineElements(6, 7) };
        //X FACES 0 1 3 2, 4 5 7 6
        //Y FACES 0 1 5 4, 2 3 7 6
        //Z FACES 1 5 7 3, 0 4 6 2

        public RectangularSolid(Vector3d center, Vector3d sideLengths)
        {
            this.Center = center;
            this.SideLengths = sideLengths;
            Min = Center - (0.5 * SideLengths);
            Max = Center + (0.5 * SideLengths);

            CornersNamed = new Vector3d[] { new Vector3d(Min.X, Min.Y, Min.Z), new Vector3d(Min.X, Min.Y, Max.Z),
                    new Vector3d(Min.X, Max.Y, Min.Z), new Vector3d(Min.X, Max.Y, Max.Z),
                    new Vector3d(Max.X, Min.Y, Min.Z), new Vector3d(Max.X, Min.Y, Max.Z),
                    new Vector3d(Max.X, Max.Y, Min.Z), new Vector3d(Max.X, Max.Y, Max.Z) };
        }

        /// <summary>
        /// True when other has the same centre and side lengths; false for null.
        /// </summary>
        public bool IsEqual(RectangularSolid other)
        {
            return other != null && Center == other.Center && SideLengths == other.SideLengths;
        }

        public static RectangularSolid UnitCube()
        {
            return FromMinMax(new Vector3d(0, 0, 0), new Vector3d(1, 1, 1));
        }

        /// <summary>
        /// Same centre and size conversion as RectangularArea.FromMinMax; a max below min on an
        /// axis gives a negative side length.
        /// </summary>
        public static RectangularSolid FromMinMax(Vector3d min, Vector3d max)
        {
            Vector3d center = (min + max) / 2;
            Vector3d difference = (max - min);
            return new RectangularSolid(center, difference);
        }

        public static RectangularSolid FromBounds(D3Set<Bounds<Real>> bounds)
        {
            var min = new Vector3d(bounds.X.MinValue.Value, bounds.Y.MinValue.Value, bounds.Z.MinValue.Value);
            var max = new Vector3d(bounds.X.MaxValue.Value, bounds.Y.MaxValue.Value, bounds.Z.MaxValue.Value);
            return FromMinMax(min, max);
        }

        /// <summary>
        /// Projects the corners in CornersNamed order, so the result's indices match the edge and
        /// face lists.
        /// </summary>
        public Vector2d[] ScreenCorners(CameraState camera)
        {
            return CornersNamed.Select(i => camera.Project(i)).ToArray();
        }

        /// <summary>
        /// For X and Y the first face lies at the axis minimum and the second at its maximum, while
        /// Z lists the Max.Z face first; each face walks its corners in cyclic order. Any other
        /// axis value throws.
        /// </summary>
        public static List<List<int>> FaceIndices(D3 axis)
        {
            switch (axis)
            {
                case D3.X:
                    return new List<List<int>> { new List<int> { 0, 1, 3, 2 }, new List<int> { 4, 5, 7, 6 } };
                case D3.Y:
                    return new List<List<int>> { new List<int> { 0, 1, 5, 4 }, new List<int> { 2, 3, 7, 6 } };
                case D3.Z:
                    return new List<List<int>> { new List<int> { 1, 5, 7, 3 }, new List<int> { 0, 4, 6, 2 } };
                default:
                    throw new Exception("impossible faceindices because axis = " + axis.ToString());
            }
        }

        /// <summary>
        /// Twelve edges in a new list: the four X pairs, then the Y pairs, then the Z pairs.
        /// </summary>
        public List<LineElements> AllEdges()
        {
            return XEdgePairs.Concat(YEdgePairs).Concat(ZEdgePairs).ToList();
        }

        /// <summary>
        /// Returns the shared static lists themselves, so a caller that changes the result changes
        /// it for every later call.
        /// </summary>
        public static List<LineElements> EdgePairs(D3 axis)
        {
            if (axis == D3.X)
                return XEdgePairs;
            else if (axis == D3.Y)
                return YEdgePairs;
            else if (axis == D3.Z)
                return ZEdgePairs;
            else
                throw new ArgumentException("Axis not allowed here.");
        }

        /// <summary>
        /// Moves v along axis by distance toward the centre side: down from above the centre, and
        /// up when the component is at or below it. Example: centre x 0, v.x 2 and distance 0.5
        /// give 1.5.
        /// </summary>
        public Vector3d MoveIntoCube(Vector3d v, D3 axis, double distance)
        {
            var comp = v.GetComponent(axis);
            var dis = distance * (comp > Center.GetComponent(axis) ? -1 : 1);
            return v.SetComponent(axis, comp + dis);
        }

        /// <summary>
        /// Only Min and Max are converted and the box is rebuilt from them; a conversion that
        /// reverses an axis leaves a negative side length on it.
        /// </summary>
        public RectangularSolid ConvertToGL(IConverter3d conversion)
        {
            var min = conversion.ToGlCoords(Min);
            var max = conversion.ToGlCoords(Max);
            return RectangularSolid.FromMinMax(min, max);
        }

        public RectangularSolid ConvertToData(IConverter3d conversion)
        {
            var min = conversion.ToDataCoords(Min);
            var max = conversion.ToDataCoords(Max);
            return RectangularSolid.FromMinMax(min, max);
        }

        /// <summary>
        /// Picks the right and up components of the centre and side lengths to form the 2D area.
        /// </summary>
        public RectangularArea ToArea(D3 right, D3 up)
        {
            return new RectangularArea(Center.GetComponents(right, up), SideLengths.GetComponents(right, up));
        }

        public override string ToString()
        {
            return "\n [" + Min.ToShortString() + "]->[" + Max.ToShortString() + "]";
        }

        /// <summary>
        /// Order: centre X, Y, Z, then side lengths X, Y, Z; FromBytes reads the same order.
        /// </summary>
        public BytePack Serialize()
        {
            var pack = new BytePack();
            pack.AddDouble(Center.X);
            pack.AddDouble(Center.Y);
            pack.AddDouble(Center.Z);
            pack.AddDouble(SideLengths.X);
            pack.AddDouble(SideLengths.Y);
            pack.AddDouble(SideLengths.Z);
            return pack;
        }

        public static RectangularSolid FromBytes(BytePack pack)
        {
            // C# evaluates arguments left to right, so the three ReadDouble calls fill X, Y and Z
            // in the order they were written.
            var center = new Vector3d(pack.ReadDouble(), pack.ReadDouble(), pack.ReadDouble());
            var len = new Vector3d(pack.ReadDouble(), pack.ReadDouble(), pack.ReadDouble());
            return new RectangularSolid(center, len);
        }
    }
}

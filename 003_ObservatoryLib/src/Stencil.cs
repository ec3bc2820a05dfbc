/*
 * An axis-aligned clip rectangle stored as floats, with a flag that tells hand-set stencils apart
 * from default ones. None (all -1) means no clipping, and Zero means nothing may be drawn. Combine
 * intersects two stencils and treats both of these as special cases. Serialize writes MinX, MinY,
 * MaxX and MaxY as doubles and then the flag, and FromBytes reads them back in that order.
 */
using System;
using BytePackage;

namespace ObservatoryLib
{
    public struct Stencil
    {
        public readonly float MinX;
        public readonly float MinY;
        public readonly float MaxX;
        public readonly float MaxY;
        public static readonly Stencil None = new Stencil(-1, -1, -1, -1);
        public static readonly Stencil Zero = new Stencil(0, 0, 0, 0);
        /// <summary>
        /// The constructor sets this true, so default(Stencil) leaves it false; Equals and
        /// GetHashCode ignore it.
        /// </summary>
        public bool IsManMade;

        public BytePack Serialize()
        {
            var p = new BytePack();
            p.AddDouble(MinX);
            p.AddDouble(MinY);
            p.AddDouble(MaxX);
            p.AddDouble(MaxY);
            p.AddBool(IsManMade);
            return p;
        }

        public static Stencil FromBytes(BytePack pack)
        {
            var x0 = pack.ReadDouble();
            var y0 = pack.ReadDouble();
            var x1 = pack.ReadDouble();
            var y1 = pack.ReadDouble();
            var md = pack.ReadBool();
            // The constructor takes minX, maxX, minY, maxY, so the values are passed in that order
            // rather than in the order they were read.
            return new Stencil(x0, x1, y0, y1) { IsManMade = md };
        }

        public Stencil(double minX, double maxX, double minY, double maxY)
        {
            MinX = (float)minX;
            MaxX = (float)maxX;
            MinY = (float)minY;
            MaxY = (float)maxY;
            IsManMade = true;
        }
        public static Stencil? Auto(Stencil? s)
        {
            // Both null and not-hand-set stencils become null, so default(Stencil) counts as no
            // stencil.
            if (s == null || !s.Value.IsManMade) return null;
            return s;
        }

        public float[] Components()
        {
            return new float[] { MinX, MaxX, MinY, MaxY };
        }


        /// <summary>
        /// Performs an intersection of the two given stencils
        /// </summary>
        /// <param name="a">The first stencil</param>
        /// <param name="b">The second stencil</param>
        /// <returns>The intersection of the two stencils</returns>
        public static Stencil Combine(Stencil a, Stencil b)
        {
            if (a.Equals(None)) return b; // if one is "None" -> the stencil all ready covers the area to be written over 
            if (b.Equals(None)) return a;

            // Example: a = X(0,10) Y(0,10) and b = X(5,20) Y(-5,3) give X(5,10) Y(0,3); bounds
            // that only touch count as no overlap and give Zero.
            var iMinX = (float)Math.Max(a.MinX, b.MinX);
            var iMaxX = (float)Math.Min(a.MaxX, b.MaxX);
            var iMinY = (float)Math.Max(a.MinY, b.MinY);
            var iMaxY = (float)Math.Min(a.MaxY, b.MaxY);

            if (iMinX >= iMaxX || iMinY >= iMaxY) return Zero; // if the intervals do not overlap then return no render zone 

            return new Stencil(iMinX, iMaxX, iMinY, iMaxY);
        }


        public override bool Equals(object obj)
        {
            if (obj is Stencil == false) return false;
            Stencil other = (Stencil)obj;
            if (other.MinX != MinX) return false;
            if (other.MinY != MinY) return false;
            if (other.MaxX != MaxX) return false;
            if (other.MaxY != MaxY) return false;
            return true;
        }

        public override int GetHashCode()
        {
            int hashCode = 31;
            return (((17 * hashCode + MinX.GetHashCode()) * hashCode + MinY.GetHashCode()) * hashCode + MaxX.GetHashCode()) * hashCode + MaxY.GetHashCode();
        }


        public override string ToString()
        {
            return "X: (" + MinX + "," + MaxX + ") Y: (" + MinY + "," + MaxY + ")";
        }
    }
}

/*
 * Polygon with a vertex list and a Tesselate call returning polygons.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public interface IPolygon<TVector> where TVector : IV<TVector>
    {
        List<IPolygon<TVector>> Tesselate();
        List<TVector> Vertices { get; }
    }
}

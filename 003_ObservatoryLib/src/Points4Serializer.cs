/*
 * Builds a four-vertex point primitive whose vertices share one pick id and one point size, with
 * no stencil.
 */
using System.Collections.Generic;


namespace ObservatoryLib
{
    public class Points4Serializer : RegularScreenPrimSerializer
    {
        /// <summary>
        /// The pick id is repeated once per vertex to fill the base class's per-point list.
        /// </summary>
        public Points4Serializer(
            Name id,
            double pointSize,
            Vertex2 p1, Vertex2 p2, Vertex2 p3, Vertex2 p4,
            PickId click)
            : base(
                  id,
                  PrimType.Points,
                  new List<Vertex2> { p1, p2, p3, p4 },
                  new List<PickId> { click, click, click, click },
                  pointSize,
                  Stencil.None)
        {

        }
    }
}

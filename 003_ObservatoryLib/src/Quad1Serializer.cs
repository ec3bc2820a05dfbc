/*
 * Builds a four-vertex triangle primitive that shares one pick id and one stencil, with point size
 * zero and visibility defaulting to true.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class Quad1Serializer : RegularScreenPrimSerializer
    {
        /// <summary>
        /// The click id is repeated for each vertex because the base class takes one per point.
        /// </summary>
        public Quad1Serializer(Name id, Vertex2 p1, Vertex2 p2, Vertex2 p3, Vertex2 p4, PickId click, Stencil stencil, bool isVisible = true)
            : base(
                  id,
                  PrimType.Tris,
                  new List<Vertex2> { p1, p2, p3, p4 },
                  new List<PickId> { click, click, click, click },
                  0.0,
                  stencil,
                  isVisible)
        {

        }
    }
}

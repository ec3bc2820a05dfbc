/*
 * Draws Quad1Serializer items from the shared buffer as triangles, splitting each four-vertex quad
 * by the pattern 0,1,2,0,2,3 into triangles 0-1-2 and 0-2-3. Only drawing all items together is
 * supported.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class SharedQuad1Serializer : SharedItemSerializer<Quad1Serializer>
    {
        private const PrimType _Type = PrimType.Tris;
        private const uint NumVerts = 4;
        private static readonly int[] BufferStrides = new int[] { 8, 16, 12, 4, 4, 16, 8};
        private static readonly List<uint> ElementPattern = new List<uint> { 0, 1, 2, 0, 2, 3 };
        private GlConditions _Conditions;
        private VaoRenderInstructions _Instructions;

        public SharedQuad1Serializer(): base(ElementPattern, NumVerts, BufferStrides)
        {
        }

        protected override void RenderAllItems(IRenderer renderer)
        {
            if (_Conditions == null)
            {
                // Built on the first draw, keeping the renderer's colour-map texture id from that
                // moment.
                _Conditions = new GlConditions(false, true, renderer.ColorMapTextureId);
                _Instructions = new VaoRenderInstructions(PrimType.Tris);
            }
            renderer.RenderVao(_Vao, _Conditions, _Instructions);
        }

        protected override void RenderSingleItem(Name id, IRenderer renderer)
        {
            // RenderItem and RenderItemsByOwner throw for this type.
            throw new NotSupportedException();
        }
    }
}

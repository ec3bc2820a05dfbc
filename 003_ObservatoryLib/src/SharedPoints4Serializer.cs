/*
 * Draws Points4Serializer items from the shared buffer as points, four vertices per item with
 * element pattern 0, 1, 2, 3. Items can be drawn all at once or one at a time.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class SharedPoints4Serializer : SharedItemSerializer<Points4Serializer>
    {
        private const PrimType _Type = PrimType.Points;
        private const uint NumVertices = 4;
        private static readonly int[] BufferStrides = new int[] { 8, 16, 12, 4, 4, 16, 8 };
        private static readonly List<uint> ElementPattern = new List<uint> { 0, 1, 2, 3 };
        private GlConditions _Conditions;
        private VaoRenderInstructions _Instructions;

        public SharedPoints4Serializer(): base(ElementPattern, NumVertices, BufferStrides)
        {
        }

        protected override void RenderAllItems(IRenderer renderer)
        {
            // Conditions for drawing everything are built once and keep the colour-map texture id
            // the renderer had on that first call.
            if (_Conditions == null)
            {
                _Conditions = new GlConditions(true, true, renderer.ColorMapTextureId);
                _Instructions = new VaoRenderInstructions(PrimType.Points);
            }
            renderer.RenderVao(_Vao, _Conditions, _Instructions);
        }

        protected override void RenderSingleItem(Name id, IRenderer renderer)
        {
            // Single-item draws build new conditions each time. They limit the draw to one slot
            // made from the item's buffer index and its four vertices.
            var cond = new GlConditions(true, true, renderer.ColorMapTextureId);
            var inst = new VaoRenderInstructions(PrimType.Points);
            inst.Slots = new Slot[] { new Slot(GetIndexOfItem(id), (int)NumVertices) };
            renderer.RenderVao(_Vao, cond, inst);
        }
    }
}

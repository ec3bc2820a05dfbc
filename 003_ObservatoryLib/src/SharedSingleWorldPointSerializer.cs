/*
 * Draws SingleWorldPointSerializer items as points, one vertex and one element per item.
 * Single-item drawing is not supported.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class SharedSingleWorldPointSerializer : SharedItemSerializer<SingleWorldPointSerializer>
    {
        private const PrimType _Type = PrimType.Points;
        public bool DepthTest;
        private GlConditions _Conditions;
        private VaoRenderInstructions _Instructions;

        /// <summary>
        /// The seven strides match the float counts of the arrays
        /// SingleWorldPointSerializer.GetArray returns for indices 0 to 6.
        /// </summary>
        public SharedSingleWorldPointSerializer(bool depthTest):base(
            new List<uint> { 0 },
            1,
            3, 4, 3, 1, 1, 4, 3)
        {
            DepthTest = depthTest;
        }

        protected override void RenderAllItems(IRenderer renderer)
        {
            if (_Conditions == null)
            {
                // DepthTest is read only here, on the first draw, so changing it later does not
                // affect the cached conditions.
                _Conditions = new GlConditions(DepthTest, true, renderer.ColorMapTextureId);
                _Instructions = new VaoRenderInstructions(PrimType.Points);
            }
            renderer.RenderVao(_Vao, _Conditions, _Instructions);
        }

        protected override void RenderSingleItem(Name id, IRenderer renderer)
        {
            throw new NotSupportedException();
        }

        public Name Id = Name.NewName();
    }
}

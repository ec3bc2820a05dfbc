/*
 * Renders every character held in the shared vertex array with the bitmap source's texture,
 * drawing each four-vertex quad as two triangles. Drawing a single item is not supported.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class SharedCharSerializer : SharedItemSerializer<CharSerializer>
    {
        public CharBitmapSource Source;
        private GlConditions _Conditions;
        private VaoRenderInstructions _Instructions;

        public SharedCharSerializer(CharBitmapSource source):base(
            new List<uint> { 0, 1, 2, 0, 2, 3 },
            4,
            8, 8, 8, 16, 16, 4, 12, 16)
        {
            // A null source is refused here because RenderAllItems reads Source on every call.
            if (source == null)
            {
                throw new Exception();
            }
            Source = source;
        }

        protected override void RenderAllItems(IRenderer renderer)
        {
            // Nothing is drawn until the bitmap source is initialised. The render conditions are
            // built on the first draw after that, so they keep the Source.TextureId of that
            // moment.
            if (!Source.IsInitialized)
            {
                return;
            }
            if (_Conditions == null)
            {
                _Conditions = new GlConditions(false, true, Source.TextureId);
                _Instructions = new VaoRenderInstructions(PrimType.Tris);
            }
            renderer.RenderVao(_Vao, _Conditions, _Instructions);
        }

        protected override void RenderSingleItem(Name id, IRenderer renderer)
        {
            // RenderItem and RenderItemsByOwner therefore throw for this type.
            throw new NotSupportedException();
        }
    }
}

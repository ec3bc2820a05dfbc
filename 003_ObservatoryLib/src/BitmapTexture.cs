/*
 * Draws a bitmap as textured quads, either in world space or in screen space. Init uploads the
 * image through the renderer once it reports IsLoaded, then builds one GlConditions per space plus
 * a reusable instruction object. Both render methods initialize lazily, turn each quad index into
 * a six-element slot, and hand the VAO to the renderer. All of this runs under the inherited
 * _Baton lock, because the instruction slots are shared and overwritten on every call.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;


namespace ObservatoryLib
{
    public class BitmapTexture : RenderTexture
    {
        
        /// <summary>
        /// Both use the same texture id and differ only in their first flag: true for world drawing
        /// and false for screen drawing. They are null until Init succeeds.
        /// </summary>
        GlConditions _CondWorld, _CondScreen;
        /// <summary>
        /// Shared by both render paths. Its Slots array is replaced on each call, so it must only
        /// be touched while _Baton is held.
        /// </summary>
        VaoRenderInstructions _Instructions;
        public Bitmap Image { get; protected set; }
        public bool AllowInterp { get; private set; }

        public override int Width { get { return Image.Width; } }

        public override int Height { get { return Image.Height; } }

        public BitmapTexture(Bitmap image, bool allowInterp)
        {
            Image = image;
            AllowInterp = allowInterp;
        }

        public override void Init(IRenderer renderer)
        {
            // RenderAt calls this while already holding _Baton, and Monitor locks are reentrant.
            // If the image is not loaded yet, nothing is set, Initialized stays false, and the
            // next render call tries again.
            lock(_Baton)
            if (Image.IsLoaded)
            {
                TextureId = renderer.BufferBitmapImage(Image, AllowInterp);
                RenderingSupportsNPOT = renderer.Control.GLChannel.SupportsNPOT;
                _CondWorld = new GlConditions(true, true, new[] { TextureId });
                _CondScreen = new GlConditions(false, true, new[] { TextureId });
                _Instructions = new VaoRenderInstructions(PrimType.Tris);
                Initialized = true;
            }
        }

        public override void RenderAt(Vao vao, IRenderer renderer, int index = 0)
        {
            RenderAt(vao, renderer, index.Lone());
        }

        public override void RenderAt(Vao vao, IRenderer renderer, List<int> indices)
        {
            lock (_Baton)
            {
                ObsLogger.RenderLogger.Info("renderat image loaded?" + Image.IsLoaded + "(" + Image.Name + ")");
                if (!Initialized)
                    Init(renderer);
                
                // The image is still not loaded, so this frame draws nothing instead of rendering
                // with a missing texture.
                if (!Initialized)
                    return;

                // Each quad index selects six consecutive elements, which make two triangles. For
                // example, index 3 becomes Slot(18, 6).
                var slots = new List<Slot>();
                foreach (var index in indices)
                    slots.Add(new Slot(index*6, 6));
                
                _Instructions.Slots = slots.ToArray();
                renderer.RenderVao(vao, _CondWorld, _Instructions);
            }
        }

        /// <summary>
        /// Works like RenderAt but draws with _CondScreen, so the same quads are drawn with the
        /// screen-space conditions.
        /// </summary>
        public void RenderScreen(Vao vao, IRenderer renderer, List<int> indices)
        {
            lock (_Baton)
            {
                if (!Initialized)
                    Init(renderer);

                if (!Initialized)
                    return;

                var slots = new List<Slot>();
                foreach (var index in indices)
                    slots.Add(new Slot(index * 6, 6));

                _Instructions.Slots = slots.ToArray();
                renderer.RenderVao(vao, _CondScreen, _Instructions);
            }
        }

    }
}

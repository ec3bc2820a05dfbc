/*
 * Texture with an Init step and RenderAt for one or several vertex array indices. It also exposes
 * size, id and NPOT support.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public interface IRenderTexture
    {
        void RenderAt(Vao vao, IRenderer renderer, int index);

        void RenderAt(Vao vao, IRenderer renderer, List<int> indices);

        bool RenderingSupportsNPOT { get; }

        int Width { get; }
        int Height { get; }

        ObsTextureId TextureId { get; }

        void Init(IRenderer renderer);
    }
}

/*
 * Common GL state and texture calls shared by IGL and IGLImmediate: clearing, masks, capability
 * toggles, scissor, viewport, point and line sizes, texture setup, and reading pixels or depth
 * back.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public interface IGLCore
    {
        /// <summary>
        /// Takes any number of flags, so color and depth can be cleared in one call.
        /// </summary>
        void Clear(params ClearBufferEnum[] flags);
        void ClearColor(Color color);
        void ColorMask(bool r, bool g, bool b, bool a);
        void Enable(EnableEnum flag);
        void Disable(EnableEnum flag);
        void Scissor(int x, int y, int width, int height);
        
        void PointSize(double value);
        void LineWidth(double value);

        ObsTextureId GenTexture();
        void BindTexture2d(ObsTextureId textureId);
        void TexMinFilter2d(bool linear);
        void TexMagFilter2d(bool linear);
        void BufferImageData(Bitmap image);
        void GenerateMipmap();
        float ReadDepth(int x, int y);
        Color ReadPixel(int x, int y);
        Bitmap ReadPixels(int x, int y, int w, int h);
        void Viewport(int x, int y, int width, int height);
        void SetBlendFunctions();
    }
}

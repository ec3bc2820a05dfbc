/*
 * Declares the rendering back end that draws through a GL control. It is bound with
 * SetAndInitControl and reset each frame, optionally for click picking. It is fed vertex array
 * objects and textures, and read back for depth, pick ids or bitmaps. GPU objects come back as Vao
 * handles or ids and are released through the Delete methods or FreeGpuResources.
 */
using ObservatoryLib.Drawing;


namespace ObservatoryLib;

public interface IRenderer
{
    void Finish();

    void SetActiveSubPlot(Name name, Color? clear = null);

    object GlobalLock { get; }

    IGLControl Control { get; }

    void SetAndInitControl(IGLControl control);

    void ResetForNewFrame(bool clickPick);

    void SwapBuffers();

    void ToggleDepthTest(bool enable);

    Vao CreateVao(VaoType type);

    void BufferVao(Vao vao, float[][] data, uint[] elements);

    void RenderVao(Vao vao, GlConditions conditions, VaoRenderInstructions instructions);

    ObsTextureId BufferBitmapImage(Bitmap image, bool allowInterp);

    ObsTextureId BufferFloatImage(FloatImageSpec image);

    ObsTextureId ColorMapTextureId { get; }

    void BufferColorMap(ColorMap map, Interval minMaxB);

    float ReadDepthAtPixel(int x, int y);

    PickId ReadPixel(int x, int y);

    Bitmap ReadPixels();

    Bitmap ReadPixels(int x, int y, int width, int height);

    void UpdateVantageState(CameraState camera, ConversionParameters c);

    void DeleteBuffer(ObsBufferId id);

    void DeleteVertexArray(int id);

    void DeleteTexture(ObsTextureId id);

    void FreeGpuResources(bool deleteAll = false);
}

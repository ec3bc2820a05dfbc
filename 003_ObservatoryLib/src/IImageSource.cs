/*
 * Image backed by a render texture, with size and color bounds, that may follow a color converter.
 */
namespace ObservatoryLib
{
    public interface IImageSource
    {
        IRenderTexture Texture { get; }

        ColorBounds ColorBounds { get; }

        bool RespondsToColorScale { get; }

        void SetColorConversion(IColorConverter converter);

        double Width { get; }
        double Height { get; }
    }
}

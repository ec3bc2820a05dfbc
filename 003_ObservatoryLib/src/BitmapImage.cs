/*
 * Wraps a bitmap, loaded from a file or given directly, as an image source backed by a
 * BitmapTexture; its size comes from Source, and it reports no color bounds.
 */
namespace ObservatoryLib;
using ObservatoryLib.Drawing;
using static ObservatoryLib.PlatformInjectionFactory;

public class BitmapImage : ImageSource
{
  public static BitmapImage FromFile(string filename) { return new BitmapImage(ObservatoryLib.Drawing.Bitmap.FromFile(filename)); }
  public BitmapImage(BitmapTexture texture)
    :base(texture) { }
  /// <summary>
  /// allowInterp is passed unchanged to the new BitmapTexture.
  /// </summary>
  public BitmapImage(Bitmap bitmap, bool allowInterp = true)
    :base(new BitmapTexture(bitmap, allowInterp)) { }
  public override double Width => Source.Width;
  public override double Height => Source.Height;
  public override ColorBounds ColorBounds => null;

  // External images don't care about plot bounds or color maps.
  public override void UpdateForColorChange(Bounds<Real> bounds, ColorMap map) { }
}

namespace ObservatoryLib.Drawing;

/// <summary>
/// Creates bitmaps from bytes and reads pixels back as RGBA or grayscale byte arrays.
/// </summary>
public interface IBitmapFactory
{
    Bitmap Create(byte[] bytes);

    /// <summary>
    /// May not be implemented efficiently; do not use on serial basis.
    /// </summary>
    Color GetPixel(Bitmap bmp, int x, int y);

    byte[] GetRgbaPixels(Bitmap bmp);

    byte[] GetGrayscalePixels(Bitmap bmp);

    void Save(Bitmap bmp, string filename);
}

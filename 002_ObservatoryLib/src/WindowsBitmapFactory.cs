using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ObservatoryLib.Extensions;

// ReSharper disable InconsistentNaming

namespace ObservatoryLib {
  /// <summary>
  /// Creates and converts Bitmaps for various functions
  /// </summary>
  public class WindowsBitmapFactory : Drawing.IBitmapFactory {
    /// <summary>
    /// Converts an image to grayscale doubles after reading it
    /// </summary>
    /// <param name="filename">the filename of an image</param>
    public static DataImage ReadRgbaImageToGrayscale(string filename) {
      var im = Image.FromFile(filename) as Bitmap;
      
      // The RGB split assumes three bytes per pixel in the raw buffer that was read.
      var doubles = (from i in AverageRgbToGray(GetPackedRgbPixels(im))
        select (double) i).ToArray();
      return new DataImage(doubles, im.Width, im.Height);
    }

    private static byte[] GetPackedRgbPixels(System.Drawing.Bitmap bmp) {
      var w = bmp.Width;
      var h = bmp.Height;
      var bmd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly,
        PixelFormat.Format24bppRgb);
      var packed = new byte[w * 3 * h];
      for (var y = 0; y < h; ++y) {
        Marshal.Copy(IntPtr.Add(bmd.Scan0, y * bmd.Stride), packed, y * w * 3, w * 3);
      }
      bmp.UnlockBits(bmd);
      return packed;
    }
    
    /// <summary>
    /// Converts an image to grayscale doubles after reading it
    /// </summary>
    /// <param name="filename"></param>
    public static DataImage ReadGrayscaleImage(string filename) {
      var im = Image.FromFile(filename) as Bitmap;
      
      var doubles = (from i in GetGrayscalePixels(im)
        select (double) i).ToArray();
      return new DataImage(doubles, im.Width, im.Height);
    }

    /// <summary>
    /// Split an array of bytes that represent rgb values into groups.
    /// Then add that value by groups, then divide by three, and return
    /// an array of a grayscale image
    /// </summary>
    /// <param name="rgb">The bytes to generate the image from</param>
    public static byte[] AverageRgbToGray(byte[] rgb) {
      SeparateRgb(rgb, out var r, out var g, out var b);
      return GrayScale(r, g, b);
    }

    /// <summary>
    /// Separates comingled rgb bytes into channels by taking every third byte
    /// from the starting point 0, 1, or 2.
    /// </summary>
    public static void SeparateRgb(byte[] bytes, out byte[] r, out byte[] g,
      out byte[] b) {
      // Any trailing bytes that do not form a full triple are dropped. For example, 10 bytes give
      // 3 pixels and the last byte is ignored.
      var len = bytes.Length / 3;
      r = new byte[len];
      g = new byte[len];
      b = new byte[len];
      for (var i = 0; i < len; ++i) {
        r[i] = bytes[3 * i];
        g[i] = bytes[3 * i + 1];
        b[i] = bytes[3 * i + 2];
      }
    }

    /// <summary>
    /// Averages r, g, and b channels into a single channel
    /// </summary>
    public static byte[] GrayScale(byte[] r, byte[] g, byte[] b) {
      // The length is taken from r alone, so g and b must be at least as long.
      var len = r.Length;
      var arr = new byte[len];
      for (var i = 0; i < len; ++i) {
        // The sum is computed as an int, so it cannot overflow a byte. The largest case, 255 * 3 =
        // 765, divides back to 255.
        arr[i] = (byte) ((r[i] + g[i] + b[i]) / 3);
      }

      return arr;
    }

    /// <summary>
    /// Reads the bytes out of a bitmap, assuming that all three
    /// channels are the same or lossless graph color scale.
    /// </summary>
    public static byte[] GetGrayscalePixels(System.Drawing.Bitmap bmp) {
      var w = bmp.Width;
      var h = bmp.Height;
      var bmd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly,
        PixelFormat.Format24bppRgb);
      // Stride * h covers the whole locked buffer, including any padding at the end of each row.
      var pNum = bmd.Stride * h;
      var arr = new byte[pNum];
      Marshal.Copy(bmd.Scan0, arr, 0, pNum);
      // The pixels were already copied into a managed array, so unlocking here leaves the array
      // usable.
      bmp.UnlockBits(bmd);
      var len = w * h;
      var grayscale = new byte[len];
      for (var i = 0; i < len; ++i) {
        // Only the first byte of each three-byte group is kept. In a 24bpp layout that is the blue
        // channel, which equals the gray level when all channels match.
        grayscale[i] = arr[(i / w) * bmd.Stride + 3 * (i % w)];
      }

      return grayscale;
    }

    /// <summary>
    /// Saves a grayscale image as double array
    /// </summary>
    /// <param name="im">the _image to save</param>
    /// <param name="file">the path to save to</param>
    /// <param name="scale">whether or not to scale the values from
    /// their current range; otherwise, they are clamped</param>
    public static void SaveImage(DataImage im, string file, bool scale) {
      // With scale set, the image's values are stretched across the byte range; otherwise they are
      // clamped into it.
      var bitmap = CreateGrayscaleBitmap(scale ? im.ScaledBytes() : im.ClampedBytes(), im.Width, im.Height);
      bitmap.Save(file);
    }

    /// <summary>
    /// Creates a grayscale bitmap from a provided set of pixels
    /// </summary>
    public static System.Drawing.Bitmap CreateGrayscaleBitmap(byte[] bytes, int width,
      int height) {
      // Each gray byte is repeated three times to fill one 24bpp pixel. For example, 4 gray bytes
      // become 12 bytes.
      var coming = new byte[bytes.Length * 3];
      var bcount = 0;
      for (var i = 0; i < bytes.Length; ++i) {
        coming[bcount++] = bytes[i];
        coming[bcount++] = bytes[i];
        coming[bcount++] = bytes[i];
      }

      var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
      var bmd = bmp.LockBits(new Rectangle(0, 0, width, height),
        ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
      for (var y = 0; y < height; ++y) {
        Marshal.Copy(coming, y * width * 3, IntPtr.Add(bmd.Scan0, y * bmd.Stride), width * 3);
      }
      bmp.UnlockBits(bmd);
      return bmp;
    }

    public static byte[] GetRgbaPixels(System.Drawing.Bitmap bmp) {
      var w = bmp.Width;
      var h = bmp.Height;
      var bmd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly,
        bmp.PixelFormat);
      var stride = bmd.Stride;
      var pNum = stride * h;
      var arr = new byte[pNum];
      Marshal.Copy(bmd.Scan0, arr, 0, pNum);
      bmp.UnlockBits(bmd);

      return arr;
    }

    /// <summary>
    /// Creates a color bitmap from a provided set of pixels
    /// </summary>
    public static System.Drawing.Bitmap CreateRgbBitmap(byte[] bytes, int width,
      int height) {
      var bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
      var bmd = bmp.LockBits(new Rectangle(0, 0, width, height),
        ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
      Marshal.Copy(bytes, 0, bmd.Scan0, bytes.Length);
      bmp.UnlockBits(bmd);
      return bmp;
    }

    /// <inheritdoc />
    public Drawing.Bitmap Create(FloatImageSpec im, Func<float, Drawing.Color> getColor) {
      // Each texel holds four floats, so Stride / 4 gives the width in pixels. For example, a
      // Stride of 400 gives w = 100, and 40000 values give 10000 texels, so h = 10000 / 100 = 100
      // rows.
      var w = im.Stride / 4;
      var h = im.Values.Length / 4 / w;
      // This constructor uses GDI+'s default 32bpp ARGB format, which matches the four bytes per
      // pixel written below.
      var bmp = new Bitmap(w, h);
      var bmd = bmp.LockBits(new Rectangle(0, 0, w, h),
        ImageLockMode.WriteOnly, bmp.PixelFormat);
      var pNum = bmd.Stride * h;
      var arr = new byte[pNum];
      for (var i = 0; i < im.Values.Length / 4; ++i) {
        var ix = 4 * i;
        var value = TexColorNumeric(im.Values, i, getColor);
        // A 32bpp ARGB bitmap stores each pixel in memory as B, G, R, A, so the channels are
        // written in that order.
        arr[ix++] = value.B;
        arr[ix++] = value.G;
        arr[ix++] = value.R;
        arr[ix++] = value.A;
      }

      Marshal.Copy(arr, 0, bmd.Scan0, pNum);
      bmp.UnlockBits(bmd);
      return new Drawing.Bitmap(bmp, w, h, true);
    }

    /// <summary>
    /// Calculates a numeric value from an RGB value and maps it to a color
    /// </summary>
    private static System.Drawing.Color TexColorNumeric(float[] data, int ordinal,
      Func<float, Drawing.Color> getColor) {
      var ix = 4 * ordinal;
      // Only the first three floats of each texel feed the value; the fourth float is not read.
      var val = GlTexColor.Value(data[ix], data[ix + 1], data[ix + 2]);
      // The caller's color is converted to a System.Drawing color so that its byte channels can be
      // copied into the locked buffer.
      return getColor((float) val).ToSystem();
    }

    /// <inheritdoc/>
    public Drawing.Bitmap Create(byte[] bytes) {
      // The bitmap is decoded from an in-memory stream of encoded image bytes.
      var bmp = new Bitmap(new MemoryStream(bytes));
      return new Drawing.Bitmap(bmp, bmp.Width, bmp.Height, true);
    }

    /// <inheritdoc />
    public Drawing.Color GetPixel(Drawing.Bitmap bmp, int x, int y) {
      // This expects the wrapped object to be a System.Drawing.Bitmap.
      return ((System.Drawing.Bitmap) bmp.InnerObject).GetPixel(x, y).ToObs();
    }

    /// <inheritdoc />
    public byte[] GetRgbaPixels(Drawing.Bitmap bmp) {
      return GetRgbaPixels(bmp.InnerObject as System.Drawing.Bitmap);
    }

    /// <inheritdoc />
    public byte[] GetGrayscalePixels(Drawing.Bitmap bmp) {
      return GetGrayscalePixels(bmp.InnerObject as System.Drawing.Bitmap);
    }

    /// <inheritdoc />
    public void Save(Drawing.Bitmap bmp, string filename) {
      ((System.Drawing.Bitmap)bmp.InnerObject).Save(filename);
    }

  }
}

using System.IO;
using System;

namespace ObservatoryLib.Drawing
{
    /// <summary>
    /// Wraps the actual Bitmap represented by the object InnerObject.
    ///
    /// Note that the ObservatoryCore drawing functions should never require that one of these be loaded.
    /// The calling code will need to handle loading the Bitmap before calling drawing functions.
    ///
    /// If IsLoaded == true indicates that the asynchronous load from file has completed.
    ///
    /// When held by a tile, all drawing will operate on the tile's copy of the bitmap, and the original's
    /// load status won't matter.
    /// </summary>
    public class Bitmap
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsLoaded { get; private set; }

        public string Name;
        public object InnerObject;

        /// <summary>
        /// The flag is set before the event is queued. Loaded is read only when the task runs, so
        /// which handlers fire depends on that timing. Check IsLoaded as well.
        /// </summary>
        public void SetIsLoaded()
        {
            IsLoaded = true;
            PlatformInjectionFactory.TaskRun(() => Loaded?.Invoke());
        }
        public event Action Loaded;

        /// <summary>
        /// Reads the whole file into memory. The platform bitmap factory does the decoding.
        /// </summary>
        public static Bitmap FromFile(string filename) =>
            FromBytes(File.ReadAllBytes(filename));

        public static Bitmap FromBytes(byte[] bytes) =>
            PlatformInjectionFactory.GetBitmapFactory().Create(bytes);

        /// <summary>
        /// Passing isLoaded true marks the bitmap ready without raising Loaded.
        /// </summary>
        public Bitmap(object innerObject, int width, int height, bool isLoaded)
        {
            InnerObject = innerObject;
            Width = width;
            Height = height;
            IsLoaded = isLoaded;
        }

        public byte[] GetRgbaPixels() =>
            PlatformInjectionFactory.GetBitmapFactory().GetRgbaPixels(this);

        public byte[] GetGrayscalePixels() =>
            PlatformInjectionFactory.GetBitmapFactory().GetGrayscalePixels(this);

        public Color GetPixel(int x, int y) =>
            PlatformInjectionFactory.GetBitmapFactory().GetPixel(this, x, y);

        public void Save(string filename) =>
            PlatformInjectionFactory.GetBitmapFactory().Save(this, filename);
    }
}

using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// The built-in images, shipped as PNG resources embedded in this assembly (LogicalNames in
    /// ObservatoryLib.csproj). ObsResourceType.All is the 1024x1024 glyph atlas that
    /// CharBitmapSource cuts up with the table of ObsResources.LoadCharIndices(): black glyphs on
    /// opaque white, each in its cell. The icons of every other type have no art yet, so one small
    /// blank transparent image stands in for all of them.
    /// </summary>
    public static class ObsResourcesData
    {
        private const string _CharAtlasName = "ObservatoryLib.Resources.CharAtlas.png";
        private const string _BlankName = "ObservatoryLib.Resources.Blank.png";

        /// <summary>
        /// Decodes the image through the platform's bitmap factory (Bitmap.FromBytes), so the
        /// platform must have been initialized. Every call gives a new Bitmap.
        /// </summary>
        public static Bitmap LoadImage(ObsResourceType type)
        {
            var name = type == ObsResourceType.All ? _CharAtlasName : _BlankName;
            return Bitmap.FromBytes(new ObsResourceLoader().GetResourceByName(name));
        }
    }
}

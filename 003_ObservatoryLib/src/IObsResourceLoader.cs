/*
 * Fetches resources as bytes by name, lists names, or loads bitmaps by type.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public interface IObsResourceLoader
    {
        byte[] GetResourceByName(string name);

        string[] GetAvailableResourceNames();

        Bitmap LoadResource(ObsResourceType type);
    }
}

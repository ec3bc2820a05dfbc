/*
 * Maps 3D data to scaled or GL coordinates, and GL coordinates back to data.
 */
namespace ObservatoryLib
{
    public interface IConverter3d
    {
        Vector3d ToScaledCoords(Vector3d data);

        Vector3 ToScaledCoordsF(Vector3d data);

        Vector3d ToGlCoords(Vector3d data);

        Vector3d ToDataCoords(Vector3d gl);
    }
}

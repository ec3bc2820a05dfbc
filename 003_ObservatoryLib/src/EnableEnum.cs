/*
 * Capabilities passed to IGLCore.Enable and Disable. NONE is the zero value.
 */
namespace ObservatoryLib
{
    public enum EnableEnum { NONE, DepthTest, MultiSample, PointSmooth, Blend, Texture2d, ProgramPointSize, PointSprite }
}

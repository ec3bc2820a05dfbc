/*
 * Buffers to clear. IGLCore.Clear accepts several of these at once.
 */
namespace ObservatoryLib
{
    public enum ClearBufferEnum { Color, Depth }
}

/*
 * Renderer limits to query, such as the maximum texture size and the point size ranges.
 */
namespace ObservatoryLib;

public enum ParamNameEnum
{
    MaxRenderBufferSize,

    MaxViewportDims,

    MaxVertexAttribs,

    MaxTextureSize,

    PointSizeRange,

    AliasedPointSizeRange
}

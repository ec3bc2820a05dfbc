/*
 * Kinds of vertex array object: world or screen primitives and images, value images, characters,
 * and a multi-sampler.
 */
namespace ObservatoryLib;

public enum VaoType
{
    WorldPrim,

    WorldImage,

    WorldValueImage,

    ScreenPrim,

    ScreenImage,

    Char,

    MultiSampler
}

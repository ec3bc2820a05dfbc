/*
 * Primitive kinds a vertex array draws: Points, Lines, Tris or TriFan.
 */
namespace ObservatoryLib;

public enum PrimType
{
    Points,

    Lines,

    Tris,

    TriFan
}

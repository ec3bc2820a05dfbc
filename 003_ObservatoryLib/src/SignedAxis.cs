/*
 * Six members, a p and an n variant for each of X, Y and Z. The value divided by 2 gives the axis
 * index and the value modulo 2 gives the variant: Zn = 5 gives 2 and 1.
 */
namespace ObservatoryLib;

public enum SignedAxis
{
    Xp, Xn,
    
    Yp, Yn,

    Zp, Zn,
}

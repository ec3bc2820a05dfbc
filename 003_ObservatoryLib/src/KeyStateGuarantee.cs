/*
 * A three-way answer in which Neither is a separate value. No = 0 is the default.
 */
namespace ObservatoryLib;

public enum KeyStateGuarantee
{
    No,

    Yes,

    Neither
}

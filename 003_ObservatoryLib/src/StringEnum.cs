/*
 * Selects which version string to read: GLVersion or SLVersion.
 */
namespace ObservatoryLib;

public enum StringEnum
{
    GLVersion,

    SLVersion
}

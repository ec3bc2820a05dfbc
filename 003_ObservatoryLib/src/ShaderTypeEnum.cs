/*
 * Vertex and fragment shader kinds, with the same order and numeric values as ShaderStage.
 */
namespace ObservatoryLib;

public enum ShaderTypeEnum
{
    Vertex,
    Fragment,
}

/*
 * Two shader stages. Vertex = 0 is the default and Fragment = 1.
 */
namespace ObservatoryLib;

public enum ShaderStage
{
    Vertex,

    Fragment
}

/*
 * Builds the whole ShaderProgramSet in a single call to CreateAllShaders.
 */
namespace ObservatoryLib;

public interface IShaderFactory
{
    ShaderProgramSet CreateAllShaders();
}

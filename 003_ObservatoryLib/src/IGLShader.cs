/*
 * Shader setup steps: compile each stage, create a program for a VAO type, attach shaders, bind
 * attribute locations, then link. Logs are returned for shaders and for linking.
 */
namespace ObservatoryLib
{
    public interface IGLShader
    {
        bool IsWeb { get; }
        ObsGLShaderId CompileShader(ShaderTypeEnum type, string source);
        string GetShaderLog(ObsGLShaderId shader);
        ObsGLProgramId CreateShaderProgram(VaoType type);
        void AttachShader(ObsGLProgramId progId, ObsGLShaderId shader);
        void BindAttributeLocation(ObsGLProgramId progId, int index, string name);
        void LinkProgram(ObsGLProgramId progId, out string log);
        ObsUniformLocation GetUniformLocation(ObsGLProgramId progId, string name);

        void WarnCompatibility(string info, string source);
    }
}

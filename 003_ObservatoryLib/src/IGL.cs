/*
 * GL channel extending core state and shader calls with vertex arrays, buffers, draws, textures,
 * uniforms and frame buffers. Typed ids such as ObsBufferId, ObsTextureId and ObsGLProgramId carry
 * most handles, while vertex array ids stay plain ints. Capability queries report multisample
 * handling and support for non-power-of-two textures.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public interface IGL : IGLCore, IGLShader
    {
        bool HandlesMultiSample { get; }
        string GetError();
        string GetString(StringEnum s);
        int GetInteger(ParamNameEnum p);
        int[] GetIntegers(ParamNameEnum p, int n);
        bool SupportsNPOT { get; }

        // Vertex array object
        void BindVertexArray(int vaoId);

        // Vertex attribute array operations
        void EnableVertexArray(int index, ObsBufferId bufferId, int size);

        // Buffer operations
        void BindElementBuffer(ObsBufferId elementId);
        void BindArrayBuffer(ObsBufferId id);
        void BindFrameBuffer(ObsFrameBufferId id);
        /// <summary>
        /// Takes no buffer id. In GL terms it fills the array buffer bound by the last
        /// BindArrayBuffer, just as BufferElementData fills the bound element buffer.
        /// </summary>
        void BufferArrayData(float[] data);
        void BufferElementData(uint[] elements);

        // Draw data
        void DrawElements(PrimType prim, int length, int start);
        /// <summary>
        /// Argument order differs from DrawElements: this takes start before length, DrawElements
        /// takes length before start.
        /// </summary>
        void DrawArrays(PrimType prim, int start, int length);
        void DrawArraysTriangleFan(int index);

        // Texture operations
        void ActiveTexture(int n);

        // Uniform operations
        void Uniform1(ObsUniformLocation location, int value);
        void Uniform1f(ObsUniformLocation location, float value);
        void Uniform4(ObsUniformLocation location, Vector4 value);
        void Uniform2(ObsUniformLocation location, double x0, double x1);
        void Uniform3(ObsUniformLocation location, Vector3 value);
        void UniformMatrix4(ObsUniformLocation location, Matrix4 mat);
        ObsBufferId GenBuffer();
        ObsFrameBufferId GenFrameBuffer();
        int GenVertexArray();
        /// <summary>
        /// Delete calls take a count alongside the id array, mirroring GL's count-plus-array form.
        /// </summary>
        void DeleteBuffers(int length, ObsBufferId[] ids);
        void DeleteVertexArrays(int length, int[] ids);
        void DeleteTextures(int length, ObsTextureId[] ids);
        void DeleteFrameBuffer(ObsFrameBufferId id);
        void InitRenderBuffer(ObsTextureId id, int width, int height);
        void BufferImageDataBytes(int width, int height, byte[] pixels);
        void BufferImageDataFloats(int width, int height, float[] pixels);
        void UseProgram(ObsGLProgramId progId);
        void Finish();
    }
}

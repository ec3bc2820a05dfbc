/*
 * Immediate-mode GL drawing on top of IGLCore. Vertices with per-vertex color or texture
 * coordinates go between Begin or BeginQuads and End, and projection and model-view matrices are
 * loaded directly.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public interface IGLImmediate : IGLCore
    {
        void Begin(PrimType prim);
        void BeginQuads();
        void End();
        void Color4(float r, float g, float b, float a);
        void Color4(Color color);
        void Color3(Color color);
        void Vertex2(float x, float y);
        void Vertex3(float x, float y, float z);
        void TexCoord2(float tx, float ty);
        void LoadProjMatrix(Matrix4 mat);
        void LoadModelViewMatrix(Matrix4 mat);
    }
}

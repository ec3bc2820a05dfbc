/*
 * Translates the engine's own enums and texture-unit numbers into OpenTK OpenGL values for the OGL
 * backend. Each mapping is a switch over the supported values, and any value it does not list
 * throws an Exception that names the value. A new member in one of the engine enums needs a case
 * here before OGL can pass it to GL.
 */
using System;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public static class WinGLExtensions
    {
        public static OpenTK.Graphics.OpenGL.TextureUnit TxUnit(int n)
        {
            // Only units 0 to 5 are covered; n = 6 or any negative n throws.
            switch (n)
            {
                case 0: return OpenTK.Graphics.OpenGL.TextureUnit.Texture0;
                case 1: return OpenTK.Graphics.OpenGL.TextureUnit.Texture1;
                case 2: return OpenTK.Graphics.OpenGL.TextureUnit.Texture2;
                case 3: return OpenTK.Graphics.OpenGL.TextureUnit.Texture3;
                case 4: return OpenTK.Graphics.OpenGL.TextureUnit.Texture4;
                case 5: return OpenTK.Graphics.OpenGL.TextureUnit.Texture5;
                default: throw new Exception("impossible OGL.TxUnit because n=" + n);
            }

        }

        public static OpenTK.Graphics.OpenGL.EnableCap ForGL(this EnableEnum flag)
        {
            // Used by OGL.Enable and Disable; capabilities other than these seven throw.
            switch (flag)
            {
                case EnableEnum.DepthTest: return OpenTK.Graphics.OpenGL.EnableCap.DepthTest;
                case EnableEnum.MultiSample: return OpenTK.Graphics.OpenGL.EnableCap.Multisample;
                case EnableEnum.PointSmooth: return OpenTK.Graphics.OpenGL.EnableCap.PointSmooth;
                case EnableEnum.Blend: return OpenTK.Graphics.OpenGL.EnableCap.Blend;
                case EnableEnum.Texture2d: return OpenTK.Graphics.OpenGL.EnableCap.Texture2D;
                case EnableEnum.ProgramPointSize: return OpenTK.Graphics.OpenGL.EnableCap.ProgramPointSize;
                case EnableEnum.PointSprite: return OpenTK.Graphics.OpenGL.EnableCap.PointSprite;
            }
            throw new Exception("unknown " + flag);
        }
        public static OpenTK.Graphics.OpenGL.ClearBufferMask ForGL(this ClearBufferEnum flag)
        {
            // Only color and depth are mapped; other values throw. OGL.Clear calls this once per
            // flag and clears each bit separately.
            switch (flag)
            {
                case ClearBufferEnum.Color: return OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit;
                case ClearBufferEnum.Depth: return OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit;
            }
            throw new Exception("unknown " + flag);
        }
        /// <summary>
        /// Used by immediate-mode Begin.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.BeginMode ForGl(this PrimType prim)
        {
            // Quads have no case here; OGL.BeginQuads passes BeginMode.Quads directly. Array and
            // element draws use OGL.ForGLPrim, which maps the same four values to PrimitiveType.
            switch (prim)
            {
                case PrimType.Points: return OpenTK.Graphics.OpenGL.BeginMode.Points;
                case PrimType.Lines: return OpenTK.Graphics.OpenGL.BeginMode.Lines;
                case PrimType.Tris: return OpenTK.Graphics.OpenGL.BeginMode.Triangles;
                case PrimType.TriFan: return OpenTK.Graphics.OpenGL.BeginMode.TriangleFan;
                default: throw new Exception("impossible prim type: " + prim);
            }
        }
        public static OpenTK.Graphics.OpenGL.StringName ForGl(this StringEnum s)
        {
            // Used for version queries, including the version check run when OGL creates a window
            // or control.
            switch (s)
            {
                case StringEnum.GLVersion: return OpenTK.Graphics.OpenGL.StringName.Version;
                case StringEnum.SLVersion: return OpenTK.Graphics.OpenGL.StringName.ShadingLanguageVersion;
                default: throw new Exception("impossible " + s);
            }
        }
        public static OpenTK.Graphics.OpenGL.GetPName ForGl(this ParamNameEnum p)
        {
            // MaxViewportDims and the two point-size ranges each return two integers, so those
            // parameters are read through OGL.GetIntegers with n = 2.
            switch (p)
            {
                case ParamNameEnum.MaxRenderBufferSize: return OpenTK.Graphics.OpenGL.GetPName.MaxRenderbufferSize;
                case ParamNameEnum.MaxViewportDims: return OpenTK.Graphics.OpenGL.GetPName.MaxViewportDims;
                case ParamNameEnum.MaxVertexAttribs: return OpenTK.Graphics.OpenGL.GetPName.MaxVertexAttribs;
                case ParamNameEnum.MaxTextureSize: return OpenTK.Graphics.OpenGL.GetPName.MaxTextureSize;
                case ParamNameEnum.PointSizeRange: return OpenTK.Graphics.OpenGL.GetPName.PointSizeRange;
                case ParamNameEnum.AliasedPointSizeRange: return OpenTK.Graphics.OpenGL.GetPName.AliasedPointSizeRange;
                default: throw new Exception("impossible " + p);
            }
        }
        public static OpenTK.Graphics.OpenGL.ShaderType ForGl(this ShaderTypeEnum s)
        {
            // Only fragment and vertex shaders are mapped; any other value throws.
            switch (s)
            {
                case ShaderTypeEnum.Fragment: return OpenTK.Graphics.OpenGL.ShaderType.FragmentShader;
                case ShaderTypeEnum.Vertex: return OpenTK.Graphics.OpenGL.ShaderType.VertexShader;
                default: throw new Exception("impossible " + s);
            }
        }
    }
}

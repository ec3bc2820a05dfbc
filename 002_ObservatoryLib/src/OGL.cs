/*
 * Implements the engine's graphics interfaces directly on OpenTK's OpenGL bindings. Most methods
 * convert wrapper ids, enums and math types to their OpenTK forms and issue one GL call. Every
 * call acts on whichever GL context is current, so a window or control from the static factory
 * methods has to be current before instance methods run. Shared state is small: the last viewport
 * height used to flip read coordinates, logs of vertex-array ids, the lazily loaded compatibility
 * config, and static switches that suppress point sprites and line widths. Immediate-mode drawing
 * runs Begin or BeginQuads, then vertex calls, then End.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text;

using System.Diagnostics;
using System.Reflection;

using System.Windows.Forms;

using System.Reflection;

using OpenTK;
using OpenTK.Graphics.OpenGL;

using DMath = System.Math;

using System.Drawing.Imaging;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    /// <summary>
    /// OpenTK-based implementation of IGL for the desktop platform.
    /// </summary>
    public class OGL : IGL, IGLCore, IGLShader, IGLImmediate
    {
        /// <summary>
        /// Fixed capability answers for the desktop backend: not a web target, non-power-of-two
        /// textures supported, and multisampling handled by the context.
        /// </summary>
        public bool IsWeb
        {
            get { return false; }
        }
        public bool SupportsNPOT
        {
            get { return true; }
        }
        public bool HandlesMultiSample
        {
            get { return true; }
        }

        /// <summary>
        /// Height from the last Viewport call. ReadPixel uses it to turn top-left-origin
        /// coordinates into OpenGL's bottom-left origin. It stays 0 until Viewport is called.
        /// </summary>
        int _ViewH = 0;

        /// <summary>
        /// Attaches two things to whichever framebuffer is currently bound, so BindFrameBuffer must
        /// come first: texture id at mip level 0 as color attachment 0, and a new 16-bit depth
        /// renderbuffer of width by height. The renderbuffer id is not returned and stays bound
        /// afterwards.
        /// </summary>
        public void InitRenderBuffer(ObsTextureId id, int width, int height)
        {

            int fbid = OpenTK.Graphics.OpenGL.GL.GenRenderbuffer();

            OpenTK.Graphics.OpenGL.GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, fbid);
            OpenTK.Graphics.OpenGL.GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent16, width, height);

            OpenTK.Graphics.OpenGL.GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0,
                    TextureTarget.Texture2D, id.Int, 0);

            OpenTK.Graphics.OpenGL.GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, fbid);

        }
        public void Viewport(int x, int y, int width, int height)
        {
            _ViewH = height;

            OpenTK.Graphics.OpenGL.GL.Viewport(x, y, width, height);

        }
        public ObsFrameBufferId GenFrameBuffer()
        {
            return new ObsFrameBufferId(OpenTK.Graphics.OpenGL.GL.GenFramebuffer());
        }
        public void DeleteFrameBuffer(ObsFrameBufferId id)
        {
            OpenTK.Graphics.OpenGL.GL.DeleteFramebuffer(id.Int);

        }
        public void ColorMask(bool r, bool g, bool b, bool a)
        {
            OpenTK.Graphics.OpenGL.GL.ColorMask(r, g, b, a);
        }
        public void GenerateMipmap()
        {
            OpenTK.Graphics.OpenGL.GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }
        public void BindFrameBuffer(ObsFrameBufferId id)
        {
            // A null id binds 0, the window's default framebuffer.
            int fbId = id == null ? 0 : id.Int;
            OpenTK.Graphics.OpenGL.GL.BindFramebuffer(OpenTK.Graphics.OpenGL.FramebufferTarget.Framebuffer, fbId);
        }
        public void Clear(params ClearBufferEnum[] flags)
        {
            // Each flag gets its own glClear call; an empty array clears nothing.
            foreach (var f in flags)
            {
                OpenTK.Graphics.OpenGL.GL.Clear(f.ForGL());
            }
        }
        public void ClearColor(Color color)
        {
            OpenTK.Graphics.OpenGL.GL.ClearColor(color.ToSystem());
        }
        public void Scissor(int x, int y, int width, int height)
        {
            // Scissor testing is switched on by every call and stays on after it returns.
            OpenTK.Graphics.OpenGL.GL.Enable(EnableCap.ScissorTest);
            OpenTK.Graphics.OpenGL.GL.Scissor(x, y, width, height);
        }
        /// <summary>
        /// Controlling this flag allows disabling point sprite on initial platform load.
        /// </summary>
        public static bool AllowPointSprite = true;

        public void Enable(EnableEnum flag)
        {
            // When AllowPointSprite is false, requests to enable point sprites are dropped
            // silently. Disable has no matching check, so disabling still reaches GL.
            if (!AllowPointSprite && flag == EnableEnum.PointSprite) return;
            OpenTK.Graphics.OpenGL.GL.Enable(flag.ForGL());
        }
        public void Disable(EnableEnum flag)
        {
            OpenTK.Graphics.OpenGL.GL.Disable(flag.ForGL());
        }
        public void SetBlendFunctions() 
        {
            // Sets standard alpha blending, source times alpha plus destination times one minus
            // alpha, for both color and alpha. When the config disallows transparency it returns
            // early and leaves the current blend function untouched; turning Blend on is done
            // separately through Enable.
            if (!_Config.AllowTransparency()) return;
            OpenTK.Graphics.OpenGL.GL.BlendFuncSeparate(OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha, OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha,
                OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha, OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha);
            OpenTK.Graphics.OpenGL.GL.BlendEquationSeparate(
                OpenTK.Graphics.OpenGL.BlendEquationMode.FuncAdd, 
                OpenTK.Graphics.OpenGL.BlendEquationMode.FuncAdd);
        }
        public void BindTexture2d(ObsTextureId textureId)
        {
            // Null binds 0, which unbinds the 2D texture on the active unit.
            int texId = textureId == null? 0 : textureId.Int;
            OpenTK.Graphics.OpenGL.GL.BindTexture(OpenTK.Graphics.OpenGL.TextureTarget.Texture2D, texId);
        }
        public Color ReadPixel(int x, int y)
        {
            // passed coordinates are in upper-left corner origin axis.
            // Have to flip it to the lower-left origin used by OpenGL.
            y = _ViewH - y;

            // Example: with a 600-pixel viewport, y = 10 reads GL row 590. BGR order puts red in
            // data[2], so the bytes are reversed back into RGB.
            byte[] data = new byte[3];
            OpenTK.Graphics.OpenGL.GL.ReadPixels<byte>(x, y, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, data);
            return Color.FromArgb(data[2], data[1], data[0]);
        }
        /// <summary>
        /// Reads a width by height block straight into the bitmap's 24bpp buffer. Unlike ReadPixel,
        /// x and y are passed unflipped, in OpenGL's bottom-left origin.
        /// </summary>
        public Bitmap ReadPixels(int x, int y, int width, int height)
        {
            var bmp = new System.Drawing.Bitmap(width, height);
            var lockBits = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // GDI+ pads each 24bpp row to a multiple of 4 bytes, which matches OpenGL's default
            // pack alignment of 4, so the rows line up.
            OpenTK.Graphics.OpenGL.GL.ReadPixels(x, y, width, height, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte, lockBits.Scan0);
            bmp.UnlockBits(lockBits);
            // Rotate180FlipX amounts to a vertical flip, turning GL's bottom-up rows into the
            // top-down order a bitmap uses.
            bmp.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
            return new Bitmap(bmp, width, height, true);
        }
        /// <summary>
        /// Returns the depth-buffer value at one pixel, read at bottom-left-origin coordinates with
        /// no flip; under the default depth range it lies between 0 and 1.
        /// </summary>
        public float ReadDepth(int x, int y)
        {
            float result = 0;
            OpenTK.Graphics.OpenGL.GL.ReadPixels<float>(x, y, 1, 1, OpenTK.Graphics.OpenGL.PixelFormat.DepthComponent, OpenTK.Graphics.OpenGL.PixelType.Float, ref result);
            return result;
        }
        /// <summary>
        /// Loads into the fixed-function projection stack. The matrix mode is left at Projection,
        /// so later fixed-function matrix calls affect that stack.
        /// </summary>
        public void LoadProjMatrix(Matrix4 mat)
        {
            OpenTK.Matrix4 opentk = mat.OpenTK();

            OpenTK.Graphics.OpenGL.GL.MatrixMode(OpenTK.Graphics.OpenGL.MatrixMode.Projection);
            OpenTK.Graphics.OpenGL.GL.LoadMatrix(ref opentk);
        }
        /// <summary>
        /// Same as LoadProjMatrix, but the mode is left at Modelview.
        /// </summary>
        public void LoadModelViewMatrix(Matrix4 mat)
        {
            OpenTK.Matrix4 opentk = mat.OpenTK();

            OpenTK.Graphics.OpenGL.GL.MatrixMode(OpenTK.Graphics.OpenGL.MatrixMode.Modelview);
            OpenTK.Graphics.OpenGL.GL.LoadMatrix(ref opentk);
        }
        public void TexMinFilter2d(bool linear)
        {
            TexMinFilter(TextureTarget.Texture2D, linear);
        }
        /// <summary>
        /// Linear minification samples between mip levels, so the texture needs mipmaps; the upload
        /// methods that take pixel data generate them. Without mipmaps a texture using this filter
        /// is incomplete in GL.
        /// </summary>
        void TexMinFilter(TextureTarget target, bool linear)
        {
            var p2 = linear ? (int)TextureMinFilter.LinearMipmapLinear : (int)TextureMinFilter.Nearest;
            OpenTK.Graphics.OpenGL.GL.TexParameter(target, TextureParameterName.TextureMinFilter, p2);
        }

        public void TexMagFilter2d(bool linear)
        {
            TexMagFilter(TextureTarget.Texture2D, linear);
        }
        void TexMagFilter(TextureTarget target, bool linear)
        {
            // Magnification never uses mip levels, so linear here is plain bilinear filtering.
            var p2 = linear ? (int)TextureMagFilter.Linear : (int)TextureMagFilter.Nearest;
            OpenTK.Graphics.OpenGL.GL.TexParameter(target, TextureParameterName.TextureMagFilter, p2);
        }
        public void BindVertexArray(int vaoId)
        {
            OpenTK.Graphics.OpenGL.GL.BindVertexArray(vaoId);
        }
        /// <summary>
        /// Enables attribute index and points it at bufferId, read as tightly packed floats, size
        /// per vertex, from offset 0. The buffer must be bound to ArrayBuffer before
        /// VertexAttribPointer because the pointer captures the current binding. The buffer stays
        /// bound after the call.
        /// </summary>
        public void EnableVertexArray(int index, ObsBufferId bufferId, int size)
        {

            OpenTK.Graphics.OpenGL.GL.EnableVertexAttribArray(index);
            OpenTK.Graphics.OpenGL.GL.BindBuffer(BufferTarget.ArrayBuffer, bufferId.Int);

            OpenTK.Graphics.OpenGL.GL.VertexAttribPointer(index, size, VertexAttribPointerType.Float, false, 0, 0);
        }
        public void BindElementBuffer(ObsBufferId elementId)
        {
            OpenTK.Graphics.OpenGL.GL.BindBuffer(BufferTarget.ElementArrayBuffer, elementId.Int);
        }
        public void BindArrayBuffer(ObsBufferId id)
        {
            OpenTK.Graphics.OpenGL.GL.BindBuffer(BufferTarget.ArrayBuffer, id.Int);
        }
        /// <summary>
        /// Byte size of a uint index. It sizes element uploads and turns element offsets into byte
        /// offsets.
        /// </summary>
        const int _SizeUint = 4;
        /// <summary>
        /// Replaces the storage of the buffer bound to ArrayBuffer with static data at 4 bytes per
        /// float, so 300 floats take 1200 bytes.
        /// </summary>
        public void BufferArrayData(float[] data)
        {
            OpenTK.Graphics.OpenGL.GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(sizeof(float) * data.Length), data, BufferUsageHint.StaticDraw);
        }

        /// <summary>
        /// Same for the bound ElementArrayBuffer: 6 indices take 24 bytes.
        /// </summary>
        public void BufferElementData(uint[] elements)
        {
            OpenTK.Graphics.OpenGL.GL.BufferData(BufferTarget.ElementArrayBuffer, (IntPtr) (_SizeUint * elements.Length), elements, BufferUsageHint.StaticDraw);
        }
        /// <summary>
        /// Draws length indices starting at index start of the bound element buffer. The offset is
        /// passed in bytes, so start = 6 begins 24 bytes in. The argument order differs from
        /// DrawArrays, which takes start before length.
        /// </summary>
        public void DrawElements(PrimType prim, int length, int start)
        {
            OpenTK.Graphics.OpenGL.GL.DrawElements(ForGLPrim(prim), length, DrawElementsType.UnsignedInt, _SizeUint * start);
        }
        public void DrawArrays(PrimType prim, int start, int length)
        {
            OpenTK.Graphics.OpenGL.GL.DrawArrays(ForGLPrim(prim), start, length);
        }
        public void DrawArraysTriangleFan(int index)
        {
            // Draws one quad stored as four consecutive vertices: index 3 draws vertices 12 to 15
            // as a triangle fan.
            OpenTK.Graphics.OpenGL.GL.DrawArrays(OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan, index * 4, 4);
        }
        /// <summary>
        /// Maps to PrimitiveType for array and element draws. Immediate-mode Begin uses the
        /// separate BeginMode mapping in WinGLExtensions.
        /// </summary>
        public static global::OpenTK.Graphics.OpenGL.PrimitiveType ForGLPrim(PrimType t)
        {
            switch (t)
            {
                case PrimType.Points:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.Points;
                case PrimType.Lines:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.Lines;
                case PrimType.Tris:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.Triangles;
                case PrimType.TriFan:
                    return OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan;
            }
            // PrimType values that have no case above throw here.
            throw new NotSupportedException();
        }
        /// <summary>
        /// Helpers that log a warning or info message to the render logger, tagged ogl unless
        /// another tag is given.
        /// </summary>
        static void W(string message, string tag = "ogl")
        {
            ObsLogger.RenderLogger.Warn(message, tag);
        }
        static void I(string message, string tag = "ogl")
        {
            ObsLogger.RenderLogger.Info(message, tag);
        }
        public void ActiveTexture(int n)
        {
            // Only units 0 to 5 are mapped; any other n throws in TxUnit.
            OpenTK.Graphics.OpenGL.GL.ActiveTexture(WinGLExtensions.TxUnit(n));
        }

        /// <summary>
        /// Uniform setters act on the program currently in use, so UseProgram must come first. The
        /// location's value is cast to int for OpenTK.
        /// </summary>
        public void Uniform1(ObsUniformLocation location, int value)
        {
            OpenTK.Graphics.OpenGL.GL.Uniform1((int)location.Value, value);
        }
        public void Uniform1f(ObsUniformLocation location, float value)
        {
            OpenTK.Graphics.OpenGL.GL.Uniform1((int)location.Value, value);
        }
        public void Uniform4(ObsUniformLocation location, Vector4 value)
        {
            OpenTK.Graphics.OpenGL.GL.Uniform4((int)location.Value, value.OpenTK());
        }
        public void Uniform2(ObsUniformLocation location, double x0, double x1)
        {
            // The doubles are narrowed to floats, since GL float uniforms are single precision.
            OpenTK.Graphics.OpenGL.GL.Uniform2((int)location.Value, new Vector2((float)x0, (float)x1).OpenTK());
        }
        public void Uniform3(ObsUniformLocation location, Vector3 value)
        {
            OpenTK.Graphics.OpenGL.GL.Uniform3((int)location.Value, value.OpenTK());
        }
        public void UniformMatrix4(ObsUniformLocation location, Matrix4 mat)
        {
            OpenTK.Matrix4 opentk = mat.OpenTK();
            // false sends the matrix without transposing it.
            OpenTK.Graphics.OpenGL.GL.UniformMatrix4((int)location.Value, false, ref opentk);
        }
        public void Finish()
        {
            // Flush submits queued commands and Finish blocks until the GPU has completed them, so
            // this call stalls the caller.
            OpenTK.Graphics.OpenGL.GL.Flush();
            OpenTK.Graphics.OpenGL.GL.Finish();
        }
        public ObsTextureId GenTexture()
        {
            return new ObsTextureId(OpenTK.Graphics.OpenGL.GL.GenTexture());
        }
        public ObsBufferId GenBuffer()
        {
            return new ObsBufferId(OpenTK.Graphics.OpenGL.GL.GenBuffer());
        }
        public int GenVertexArray()
        {
            int i = OpenTK.Graphics.OpenGL.GL.GenVertexArray();
            // Each new vertex-array id is appended to _generated.
            _generated.Add(i);
            return i;
        }
        /// <summary>
        /// Logs of vertex-array ids from GenVertexArray and DeleteVertexArrays. Both only grow and
        /// keep duplicates; buffer and texture ids are not logged.
        /// </summary>
        public List<int> _generated = new List<int>();
        public List<int> _deleted = new List<int>();

        public void DeleteBuffers(int length, ObsBufferId[] ids)
        {
            OpenTK.Graphics.OpenGL.GL.DeleteBuffers(length, ids.Select((i)=>i.Int).ToArray());
        }
        public void DeleteVertexArrays(int length, int[] ids)
        {
            // Every entry of ids is added to _deleted, while GL deletes the first length entries.
            foreach(var i in ids)
            {
                _deleted.Add(i);
            }
            OpenTK.Graphics.OpenGL.GL.DeleteVertexArrays(length, ids);
        }
        public void DeleteTextures(int length, ObsTextureId[] ids)
        {
            OpenTK.Graphics.OpenGL.GL.DeleteTextures(length, ids.Select((i) => i.Int).ToArray());
        }
        /// <summary>
        /// Uploads to the texture bound on the active unit. A wrapper with no inner System.Drawing
        /// image allocates empty RGBA storage of its width and height, with undefined contents and
        /// no mipmaps.
        /// </summary>
        public void BufferImageData(Bitmap bmp)
        {

            var obmp = (System.Drawing.Bitmap)bmp.InnerObject;

            if (obmp == null)
            {
                OpenTK.Graphics.OpenGL.GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bmp.Width, bmp.Height, 0, 
                    OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
                return;
            }
            // Format32bppArgb lies in memory as B, G, R, A bytes on little-endian machines, hence
            // the Bgra source format below. The lock is released only after TexImage2D has copied
            // from Scan0.
            var data = obmp.LockBits(
                new System.Drawing.Rectangle(0, 0, obmp.Width, obmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            // The wrapper's Width and Height size the upload, so they must match the locked
            // System.Drawing image.
            OpenTK.Graphics.OpenGL.GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, bmp.Width, bmp.Height, 0,
                OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
            OpenTK.Graphics.OpenGL.GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);

            obmp.UnlockBits(data);

        }
        public void BufferImageDataBytes(int width, int height, byte[] pixels)
        {
            // Expects width times height times 4 bytes in RGBA order, first row at the bottom as
            // GL takes it. A 2 by 2 image needs 16 bytes.
            OpenTK.Graphics.OpenGL.GL.TexImage2D<byte>(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
            OpenTK.Graphics.OpenGL.GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }
        public void BufferImageDataFloats(int width, int height, float[] pixels)
        {
            // The float data is stored at full precision (Rgba32f), since value images encode
            // numbers in float textures.
            OpenTK.Graphics.OpenGL.GL.TexImage2D<float>(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba32f, width, height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.Float, pixels);
            // Needs width times height times 4 floats.
            OpenTK.Graphics.OpenGL.GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }
        public void UseProgram(ObsGLProgramId progId)
        {
            OpenTK.Graphics.OpenGL.GL.UseProgram(progId.Int);
        }
        public ObsGLProgramId CreateShaderProgram(VaoType type)
        {
            // The program id is tagged with the vao type's name; the type does not otherwise
            // affect creation.
            return new ObsGLProgramId(OpenTK.Graphics.OpenGL.GL.CreateProgram(), type.ToString());
        }
        public void AttachShader(ObsGLProgramId progId, ObsGLShaderId shader)
        {
            OpenTK.Graphics.OpenGL.GL.AttachShader(progId.Int, shader.Int);
        }
        /// <summary>
        /// Compile the specified source into the appropriate type of shader.
        /// </summary>
        public ObsGLShaderId CompileShader(ShaderTypeEnum type, string source)
        {
            // Compile status is not checked here; callers read GetShaderLog afterwards to see
            // errors. The returned id is tagged with the shader type's name.
            int glId = GL.CreateShader(type.ForGl());
            GL.ShaderSource(glId, source);
            GL.CompileShader(glId);
            return new ObsGLShaderId(glId, type.ToString());
        }

        /// <summary>
        /// Compile the specified shader source and type to obtain a Shader object.
        /// 
        /// Return: glShader type.
        /// </summary>
        static int CompileShader(string source, OpenTK.Graphics.OpenGL.ShaderType type, out string log)
        {
            // Create an empty shader object
            int shader = OpenTK.Graphics.OpenGL.GL.CreateShader(type);
            // Attach the shader source code to the shader object.
            OpenTK.Graphics.OpenGL.GL.ShaderSource(shader, source);

            // Compile the shader program.
            OpenTK.Graphics.OpenGL.GL.CompileShader(shader);
            // The compiler's info log is returned through log; success or failure is not otherwise
            // reported.
            OpenTK.Graphics.OpenGL.GL.GetShaderInfoLog(shader, out log);

            // Return the shader object.
            return shader;
        }

        public string GetShaderLog(ObsGLShaderId shader)
        {
            string log = null;
            GL.GetShaderInfoLog(shader.Int, out log);
            return log;
        }
        /// <summary>
        /// Attribute bindings take effect only at the next LinkProgram, so this goes between
        /// attaching shaders and linking.
        /// </summary>
        public void BindAttributeLocation(ObsGLProgramId progId,  int index, string name)
        {
            OpenTK.Graphics.OpenGL.GL.BindAttribLocation(progId.Int, index, name);
        }
        /// <summary>
        /// Link status is not checked; the linker's info log is handed back for callers to inspect.
        /// </summary>
        public void LinkProgram(ObsGLProgramId progId, out string log)
        {
            OpenTK.Graphics.OpenGL.GL.LinkProgram(progId.Int);
            log = OpenTK.Graphics.OpenGL.GL.GetProgramInfoLog(progId.Int);
        }
        public ObsUniformLocation GetUniformLocation(ObsGLProgramId progId, string name)
        {
            // GL returns -1 for names that are not active uniforms, and that location is kept
            // as-is; GL ignores uniform calls made with -1.
            return new ObsUniformLocation(OpenTK.Graphics.OpenGL.GL.GetUniformLocation(progId.Int, name), name);
        }
        /// <summary>
        /// Returns null when no error is pending, otherwise code and name such as 1282:
        /// InvalidOperation. GetError pops one error flag at a time, so several pending errors take
        /// several calls.
        /// </summary>
        public string GetError()
        {
            var code = OpenTK.Graphics.OpenGL.GL.GetError();
            if (code == OpenTK.Graphics.OpenGL.ErrorCode.NoError) return null;
            return ((int)code).ToString() + ": " + code.ToString();
        }
        public string GetString(StringEnum s)
        {
            return OpenTK.Graphics.OpenGL.GL.GetString(s.ForGl());
        }
        public int GetInteger(ParamNameEnum p)
        {
            return OpenTK.Graphics.OpenGL.GL.GetInteger(p.ForGl());
        }
        public int[] GetIntegers(ParamNameEnum p, int n)
        {
            // n must cover every value the parameter returns, for example 2 for MaxViewportDims or
            // PointSizeRange.
            var result = new int[n];
            OpenTK.Graphics.OpenGL.GL.GetInteger(p.ForGl(), result);
            return result;
        }

        /// <summary>
        /// Fetch information for compatibility error diagnostics.
        /// </summary>
        public static string GetStack()
        {
            // Skipping two frames drops GetStack itself and its direct caller from the trace.
            return PrintStackInfo(new StackTrace(2));
        }
        /// <summary>
        /// Frames are listed outermost first. Each line is one space deeper than the last and,
        /// after the first, prefixed with an arrow, so the last line is the innermost frame. Each
        /// line is also written to the console. Line numbers read 0 when no debug symbols are
        /// available.
        /// </summary>
        static string PrintStackInfo(StackTrace st)
        {
            var list = new List<string>();


            string indent = "";
            for (int i = 0; i < st.FrameCount; i++)
            {
                // Display information about stack frame.
                StackFrame sf = st.GetFrame(st.FrameCount - i - 1);
                MethodBase m = sf.GetMethod();

                var str = indent
                    + (i==0?"":"--> ")
                    + m.DeclaringType.FullName + "." + m.Name
                    + "(line: " + sf.GetFileLineNumber() + ")";
                Console.WriteLine(str);

                list.Add(str);

                indent += " ";
            }
            return list.ToEnumeratedString("\n\r");

        }
        /// <summary>
        /// The config is loaded on first access from ObsConfig.txt and reused afterwards. The lock
        /// stops concurrent first accesses from creating two instances.
        /// </summary>
        static object _ConfigBaton = new object();
        static CompatibilityConfig __Config
        = null;
        static CompatibilityConfig _Config
        {
            get
            {
                lock (_ConfigBaton)
                {
                    if (__Config == null)
                        __Config = new CompatibilityConfig("ObsConfig.txt");
                    return __Config;
                }
            }
        }

        public static WindowsGameWindow CreateGameWindowStatic(ObservatoryLib.Drawing.Rectangle location)
        {
            GameWindow w;
            // An explicit context version is requested only when both override major and minor are
            // set, and then with the forward-compatible flag. Otherwise OpenTK picks the default
            // context.
            if (PlatformBase.OverrideMajor != null)
                if (PlatformBase.OverrideMinor != null)
                {
                    w = new GameWindow(location.Width, location.Height, OpenTK.Graphics.GraphicsMode.Default, "Observatory", GameWindowFlags.Default, DisplayDevice.Default,
                        (int)PlatformBase.OverrideMajor, (int)PlatformBase.OverrideMinor,
                        OpenTK.Graphics.GraphicsContextFlags.ForwardCompatible
                        );

                }
                else w = new GameWindow(location.Width, location.Height, OpenTK.Graphics.GraphicsMode.Default, "Observatory");
            else
                w = new GameWindow(location.Width, location.Height, OpenTK.Graphics.GraphicsMode.Default, "Observatory");


            
            // The version is read through GL from the current context. An old version only logs a
            // warning, and window creation continues.
            GLVersion v = IGLShaderExtensions.CheckWarnVersionsStatic((s) => OpenTK.Graphics.OpenGL.GL.GetString(s.ForGl()));
            if (!v.IsModern) W("Supported OpenGL version is undesirable: " + v.ToString(), "ogl");

            var result = new WindowsGameWindow(w, location);
            Inputs.RegisterForm(result);
            return result;
        }
        public static IGLControl CreateControlStatic()
        {
            // The first control is always created. When the config does not demand single context
            // creation, a second one is created, and only that second control is wrapped,
            // registered and returned.
            OpenTK.GLControl c = CreateControlSingle();

            if (!_Config.SingleContextCreation())
                    c = CreateControlSingle();

            IGLControl result = new WindowsGLControl(c);
            Inputs.RegisterForm(result);
            return result;
        }
        private static GLControl CreateControlSingle()
        {
            // Requests the default color format, 24-bit depth, 8-bit stencil and 8 samples.
            // MakeCurrent must come before the version query so the string comes from this
            // control's context.
            OpenTK.GLControl c = new GLControl(new OpenTK.Graphics.GraphicsMode(new OpenTK.Graphics.ColorFormat(), 24, 8, 8));
            c.MakeCurrent();
            GLVersion v = IGLShaderExtensions.CheckWarnVersionsStatic((s) => OpenTK.Graphics.OpenGL.GL.GetString(s.ForGl()));
            if (!v.IsModern) W("Supported OpenGL version is undesirable: " + v.ToString(), "ogl");


            if(_Config.ForceSWRender())
            {
                W("Configuration is forcing usage of SW renderer.");
            }

            // An old GL version or the config's ForceSWRender swaps in a control that asks for a
            // version 1.1 context in the default mode. That control is made current and returned
            // in place of the first.
            if (!v.IsModern || _Config.ForceSWRender())
            {

                W("Using fallback SW Renderer!");

                // Create a soft render GL context
                c = new GLControl(OpenTK.Graphics.GraphicsMode.Default, 1, 1, OpenTK.Graphics.GraphicsContextFlags.Default);
                c.MakeCurrent();
            }
            return c;
        }
        public void WarnCompatibility(string info,string source)
        {
            WarnCompatibilityError(info, source);
        }
        public static void WarnCompatibilityError(string info, string source)
        {
            // Blank info does nothing. Info starting with WARNING is only printed to the console
            // as info|source. Anything else shows a modal dialog, and answering No ends the
            // process.
            info = info.Trim();

            if (info.Length > 0)
            {
                if(info.StartsWith("WARNING"))
                {
                    Console.WriteLine(info + "|" + source);
                    return;
                }
                DisplayWarning("Compatibility Error", "A graphics compatibility error occurred while initializing Observatory: \n\n"
                    + info+"\n\n"+source);
            }
        }

        public static void DisplayWarning(string title, string message)
        {
            // A fixed question about continuing is appended. No calls Environment.Exit with -1;
            // any other answer returns normally.
            if (WindowsMessageBoxShower.ShowOwned(owner => MessageBox.Show(owner, message + "\n\nIf you continue anyway, unexpected behavior, including temporary disruption of your system display, may occur. \n\nWould you like to continue anyway? \n", title, MessageBoxButtons.YesNo)) == DialogResult.No)
                Environment.Exit(-1);

        }

        /// <summary>
        /// When false, LineWidth calls are ignored and GL keeps its current width.
        /// </summary>
        public static bool AllowLineWidth = true;
        /// <summary>
        /// The rules are that we have to set Begin before Color or Vertex are called, and subsequently set End.
        /// </summary>
        static bool _BeginEnd = false;

        public void PointSize(double value)
        {
            OpenTK.Graphics.OpenGL.GL.PointSize((float)value);
        }
        public void LineWidth(double value)
        {
            if (!AllowLineWidth)
                return;
            OpenTK.Graphics.OpenGL.GL.LineWidth((float)value);
        }
        public void Begin(PrimType prim)
        {
            // Uses the BeginMode mapping, so only Points, Lines, Tris and TriFan are accepted, and
            // quads go through BeginQuads. Both Begin methods set _BeginEnd, which End clears; the
            // flag is static, so all instances share it.
            OpenTK.Graphics.OpenGL.GL.Begin(prim.ForGl());
            _BeginEnd = true;
        }
        public void BeginQuads()
        {
            OpenTK.Graphics.OpenGL.GL.Begin(BeginMode.Quads);
            _BeginEnd = true;
        }
        public void End()
        {
            OpenTK.Graphics.OpenGL.GL.End();
            _BeginEnd = false;
        }
        /// <summary>
        /// Color and texture-coordinate calls set the current attribute for the Vertex calls that
        /// follow, so they come before the vertex they apply to.
        /// </summary>
        public void Color4(float r, float g, float b, float a)
        {
            OpenTK.Graphics.OpenGL.GL.Color4(new float[]{r,g,b,a});
        }
        public void Color4(Color color)
        {
            OpenTK.Graphics.OpenGL.GL.Color4(color.ToSystem());
        }
        public void Color3(Color color)
        {
            OpenTK.Graphics.OpenGL.GL.Color3(color.ToSystem());
        }
        public void Vertex2(float x, float y)
        {
            OpenTK.Graphics.OpenGL.GL.Vertex2(x,y);
        }
        public void Vertex3(float x, float y, float z)
        {
            OpenTK.Graphics.OpenGL.GL.Vertex3(x,y,z);
        }
        public void TexCoord2(float tx, float ty)
        {
            OpenTK.Graphics.OpenGL.GL.TexCoord2(tx,ty);
        }
    }
}

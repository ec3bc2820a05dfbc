/*
 * Implements the IGL interface by forwarding each call to OpenTK's GL bindings. On the way, it
 * turns the library's id wrappers into raw ints and the library's enums into GL enums. Every
 * instance call acts on whichever GL context is current on the calling thread; CreateControlSingle
 * makes its new control current before checking versions. Some state is static and shared by all
 * instances: a config loaded lazily from "ObsConfig.txt", the AllowPointSprite and AllowLineWidth
 * switches, and the begin/end flag. Static factories build the game window or WinForms control,
 * check the GL version, and register the result with Inputs. Shader and driver problems are
 * reported through WarnCompatibilityError, which may end the process.
 */
using System.Linq;
using OpenTK.Graphics.OpenGL;
using Bitmap = ObservatoryLib.Drawing.Bitmap;
using Color = ObservatoryLib.Drawing.Color;
using Rectangle = ObservatoryLib.Drawing.Rectangle;
using PixelFormat = OpenTK.Graphics.OpenGL.PixelFormat;
using System.Collections.Generic;
using ObservatoryLib.Extensions;
using System;
using SysBitmap = System.Drawing.Bitmap;
using System.Drawing.Imaging;
using OpenTK.Windowing.Desktop;
using System.Drawing;
using System.Windows.Forms;
using ObservatoryLib.Drawing;
using System.Diagnostics;

namespace ObservatoryLib
{
    public class OGL : IGL
    {
        /// <summary>
        /// Loads the config the first time it is read. The lock keeps two threads from both
        /// creating it, and every later read returns that same instance.
        /// </summary>
        private static CompatibilityConfig _Config
        {
            get
            {
                lock (_ConfigBaton)
                {
                    if (__Config == null)
                    {
                        __Config = new CompatibilityConfig("ObsConfig.txt");
                    }
                    return __Config;
                }
            }
        }

        /// <summary>
        /// When false, Enable silently drops requests for PointSprite; every other flag still
        /// reaches GL.
        /// </summary>
        public static bool AllowPointSprite = true;

        private static object _ConfigBaton = new object();
        private static CompatibilityConfig __Config = null;

        /// <summary>
        /// When false, LineWidth returns without touching GL, so lines keep whatever width the
        /// context already has.
        /// </summary>
        public static bool AllowLineWidth = true;

        /// <summary>
        /// Height passed to the most recent Viewport call. ReadPixel uses it to turn a y measured
        /// from the top into GL's bottom-origin row.
        /// </summary>
        int _ViewH;

        #region IGLInfo
        public bool IsWeb => false;

        public bool SupportsNPOT => true;

        public bool HandlesMultiSample => true;

        /// <summary>
        /// GenVertexArray appends every id it returns to _generated, and DeleteVertexArrays appends
        /// every id it is given to _deleted. This class never removes entries, so both lists only
        /// grow.
        /// </summary>
        public List<int> _generated = new List<int>();
        public List<int> _deleted = new List<int>();
        #endregion


        /// <summary>
        /// Byte width used both for uint element indices and for float vertex data, which are both
        /// four bytes. BufferArrayData, BufferElementData and DrawElements compute their sizes and
        /// offsets from it.
        /// </summary>
        const int _SizeUint = 4;

        public OGL()
        {
        }

        /// <summary>
        /// Attaches to whatever framebuffer is currently bound, so BindFrameBuffer must come first.
        /// It creates a 16-bit depth renderbuffer of the given size, then attaches the texture as
        /// colour attachment 0 and the renderbuffer as depth. The texture should already have
        /// storage of the same width and height, for example from BufferImageData with an empty
        /// bitmap.
        /// </summary>
        public void InitRenderBuffer(ObsTextureId id, int width, int height)
        {
            var rb = GL.GenRenderbuffer();
            GL.BindRenderbuffer(RenderbufferTarget.Renderbuffer, rb);
            GL.RenderbufferStorage(RenderbufferTarget.Renderbuffer, RenderbufferStorage.DepthComponent16, width, height);

            GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, FramebufferAttachment.ColorAttachment0, TextureTarget.Texture2D, id.Int, 0);
            GL.FramebufferRenderbuffer(FramebufferTarget.Framebuffer, FramebufferAttachment.DepthAttachment, RenderbufferTarget.Renderbuffer, rb);
        }

        public void Viewport(int x, int y, int width, int height)
        {
            // Stored before forwarding so that ReadPixel can flip y against the current viewport
            // height.
            _ViewH = height;
            GL.Viewport(x, y, width, height);
        }

        public ObsFrameBufferId GenFrameBuffer()
        {
            return new ObsFrameBufferId(GL.GenFramebuffer());
        }

        public void DeleteFrameBuffer(ObsFrameBufferId id)
        {
            GL.DeleteFramebuffer(id.Int);
        }

        public void ColorMask(bool r, bool g, bool b, bool a)
        {
            GL.ColorMask(r, g, b, a);
        }

        public void GenerateMipmap()
        {
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }

        public void BindFrameBuffer(ObsFrameBufferId id)
        {
            // A null id binds 0, which returns drawing to the window's default framebuffer.
            var idInt = id == null ? 0 : id.Int;
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, idInt);
        }

        /// <summary>
        /// Issues one GL.Clear per flag instead of combining them; an empty array clears nothing.
        /// </summary>
        public void Clear(params ClearBufferEnum[] flags)
        {
            foreach (var f in flags)
            {
                GL.Clear(f.ForGL());
            }
        }
        public void ClearColor(Color color)
        {
            GL.ClearColor(color.ToSystem());
        }
        public void Scissor(int x, int y, int width, int height)
        {
            // Scissor testing is switched on here as a side effect and stays on until something
            // disables it.
            GL.Enable(EnableCap.ScissorTest);
            GL.Scissor(x, y, width, height);
        }

        public void Enable(EnableEnum flag)
        {
            if (!AllowPointSprite && flag == EnableEnum.PointSprite)
            {
                return;
            }
            GL.Enable(flag.ForGL());
        }
        public void Disable(EnableEnum flag)
        {
            GL.Disable(flag.ForGL());
        }

        /// <summary>
        /// Does not enable blending; it only sets the blend factors. When the config disallows
        /// transparency, it returns early and leaves the previous blend state unchanged.
        /// </summary>
        public void SetBlendFunctions()
        {
            if (!_Config.AllowTransparency())
            {
                return;
            }

            // Classic alpha blending for colour and alpha alike: result = source * sourceAlpha +
            // destination * (1 - sourceAlpha). For example, source alpha 0.25 keeps 75% of what
            // was already drawn.
            GL.BlendFuncSeparate(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha, BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);

            GL.BlendEquationSeparate(BlendEquationMode.FuncAdd, BlendEquationMode.FuncAdd);
        }

        public void BindTexture2d(ObsTextureId textureId)
        {
            // A null id unbinds any 2D texture from the active unit.
            var texInt = textureId == null ? 0 : textureId.Int;
            GL.BindTexture(TextureTarget.Texture2D, texInt);
        }
        public Color ReadPixel(int x, int y)
        {
            // The y argument is counted from the top. With a viewport height of 600, y = 10 reads
            // GL row 590.
            y = _ViewH - y;
            byte[] pixels = new byte[3];
             // GL returns the bytes in blue, green, red order, so the Color below is built from
             // pixels[2], [1], [0] to get red, green, blue.
             GL.ReadPixels(x, y, 1, 1, PixelFormat.Bgr, PixelType.UnsignedByte, pixels);
            return Color.FromArgb(pixels[2], pixels[1], pixels[0]);
        }

        public Bitmap ReadPixels(int x, int y, int width, int height)
        {
            var bm = new SysBitmap(width, height);
            var bmData = bm.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Unlike ReadPixel, x and y are used as given, with no flip. The rows are written
            // straight into the locked bitmap memory.
            GL.ReadPixels(x, y, width, height, PixelFormat.Bgr, PixelType.UnsignedByte, bmData.Scan0);
            bm.UnlockBits(bmData);
            // GL stores rows bottom-up, so the image is flipped vertically to get the usual
            // top-down bitmap.
            bm.RotateFlip(RotateFlipType.RotateNoneFlipY);
            return new Bitmap(bm, width, height, true);
        }


        /// <summary>
        /// Reads one depth-buffer value as a float at the given x and y, with no viewport flip.
        /// </summary>
        public float ReadDepth(int x, int y)
        {
            float[] pixels = new float[1];
            GL.ReadPixels(x, y, 1, 1, PixelFormat.DepthComponent, PixelType.Float, ref pixels[0]);
            return pixels[0];
        }

        /// <summary>
        /// Fixed-function path: selects the projection matrix and replaces it. The GL matrix mode
        /// is left on Projection afterwards.
        /// </summary>
        public void LoadProjMatrix(Matrix4 mat)
        {
            OpenTK.Mathematics.Matrix4 mat2 = mat.OpenTK();
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref mat2);
 
        }

        /// <summary>
        /// Same as LoadProjMatrix, but for the model-view matrix; the matrix mode is left on
        /// Modelview.
        /// </summary>
        public void LoadModelViewMatrix(Matrix4 mat)
        {
            OpenTK.Mathematics.Matrix4 mat2 = mat.OpenTK();
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadMatrix(ref mat2);
         }

        public void TexMinFilter2d(bool linear)
        {
            TexMinFilter(TextureTarget.Texture2D, linear);
        }
        /// <summary>
        /// The linear setting uses LinearMipmapLinear, which samples mipmaps, so the texture needs
        /// a mipmap chain; the BufferImage methods generate one. The non-linear setting uses
        /// Nearest, which ignores mipmaps.
        /// </summary>
        private void TexMinFilter(TextureTarget target, bool linear)
        {
            var iMin = linear ? (int)TextureMinFilter.LinearMipmapLinear : (int)TextureMinFilter.Nearest;
            GL.TexParameter(target, TextureParameterName.TextureMinFilter, iMin);
        }

        public void TexMagFilter2d(bool linear)
        {
            TexMagFilter(TextureTarget.Texture2D, linear);
        }
        private void TexMagFilter(TextureTarget target, bool linear)
        {
            var iMag = linear ? (int)TextureMagFilter.Linear : (int)TextureMagFilter.Nearest;
            GL.TexParameter(target, TextureParameterName.TextureMagFilter, iMag);
        }

        public void BindVertexArray(int vaoId)
        {
            GL.BindVertexArray(vaoId);
        }

        /// <summary>
        /// Enables attribute slot index and binds the buffer to ARRAY_BUFFER. It then points the
        /// attribute at that buffer as tightly packed floats from offset 0, size floats per vertex;
        /// for example, size 3 reads x, y, z. The buffer stays bound afterwards.
        /// </summary>
        public void EnableVertexArray(int index, ObsBufferId bufferId, int size)
        {
            GL.EnableVertexAttribArray(index);
            GL.BindBuffer(BufferTarget.ArrayBuffer, bufferId.Int);
            GL.VertexAttribPointer(index, size, VertexAttribPointerType.Float, false, 0, 0);
        }

        public void BindElementBuffer(ObsBufferId elementId)
        {
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, elementId.Int);
        }

        public void BindArrayBuffer(ObsBufferId id)
        {
            GL.BindBuffer(BufferTarget.ArrayBuffer, id.Int);
        }

        /// <summary>
        /// Fills whichever buffer is bound to ARRAY_BUFFER. The byte size is length * 4, so 300
        /// floats upload 1200 bytes.
        /// </summary>
        public void BufferArrayData(float[] data)
        {
            GL.BufferData(BufferTarget.ArrayBuffer, new IntPtr(data.Length * _SizeUint), data, BufferUsageHint.StaticDraw);
        }

        /// <summary>
        /// Fills whichever buffer is bound to ELEMENT_ARRAY_BUFFER. For example, 36 indices take
        /// 144 bytes.
        /// </summary>
        public void BufferElementData(uint[] elements)
        {
            GL.BufferData(BufferTarget.ElementArrayBuffer, new IntPtr(_SizeUint * elements.Length), elements, BufferUsageHint.StaticDraw);
        }

        /// <summary>
        /// start counts indices and is turned into a byte offset into the bound element buffer:
        /// start 6 gives offset 24. Note that the argument order (length, start) is the reverse of
        /// DrawArrays (start, length).
        /// </summary>
        public void DrawElements(PrimType prim, int length, int start)
        {
            var offset = _SizeUint * start;
            GL.DrawElements(ForGLPrim(prim), length, DrawElementsType.UnsignedInt, offset);
        }

        public void DrawArrays(PrimType prim, int start, int length)
        {
            GL.DrawArrays(ForGLPrim(prim), start, length);
        }

        public void DrawArraysTriangleFan(int index)
        {
            // Draws the index-th block of four consecutive vertices as a fan; index 2 draws
            // vertices 8 to 11. This expects vertex data laid out four per quad.
            GL.DrawArrays(OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan, index * 4, 4);
        }

        public void ActiveTexture(int n)
        {
            // The plain unit number is turned into GL's texture-unit enum by TxUnit.
            GL.ActiveTexture(n.TxUnit());
        }

        /// <summary>
        /// The uniform setters write into the program currently in use, so UseProgram with the
        /// matching program must come first.
        /// </summary>
        public void Uniform1(ObsUniformLocation location, int value)
        {
            GL.Uniform1((int) location.Value, value);
        }

        public void Uniform1f(ObsUniformLocation location, float value)
        {
            GL.Uniform1((int)location.Value, value);
        }
        public void Uniform4(ObsUniformLocation location, Vector4 value)
        {
            GL.Uniform4((int) location.Value, value.OpenTK());
        }

        /// <summary>
        /// Both doubles are narrowed to float before upload, so precision beyond float is lost.
        /// </summary>
        public void Uniform2(ObsUniformLocation location, double x0, double x1)
        {
            var vec2 = new Vector2((float) x0, (float) x1);
            GL.Uniform2((int) location.Value, vec2.OpenTK());
        }

        public void Uniform3(ObsUniformLocation location, Vector3 value)
        {
            GL.Uniform3((int) location.Value, value.OpenTK());
        }
        public void UniformMatrix4(ObsUniformLocation location, Matrix4 mat)
        {
            OpenTK.Mathematics.Matrix4 mat2 = mat.OpenTK();
            GL.UniformMatrix4((int) location.Value, false, ref mat2);
        }

        public void Finish()
        {
            // Finish blocks until GL has completed all queued commands, so calling this every
            // frame stalls the CPU.
            GL.Flush();
            GL.Finish();
        }

        public ObsTextureId GenTexture()
        {
            return new ObsTextureId(GL.GenTexture());
        }

        public ObsBufferId GenBuffer()
        {
            return new ObsBufferId(GL.GenBuffer());
        }

        public int GenVertexArray()
        {
            var v = GL.GenVertexArray();
            _generated.Add(v);
            return v;
        }

        /// <summary>
        /// GL deletes length ids taken from the front of the converted array, so length should not
        /// exceed the array size.
        /// </summary>
        public void DeleteBuffers(int length, ObsBufferId[] ids)
        {
            var intIds = ids.Select(i => i.Int).ToArray();
            GL.DeleteBuffers(length, intIds);
        }

        public void DeleteVertexArrays(int length, int[] ids)
        {
            foreach (var g in ids)
            {
                _deleted.Add(g);
            }
            GL.DeleteVertexArrays(length, ids);
        }

        public void DeleteTextures(int length, ObsTextureId[] ids)
        {
            var intIds = ids.Select(i => i.Int).ToArray();
            GL.DeleteTextures(length, intIds);
        }

        /// <summary>
        /// Writes to the texture bound on the active unit. The cast throws if the bitmap's inner
        /// object is some type other than a System.Drawing bitmap.
        /// </summary>
        public void BufferImageData(Bitmap bmp)
        {
            var sysBmp = (SysBitmap)bmp.InnerObject;
            // With no backing image, this only allocates uninitialised RGBA storage of the
            // bitmap's size and skips mipmaps. This suits a render target.
            if (sysBmp == null)
            {
                GL.TexImage2D(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba, bmp.Width, bmp.Height, 0, OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, IntPtr.Zero);
                return;
            }

            // A 32bpp ARGB lock lays bytes out as blue, green, red, alpha in memory, which is why
            // the upload below declares Bgra. The bits stay locked until the upload and the mipmap
            // generation finish.
            var bmpData = sysBmp.LockBits(new System.Drawing.Rectangle(0, 0, sysBmp.Width, sysBmp.Height),
                ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            GL.TexImage2D(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba, bmp.Width, bmp.Height, 0,
                 OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, bmpData.Scan0);
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);

            sysBmp.UnlockBits(bmpData);
        }

        /// <summary>
        /// pixels must hold RGBA bytes, width * height * 4 of them; a 2x2 texture needs 16 bytes.
        /// </summary>
        public void BufferImageDataBytes(int width, int height, byte[] pixels)
        {
            GL.TexImage2D(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba, width, height, 0,
                 OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.UnsignedByte, pixels);
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }

        /// <summary>
        /// pixels must hold RGBA floats, width * height * 4 of them, stored with a 32-bit float
        /// internal format.
        /// </summary>
        public void BufferImageDataFloats(int width, int height, float[] pixels)
        {
            GL.TexImage2D(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba32f, width, height, 0,
                 OpenTK.Graphics.OpenGL.PixelFormat.Rgba, PixelType.Float, pixels);
            GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);
        }

        public void UseProgram(ObsGLProgramId progId)
        {
            GL.UseProgram(progId.Int);
        }

        public ObsGLProgramId CreateShaderProgram(VaoType type)
        {
            var prog = GL.CreateProgram();
            // The program type's name travels with the id as a label.
            return new ObsGLProgramId(prog, type.ToString());
        }

        public void AttachShader(ObsGLProgramId progId, ObsGLShaderId shader)
        {
            GL.AttachShader(progId.Int, shader.Int);
        }

        /// <summary>
        /// Compilation status is not checked here; callers read GetShaderLog to find compile
        /// errors.
        /// </summary>
        public ObsGLShaderId CompileShader(ShaderTypeEnum type, string source)
        {
            var shader = GL.CreateShader(type.ForGl());
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            return new ObsGLShaderId(shader, type.ToString());
        }

        /// <summary>
        /// Compiles a shader and returns its info log in the same call, as a single step.
        /// </summary>
        static int CompileShader(string source, ShaderType type, out string log)
        {
            var shader = GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            GL.GetShaderInfoLog(shader, out log);
            return shader;
        }

        public string GetShaderLog(ObsGLShaderId shader)
        {
            string log = null;
            GL.GetShaderInfoLog(shader.Int, out log);
            return log;
        }

        public void BindAttributeLocation(ObsGLProgramId progId, int index, string name)
        {
            GL.BindAttribLocation(progId.Int, index, name);
        }

        /// <summary>
        /// Links and returns the info log; whether linking succeeded is left to the caller to judge
        /// from that log.
        /// </summary>
        public void LinkProgram(ObsGLProgramId progId, out string log)
        {
            GL.LinkProgram(progId.Int);
            log = GL.GetProgramInfoLog(progId.Int);
        }

        public ObsUniformLocation GetUniformLocation(ObsGLProgramId progId, string name)
        {
            // GL returns -1 for a name that is absent or was optimised out of the shader. The
            // value is wrapped without any check.
            int location = GL.GetUniformLocation(progId.Int, name);
            return new ObsUniformLocation(location, name);
        }

        /// <summary>
        /// Returns null when there is no error, otherwise "code: name", such as "1280:
        /// InvalidEnum". Each call reads one error flag, so several queued errors need several
        /// calls.
        /// </summary>
        public string GetError()
        {
            var err = GL.GetError();
            if (err != ErrorCode.NoError)
            {
                return ((int)err).ToString() + ": " + err.ToString();
            }
            return null;
        }

        public string GetString(StringEnum s)
        {
            return GL.GetString(s.ForGl());
        }
        public int GetInteger(ParamNameEnum p)
        {
            return GL.GetInteger(p.ForGl());
        }

        public int[] GetIntegers(ParamNameEnum p, int n)
        {
            // n must be at least the number of values GL writes for p, or the write runs past the
            // array.
            var values = new int[n];
            GL.GetInteger(p.ForGl(), values);
            return values;
        }

        public static string GetStack()
        {
            // Skips this method and its direct caller, so the trace starts at the caller's caller.
            var st = new StackTrace(2);
            return PrintStackInfo(st);
        }

        /// <summary>
        /// Walks the frames from outermost to innermost. Each line is indented one more space than
        /// the last and, after the first, gets a "--&gt; " prefix. Each line goes to the console,
        /// and all of them are returned joined by "\n\r". Without debug symbols, the line number
        /// shows as 0.
        /// </summary>
        static string PrintStackInfo(StackTrace st)
        {
            var lines = new List<string>();
            var allIndent = "";
            for (int i = 0; i < st.FrameCount; ++i)
            {
                // Note that high up the call stack, there is only
                // one stack frame.
                var sf = st.GetFrame(st.FrameCount - i - 1);
                var mb = sf.GetMethod();

                string indent = (i == 0) ? "" : "--> ";
                string s = allIndent + indent + mb.DeclaringType.FullName + "." + mb.Name + "(line: " + sf.GetFileLineNumber() + ")"; // assumes DeclaringType is non-null
                Console.WriteLine(s);
                lines.Add(s);
                allIndent = allIndent + " ";
            }

            return lines.ToEnumeratedString("\n\r");
        }

        public static WindowsGameWindow CreateGameWindowStatic(Rectangle location)
        {
            var gws = new GameWindowSettings();
            // Requests a forward-compatible context at the rectangle's position and size. The
            // version check below reads GL strings once the window exists.
            var nws = new NativeWindowSettings() { 
                Location = new OpenTK.Mathematics.Vector2i(location.X, location.Y), Size = new OpenTK.Mathematics.Vector2i(location.Width, location.Height), Title = "Observatory",  Flags = OpenTK.Windowing.Common.ContextFlags.ForwardCompatible
            };
            var gw = new GameWindow(gws, nws);

            var version = IGLShaderExtensions.CheckWarnVersionsStatic(s => GL.GetString(s.ForGl()));
            if (!version.IsModern)
            {
                W("Supported OpenGL version is undesirable: " + version.ToString());
            }
            // The wrapper is registered with Inputs before it is returned, so input from this
            // window is handled through that registry.
            var gp = new WindowsGameWindow(gw, location);
            Inputs.RegisterForm(gp);
            return gp;
        }

        public static IGLControl CreateControlStatic()
        {
            var glc = CreateControlSingle();

            // Unless the config asks for single creation, a second control is created and used,
            // and the first one is dropped.
            if (!_Config.SingleContextCreation())
            { 
                glc = CreateControlSingle();
            }

            var ows = new WindowsGLControl(glc);
            Inputs.RegisterForm(ows);
            return ows;
        }

        static OpenTK.WinForms.GLControl CreateControlSingle()
        {
            // Requests 8 samples for multisampling. MakeCurrent sends the version check and later
            // GL calls on this thread to this control's context.
            var glc = new OpenTK.WinForms.GLControl(new OpenTK.WinForms.GLControlSettings() { NumberOfSamples = 8 });
            glc.MakeCurrent();

            // The version result is discarded here; only the check's own warning behaviour
            // applies.
            IGLShaderExtensions.CheckWarnVersionsStatic(s => GL.GetString(s.ForGl()));
            return glc;
        }

        public void WarnCompatibility(string info, string source)
        {
            WarnCompatibilityError(info, source);
        }

        public static void WarnCompatibilityError(string info, string source)
        {
            // Empty or whitespace-only info does nothing. Info starting with "WARNING" is only
            // printed to the console together with its source. Anything else opens a dialog that
            // may end the process.
            info = info.Trim();
            if (info.Length > 0)
            {
                if (info.StartsWith("WARNING"))
                {
                    Console.WriteLine(info + "|" + source);
                }
                else
                    DisplayWarning("Compatibility Error", "A graphics compatibility error occurred while initializing Observatory: \n\n" + info + "\n\n" + source);
            }
        }

        public static void DisplayWarning(string title, string message)
        {
            // Yes returns to the caller so startup continues; No ends the process at once with
            // exit code -1.
            if (MessageBox.Show(
                message + "\n\n" +
                "If you continue anyway, unexpected behavior, including temporary disruption of your system display, may occur. \n\n" +
                "Would you like to continue anyway? \n",
                title,
                MessageBoxButtons.YesNo) == DialogResult.No)
            {
                Environment.Exit(-1);
            }
        }

        public static OpenTK.Graphics.OpenGL.PrimitiveType ForGLPrim(PrimType t)
        {
            switch (t)
            {
                case PrimType.Points: return OpenTK.Graphics.OpenGL.PrimitiveType.Points;
                case PrimType.Lines: return OpenTK.Graphics.OpenGL.PrimitiveType.Lines;
                case PrimType.Triangles: return OpenTK.Graphics.OpenGL.PrimitiveType.Triangles;
                // A quad is drawn as a four-vertex triangle fan, which gives the right shape only
                // for one quad per draw. DrawArraysTriangleFan keeps to that rule.
                case PrimType.Quads: return OpenTK.Graphics.OpenGL.PrimitiveType.TriangleFan;
                // Any other PrimType value throws NotSupportedException.
                default: throw new NotSupportedException();
            }
        }

        static void W(string message, string tag = "ogl")
        {
            ObsLogger.RenderLogger.Warn(message, tag);
        }
        static void I(string message, string tag = "ogl")
        {
            ObsLogger.RenderLogger.Info(message, tag);
        }
        #region Immediate API via Extension
        public void PointSize(double value)
        {
            GL.PointSize((float)value);
        }
        public void LineWidth(double value)
        {
            if(!AllowLineWidth)
            {
                return;
            }
            GL.LineWidth((float)value);
        }

        /// <summary>
        /// Static, so it is shared by every instance. Begin and BeginQuads set it, and End clears
        /// it.
        /// </summary>
        static bool _BeginEnd = false;
        public void Begin(PrimType prim)
        {
            // Between Begin and End, only per-vertex calls such as Color, Vertex and TexCoord are
            // valid.
            GL.Begin(prim.ForGl());
            _BeginEnd = true;
        }
        public void BeginQuads()
        {
            GL.Begin(OpenTK.Graphics.OpenGL.BeginMode.Quads);
            _BeginEnd = true;
        }
        public void End()
        {
            GL.End();
            _BeginEnd = false;
        }

        public void Color4(float r, float g, float b, float a)
        {
            // Passes the four components as one array, in red, green, blue, alpha order.
            GL.Color4(new float[] { r, g, b, a });
        }
        public void Color4(Color color)
        {
            GL.Color4(color.ToSystem());
        }

        public void Color3(Color color)
        {
            GL.Color3(color.ToSystem());
        }

        public void Vertex2(float x, float y)
        {
            GL.Vertex2(x, y);
        }
        public void Vertex3(float x, float y, float z)
        {
            GL.Vertex3(x,y,z);
        }
        /// <summary>
        /// Immediate mode applies the current texture coordinate to the next Vertex call, so this
        /// must come before that vertex.
        /// </summary>
        public void TexCoord2(float tx, float ty)
        {
            GL.TexCoord2(tx, ty);
        }

        #endregion
    }
}

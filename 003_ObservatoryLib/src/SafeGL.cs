/*
 * Wraps another IGL so that each GL call runs inside a guard that logs any thrown exception and,
 * when error checking is on, then asks the wrapped GL for an error. Each interface method forwards
 * to Inner through one of the two Go helpers. Void calls use the Action form, which swallows
 * exceptions, and value-returning calls use the Func form, which logs and rethrows. Immediate-mode
 * methods go through the Immediate view of Inner. Error reports go to the console, the render
 * logger and the SaveRenderException event, and only the first error in the process is reported
 * because the flag that stops further reports is static.
 */
using System;
using ObservatoryLib.Drawing;

namespace ObservatoryLib;

public class SafeGL : IGL, IGLImmediate
{
    /// <summary>
    /// Optional source of extra context, appended on its own line to an error report; when null, a
    /// report carries only the GL error and the caller's note.
    /// </summary>
    private Func<string?>? _GetStack;
    public IGL Inner {get; private set;}
    /// <summary>
    /// Null when Inner does not implement IGLImmediate, in which case the immediate-mode methods
    /// throw inside Go, which logs the NullReferenceException as fatal and returns without
    /// rethrowing.
    /// </summary>
    public IGLImmediate? Immediate { get { return Inner as IGLImmediate; } }

    /// <summary>
    /// Static and false by default, so unless some code sets it, PrintErrorIfAny returns before
    /// calling Inner.GetError and each wrapper only forwards the call and logs exceptions.
    /// </summary>
    public static bool AllowErrorChecking = false;
    public SafeGL(IGL inner, Func<string?>? getStack = null)
    {
        Inner = inner;
        _GetStack = getStack;
    }

    public bool IsWeb => Inner.IsWeb;

    public bool SupportsNPOT => Inner.SupportsNPOT;

    public bool HandlesMultiSample => Inner.HandlesMultiSample;

    public void ActiveTexture(int n) { Go(() => Inner.ActiveTexture(n)); }

    public void BindArrayBuffer(ObsBufferId id) { Go(() => Inner.BindArrayBuffer(id)); }

    public void BindAttributeLocation(ObsGLProgramId progId, int index, string name) { Go(() => Inner.BindAttributeLocation(progId, index, name)); }

    public void BindElementBuffer(ObsBufferId elementId) { Go(() => Inner.BindElementBuffer(elementId)); }

    public void BindTexture2d(ObsTextureId textureId) { Go(() => Inner.BindTexture2d(textureId)); }
    public void BindVertexArray(int vaoId) { Go(() => Inner.BindVertexArray(vaoId)); }

    public void BufferArrayData(float[] data) { Go(() => Inner.BufferArrayData(data)); }

    public void BufferElementData(uint[] elements) { Go(() => Inner.BufferElementData(elements)); }

    public void BufferImageData(Bitmap image) { Go(() => Inner.BufferImageData(image)); }

    public void BufferImageDataBytes(int width, int height, byte[] pixels) { Go(() => Inner.BufferImageDataBytes(width, height, pixels)); }

    public void BufferImageDataFloats(int width, int height, float[] pixels) { Go(() => Inner.BufferImageDataFloats(width, height, pixels)); }

    public void Clear(params ClearBufferEnum[] flags) { Go(() => Inner.Clear(flags)); }

    public void ClearColor(Color color) { Go(() => Inner.ClearColor(color)); }

    public void Scissor(int x, int y, int width, int height) { Go(() => Inner.Scissor(x, y, width, height)); }

    public void DeleteBuffers(int length, ObsBufferId[] ids) { Go(() => Inner.DeleteBuffers(length, ids)); }

    public void DeleteTextures(int length, ObsTextureId[] ids) { Go(() => Inner.DeleteTextures(length, ids)); }
    public void DeleteVertexArrays(int length, int[] ids) { Go(() => Inner.DeleteVertexArrays(length, ids)); }

    public void Disable(EnableEnum flag) { Go(() => Inner.Disable(flag)); }

    public void DrawArrays(PrimType prim, int start, int length) { Go(() => Inner.DrawArrays(prim, start, length)); }

    public void DrawArraysTriangleFan(int index) { Go(() => Inner.DrawArraysTriangleFan(index)); }

    public void DrawElements(PrimType prim, int length, int start) { Go(() => Inner.DrawElements(prim, length, start)); }

    public void Enable(EnableEnum flag) { Go(() => Inner.Enable(flag)); }

    public void EnableVertexArray(int index, ObsBufferId bufferId, int size) { Go(() => Inner.EnableVertexArray(index, bufferId, size)); }

    /// <summary>
    /// Creation calls return the inner id unchanged; an exception from the inner GL is rethrown
    /// rather than turned into a default id.
    /// </summary>
    public ObsBufferId GenBuffer() { return Go(() => Inner.GenBuffer()); }
    public ObsTextureId GenTexture() { return Go(() => Inner.GenTexture()); }
    public int GenVertexArray() { return Go(() => Inner.GenVertexArray()); }

    /// <summary>
    /// With checking on, Go queries Inner.GetError a second time after this call has taken its
    /// value.
    /// </summary>
    public string GetError() { return Go(() => Inner.GetError()); }

    public ObsUniformLocation GetUniformLocation(ObsGLProgramId progId, string name) { return Go(() => Inner.GetUniformLocation(progId, name)); }

    public void LineWidth(double value) { Go(() => Inner.LineWidth(value)); }

    /// <summary>
    /// An out parameter cannot be used inside a lambda, so the log goes into a local and is copied
    /// to the out parameter once Go returns.
    /// </summary>
    public void LinkProgram(ObsGLProgramId progId, out string? log) { string? lg = null; Go(() => Inner.LinkProgram(progId,out lg)); log = lg; }

    public void PointSize(double value) { Go(() => Inner.PointSize(value)); }

    public float ReadDepth(int x, int y) { return Go(() => Inner.ReadDepth(x, y)); }

    public Color ReadPixel(int x, int y) { return Go(() => Inner.ReadPixel(x, y)); }

    public Bitmap ReadPixels(int x, int y, int w, int h) { return Go(() => Inner.ReadPixels(x, y, w, h)); }

    public void SetBlendFunctions() { Go(() => Inner.SetBlendFunctions()); }

    public void TexMagFilter2d(bool linear) { Go(() => Inner.TexMagFilter2d(linear)); }

    public void TexMinFilter2d(bool linear) { Go(() => Inner.TexMinFilter2d(linear)); }

    public void Uniform1(ObsUniformLocation location, int value) { Go(() => Inner.Uniform1(location, value)); }

    public void Uniform1f(ObsUniformLocation location, float value) { Go(() => Inner.Uniform1f(location, value)); }

    public void Uniform2(ObsUniformLocation location, double x0, double x1) { Go(() => Inner.Uniform2(location, x0, x1)); }

    public void Uniform3(ObsUniformLocation location, Vector3 value) { Go(() => Inner.Uniform3(location, value)); }

    public void Uniform4(ObsUniformLocation location, Vector4 value) { Go(() => Inner.Uniform4(location, value)); }

    public void UniformMatrix4(ObsUniformLocation location, Matrix4 mat) { Go(() => Inner.UniformMatrix4(location, mat)); }

    public void UseProgram(ObsGLProgramId progId) { Go(() => Inner.UseProgram(progId)); }

    public void Viewport(int x, int y, int width, int height) { Go(() => Inner.Viewport(x, y, width, height)); }
    public string GetString(StringEnum s) { return Go(() => Inner.GetString(s)); }

    public int GetInteger(ParamNameEnum p) { return Go(() => Inner.GetInteger(p)); }

    public int[] GetIntegers(ParamNameEnum p, int n) { return Go(() => Inner.GetIntegers(p,n)); }

    /// <summary>
    /// Returns true when the action threw or a GL error was reported, though every caller in this
    /// class discards the value. Exceptions are logged as fatal with the DumpOnCrash setting and
    /// are not rethrown, so a failing void call just returns to its caller.
    /// </summary>
    private bool Go(Action action, string? info = null)
    {
        try { action(); return PrintErrorIfAny(info); }
        catch (Exception e) { ObsLogger.VizLogger.Fatal(e.Message + " | " + e.StackTrace, Config.Get().DumpOnCrash()); return true; }
    }
    /// <summary>
    /// Value-returning form: it ignores the error-check result and returns the inner value, but
    /// after logging an exception it rethrows it, since it has no value to return.
    /// </summary>
    private T Go<T>(Func<T> action)
    {
        try { var v = action(); PrintErrorIfAny(); return v; }
        catch (Exception e) { ObsLogger.VizLogger.Fatal(e.Message + " | " + e.StackTrace, Config.Get().DumpOnCrash()); throw e; }
    }

    /// <summary>
    /// Raised with the same text written to the console and the render logger, once for the
    /// reported error.
    /// </summary>
    public event Action<string>? SaveRenderException;

    /// <summary>
    /// Static, so once any SafeGL instance has reported an error, no instance checks again for the
    /// rest of the process.
    /// </summary>
    private static bool _AlreadyWarned;

    /// <summary>
    /// Public so callers can poll after their own sequence of calls, with when describing the point
    /// of the check. Returns false when a report was already made, when checking is off, or when
    /// Inner.GetError gives null, and true only for the call that makes the report.
    /// </summary>
    public bool PrintErrorIfAny(string? when = null)
    {
        if (_AlreadyWarned)
            return false;
        if (!AllowErrorChecking)
            return false;
        var e = Inner.GetError();
        // Null is taken to mean no error; any non-null text, even an empty one, is reported.
        if (e != null)
        {
            var info = "WARNING: OpenGL Error Occurred: " + e + " " + when;
            if (_GetStack != null)
                info += "\n" + _GetStack();
            OConsole.WriteLine(info);
            ObsLogger.RenderLogger.Warn(info);
            SaveRenderException?.Invoke(info);
            _AlreadyWarned = true;
            return true;
        }
        return false;
    }

    public ObsGLShaderId CompileShader(ShaderTypeEnum type, string source) { return Go(() => Inner.CompileShader(type, source)); }

    public string GetShaderLog(ObsGLShaderId shader) {return Go(() => Inner.GetShaderLog(shader)); }

    public ObsGLProgramId CreateShaderProgram(VaoType type) { return Go(() => Inner.CreateShaderProgram(type)); }

    public void AttachShader(ObsGLProgramId progId, ObsGLShaderId shader) { Go(() => Inner.AttachShader(progId, shader)); }

    public void WarnCompatibility(string info, string source) { Go(() => Inner.WarnCompatibility(info, source)); }

    public void Finish() { Go(() => Inner.Finish()); }

    public void BindFrameBuffer(ObsFrameBufferId id) { Go(() => Inner.BindFrameBuffer(id)); }

    public ObsFrameBufferId GenFrameBuffer() { return Go(() => Inner.GenFrameBuffer()); }

    public void DeleteFrameBuffer(ObsFrameBufferId id) { Go(() => Inner.DeleteFrameBuffer(id)); }

    public void InitRenderBuffer(ObsTextureId id, int width, int height) { Go(() => Inner.InitRenderBuffer(id, width, height)); }

    public void ColorMask(bool r, bool g, bool b, bool a) { Go(() => Inner.ColorMask(r, g, b, a)); }

    public void GenerateMipmap() { Go(() => Inner.GenerateMipmap()); }

    /// <summary>
    /// Each immediate-mode call relies on Inner implementing IGLImmediate; when it does not,
    /// Immediate is null and the call is logged as a fatal exception instead of drawing.
    /// </summary>
    public void Begin(PrimType prim) { Go(() => Immediate!.Begin(prim)); }

    public void BeginQuads() { Go(() => Immediate!.BeginQuads()); }

    public void End() { Go(() => Immediate!.End()); }

    public void Color4(float r, float g, float b, float a) { Go(() => Immediate!.Color4(r, g, b, a)); }

    public void Color4(Color color) { Go(() => Immediate!.Color4(color)); }

    public void Color3(Color color) { Go(() => Immediate!.Color3(color)); }

    public void Vertex2(float x, float y) { Go(() => Immediate!.Vertex2(x, y)); }

    public void Vertex3(float x, float y, float z) { Go(() => Immediate!.Vertex3(x, y, z)); }

    public void TexCoord2(float tx, float ty) { Go(() => Immediate!.TexCoord2(tx, ty)); }

    public void LoadProjMatrix(Matrix4 mat) { Go(() => Immediate!.LoadProjMatrix(mat)); }

    public void LoadModelViewMatrix(Matrix4 mat) { Go(() => Immediate!.LoadModelViewMatrix(mat)); }
}

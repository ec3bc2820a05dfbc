/*
 * Holds the OpenGL renderer, typed wrappers for GL handles, and a multisampler for each subplot.
 * Renderer runs GL work under one static lock and makes the control's context current first. It
 * keeps one MultiSampler per subplot name. Each frame, ResetForNewFrame binds every sampler's
 * framebuffer and clears; SetActiveSubPlot and UpdateVantageState pick a sampler and size its
 * viewport; RenderVao draws; SwapBuffers has each sampler draw its larger offscreen image back
 * onto the window before presenting. In pick passes, drawing goes instead to a framebuffer at
 * plain resolution, so pixel colours can be read back as item ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Diagnostics;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    /// <summary>
    /// Wraps an untyped GL handle with a name. Equality and hash codes compare only the handle, so
    /// two locations with different names but the same handle are equal. The id classes below
    /// repeat this pattern.
    /// </summary>
    public class ObsUniformLocation {
        public object Value;
        /// <summary>
        /// Unboxes Value, so it throws InvalidCastException when the handle is not a boxed int.
        /// </summary>
        public int Int {
            get { return (int)Value; }
        }
        public string Name;
        public ObsUniformLocation(object value, string name) {
            this.Value = value;
            this.Name = name;
        }
        public override bool Equals(object obj) {
            if (!(obj is ObsUniformLocation)) {
                return false;
            }
            return this.Value.Equals(((ObsUniformLocation)obj).Value);
        }
        public override int GetHashCode() {
            return Value.GetHashCode();
        }
    }
    public class ObsTextureId {
        public object Value;
        public int Int {
            get { return (int)Value; }
        }
        public ObsTextureId(object value) {
            this.Value = value;
        }
        public override bool Equals(object obj) {
            if (!(obj is ObsTextureId)) {
                return false;
            }
            return this.Value.Equals(((ObsTextureId)obj).Value);
        }
        public override int GetHashCode() {
            return Value.GetHashCode();
        }
    }
    public class ObsBufferId {
        public object Value;
        public int Int {
            get { return (int)Value; }
        }
        public ObsBufferId(object value) {
            this.Value = value;
        }
        public override bool Equals(object obj) {
            if (!(obj is ObsBufferId)) {
                return false;
            }
            return this.Value.Equals(((ObsBufferId)obj).Value);
        }
        public override int GetHashCode() {
            return Value.GetHashCode();
        }
    }
    public class ObsFrameBufferId {
        public object Value;
        public int Int {
            get { return (int)Value; }
        }
        public ObsFrameBufferId(object value) {
            this.Value = value;
        }
        public override bool Equals(object obj) {
            if (!(obj is ObsFrameBufferId)) {
                return false;
            }
            return this.Value.Equals(((ObsFrameBufferId)obj).Value);
        }
        public override int GetHashCode() {
            return Value.GetHashCode();
        }
    }

    /// <summary>
    /// Name only feeds ToString and takes no part in equality.
    /// </summary>
    public class ObsGLShaderId {
        public object Value;
        public int Int {
            get { return (int)Value; }
        }
        public string Name;
        public ObsGLShaderId(object value, string name) {
            this.Value = value;
            this.Name = name;
        }
        public override bool Equals(object obj) {
            if (!(obj is ObsGLShaderId)) {
                return false;
            }
            return this.Value.Equals(((ObsGLShaderId)obj).Value);
        }
        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        public override string ToString() {
            return "Shader: " + this.Name;
        }
    }

    public class ObsGLProgramId {
        public object Value;
        public int Int {
            get { return (int)Value; }
        }
        public string Name;
        public ObsGLProgramId(object value, string name) {
            this.Value = value;
            this.Name = name;
        }
        public override bool Equals(object obj) {
            if (!(obj is ObsGLProgramId)) {
                return false;
            }
            return this.Value.Equals(((ObsGLProgramId)obj).Value);
        }
        public override int GetHashCode() {
            return Value.GetHashCode();
        }

        public override string ToString() {
            return "Program: " + this.Name;
        }
    }

    /// <summary>
    /// Draws one subplot into an offscreen framebuffer, then draws that texture back onto the
    /// window at viewport size. The offscreen buffer is four times the viewport rounded up by
    /// ObsMath.NextHigherPowerOfTwo, reduced to fit the GL render buffer limit. A second
    /// framebuffer at the rounded size takes pick passes. When the GL reports that it handles
    /// multisampling, the offscreen step is bypassed and normal drawing goes to the window.
    /// </summary>
    public class MultiSampler {

        public int ViewW {
            get;
            private set;
        }

        public int ViewH {
            get;
            private set;
        }

        public int ViewX {
            get;
            private set;
        }

        public int ViewY {
            get;
            private set;
        }

        private IGL _GL;
        private MultiSamplerShaderProgram _MultiSampler;

        private ObsFrameBufferId _PickFrameBuffer;
        private ObsFrameBufferId _MultiSampleFrameBuffer;
        private ObsBufferId _MultiVertsBuffer;
        private ObsTextureId _MultiTexture;

        /// <summary>
        /// -1 means no vertex array yet. One is generated once and kept when the framebuffers are
        /// rebuilt.
        /// </summary>
        private int _Vao = -1;
        /// <summary>
        /// The _Ms sizes belong to the offscreen multisample buffer. The _Cp sizes are the rounded
        /// viewport, or the viewport itself when bypassing.
        /// </summary>
        private int _MsWidth;
        private int _MsHeight;
        private int _CpWidth;
        private int _CpHeight;
        private GLLimits _Limitations;
        /// <summary>
        /// Integer ratio of multisample width to rounded width. SetMultiSampleFactors divides both
        /// axes by the same amount, so the ratio holds vertically too. It is 1 when bypassing. It
        /// is only meaningful after Viewport has set the sizes, because _CpWidth starts at 0.
        /// </summary>
        public int MultiSampleFactor {
            get { return _MsWidth / _CpWidth; }
        }

        public GLLimits Limitations {
            get {
                if (_Limitations == null) {
                    _Limitations = _GL.IdentifyLimitations();
                }
                return _Limitations;
            }
        }

        private const int _DesiredMultiSampleFactor = 4;

        /// <summary>
        /// Overwritten in the constructor from gl.HandlesMultiSample.
        /// </summary>
        public bool BypassMultiSampling = true;

        /// <summary>
        /// Opaque white, used by RenderMultiSample for both of its clears.
        /// </summary>
        private Color _ToClearMs = new Color(255, 255, 255, 255);

        /// <summary>
        /// The aliased point size limit applies to the enlarged buffer, so it is divided by the
        /// sampling factor. An upper limit of 64 with factor 2 allows 32. Without the aliased query
        /// the cap is 255.
        /// </summary>
        public int MaxAllowedPointSize {
            get {
                if (GLLimits.QueryAliasedPointSizeRange) {
                    return Limitations.AliasedPointSizeRange.Y / MultiSampleFactor;
                }
                return 255;
            }
        }
        public MultiSampler(IGL gl) {
            _GL = gl;
            this.BypassMultiSampling = gl.HandlesMultiSample;
        }
        private bool _ClickPick = false;


        private Color _LastClearColor;
        /// <summary>
        /// Only stores the colour. InitClickPickFrameBuffer uses it to clear a rebuilt multisample
        /// framebuffer.
        /// </summary>
        public void SetClearColor(Color color) {
            this._LastClearColor = color;
        }
        /// <summary>
        /// Rebuilds the framebuffers after a size change. Old framebuffers are deleted, and the
        /// pick buffer is made at the rounded size without interpolation. Unless bypassing, the
        /// multisample buffer is then made at its larger size with interpolation, and its texture
        /// is kept for RenderMultiSample. This method reads ViewW and ViewH, so Viewport sets them
        /// before calling it.
        /// </summary>
        private void InitClickPickFrameBuffer() {
            I("Making frame buffers of size: " + _MsWidth.ToString() + "," + _MsHeight.ToString(), "size");
            
            I("click pick is: " + _ClickPick.ToString(), "size");
            if (_PickFrameBuffer != null) {
                I("Deleting old frame buffers...", "size");
                _GL.DeleteFrameBuffer(_PickFrameBuffer);
            }
            if (_MultiSampleFrameBuffer != null) {
                I("Deleting old frame buffers...", "size");
                _GL.DeleteFrameBuffer(_MultiSampleFrameBuffer);
            }


            ObsTextureId empty;
            _PickFrameBuffer = MakeFrameBuffer(_CpWidth, _CpHeight, false, out empty);
           

            if (BypassMultiSampling) {  
                return;
            }

            _MultiSampleFrameBuffer = MakeFrameBuffer(_MsWidth, _MsHeight, true, out _MultiTexture);
            

            // Each rebuild makes a new blit program and vertex buffer, while the vertex array is
            // reused.
            _MultiSampler = new MultiSamplerShaderProgram(_GL);
            _GL.UseProgram(_MultiSampler.ProgramId);

            _MultiVertsBuffer = _GL.GenBuffer();
            if(_Vao == -1) {
                _Vao = _GL.GenVertexArray();
            }
            this.UpdateMultiSampleVertsForNPOT(ViewW, ViewH);

            // The new multisample buffer is cleared at once with the last stored clear colour.
            _GL.BindFrameBuffer(_MultiSampleFrameBuffer);            
            _GL.ClearColor(this._LastClearColor);
            _GL.Clear(ClearBufferEnum.Color, ClearBufferEnum.Depth);
            
        }

        /// <summary>
        /// Fills a two-triangle quad over the whole clip space, each vertex as x, y, u, v. Its
        /// texture coordinates reach only the part of the texture the viewport covers, starting
        /// from the bottom-left corner. With w 600 and _CpWidth 1024, hi is 600/1024 ≈ 0.586, so
        /// the blit samples the left 58.6% of the texture.
        /// </summary>
        private void UpdateMultiSampleVertsForNPOT(int w, int h) {
            float left = -1;
            float right = 1;
            float top = 1;
            float bottom = -1;
            float hi = (float)w / (float)_CpWidth;
            float low = 0;
            float hv = (float)h / (float)_CpHeight;
            float[] verts = new float[] {
                right, top, hi, hv,
                left, top, low, hv,
                left, bottom, low, low,

                right, top, hi, hv,
                left, bottom, low, low,
                right, bottom, hi, low,
            };
            
            _GL.BindArrayBuffer(_MultiVertsBuffer);            
            _GL.BufferArrayData(verts);                        
            _GL.BindVertexArray(_Vao);
            _GL.EnableVertexArray(0, _MultiVertsBuffer, 4);
            this.I("setting vert hi values to: " + hi.ToString() + "," + hv.ToString(), "wgl2");
        }
        /// <summary>
        /// Creates a framebuffer and a texture of the given size filled from a new Bitmap. It sets
        /// nearest or linear filtering from allowInterp and passes the texture to InitRenderBuffer.
        /// Both bindings are reset to none before returning.
        /// </summary>
        private ObsFrameBufferId MakeFrameBuffer(int width, int height, bool allowInterp,  out ObsTextureId texture ) {
            I("Initializing frame buffer..." + width.ToString() + "," + height.ToString(), "wgl2");
            var frameBuffer = _GL.GenFrameBuffer();
            _GL.BindFrameBuffer(frameBuffer);
            

            texture = _GL.GenTexture();
            _GL.BindTexture2d(texture);

            var bmp = new Bitmap(null, width, height, true);

            _GL.BufferImageData(bmp);
            _GL.TexMagFilter2d(allowInterp);
            _GL.TexMinFilter2d(allowInterp);
            _GL.GenerateMipmap();
            
            _GL.InitRenderBuffer(texture, width, height);

            _GL.BindTexture2d(null);
            _GL.BindFrameBuffer(null);
            
            return frameBuffer;
        }

        /// <summary>
        /// Records the pass type first, even with no framebuffer yet, because Viewport uses it to
        /// choose the scale factor. Pick passes draw into the pick buffer. Normal passes draw to
        /// the window when bypassing, and otherwise into the multisample buffer. The Finish calls
        /// before and after wait for all queued GL work around the switch.
        /// </summary>
        public void SetFrameBuffer(bool clickPick) {
            this._ClickPick = clickPick;
            if (_PickFrameBuffer == null) {
                return;
            }
            _GL.Finish();
            if (clickPick) {
                _GL.BindFrameBuffer(_PickFrameBuffer);
            }
            else {
                if (BypassMultiSampling) {
                    _GL.BindFrameBuffer(null);
                }
                else {
                    _GL.BindFrameBuffer(_MultiSampleFrameBuffer);
                }                
            }
            _GL.Finish();
        }


        /// <summary>
        /// Draws this sampler's offscreen image onto the window. It does nothing when bypassing.
        /// </summary>
        public void RenderMultiSample() {

            if (BypassMultiSampling) {
                return;
            }
            _GL.Finish();
            _GL.UseProgram(_MultiSampler.ProgramId);

            
            // With only alpha writable, this clear makes the bound framebuffer opaque while
            // keeping its colours. It also resets depth.
            _GL.ClearColor(_ToClearMs);
            _GL.ColorMask(false, false, false, true);
            _GL.Clear(ClearBufferEnum.Color, ClearBufferEnum.Depth);            
            // The window framebuffer is then cleared to opaque white with all channels writable,
            // before the texture is drawn over it.
            _GL.BindFrameBuffer(null);

            _GL.ClearColor(_ToClearMs);
            _GL.ColorMask(true, true, true, true);
            _GL.Clear(ClearBufferEnum.Color, ClearBufferEnum.Depth);            
            
            _GL.BindTexture2d(this._MultiTexture);
            _GL.Finish();
            // Mipmaps are regenerated from the newly drawn contents before the texture is sampled.
            _GL.GenerateMipmap();
            
            _GL.Finish();
            _GL.BindVertexArray(_Vao);
            
            _GL.EnableVertexArray(0, _MultiVertsBuffer, 4);
            I("Setting re-render viewport to:" + ViewW.ToString() + "," + ViewH.ToString(), "wgl2");
            // This viewport is unscaled, so the larger texture is reduced to the subplot's size on
            // the window.
            _GL.Viewport(ViewX, ViewY, ViewW, ViewH);
            _GL.Finish();
            // Six vertices, the two triangles uploaded by UpdateMultiSampleVertsForNPOT.
            _GL.DrawArrays(PrimType.Tris, 0, 6);
            _GL.Finish();
        }

        // returns true if sizes changed.
        private bool SetMultiSampleFactors(int width, int height) {
            // When bypassing, both size pairs equal the viewport, and any difference counts as a
            // change.
            if (BypassMultiSampling) {
                var didChange = _CpWidth != width || _CpHeight != height
                    || _MsWidth != width || _MsHeight != height;
                _CpWidth = width;
                _CpHeight = height;
                _MsWidth = width;
                _MsHeight = height;
                return didChange;
            }

            // Otherwise the rounded size is multiplied by 4 and halved on each axis until it fits
            // MaxRenderBufferSize. The larger divisor is used for both axes so the factor stays
            // equal. Example: a viewport rounding to 1024 by 512 with a limit of 2048 gives a
            // desired 4096 by 2048. That makes divideW 2 and divideH 1, so both axes use 2, giving
            // 2048 by 1024 and factor 2.
            int maxFactor = _DesiredMultiSampleFactor;
            _CpWidth = ObsMath.NextHigherPowerOfTwo(width);
            _CpHeight = ObsMath.NextHigherPowerOfTwo(height);

            var desiredW = _CpWidth * maxFactor;
            var desiredH = _CpHeight * maxFactor;

            var divideW = 1;
            var divideH = 1;
            var max = Limitations.MaxRenderBufferSize;
            while (desiredW / divideW > max) {
                divideW *= 2;
            }
            while (desiredH / divideH > max) {
                divideH *= 2;
            }
            var divide = divideW > divideH ? divideW : divideH;
            var actualWidth = desiredW / divide;
            var actualHeight = desiredH / divide;
            // Only the multisample size is compared. This result decides whether Viewport rebuilds
            // the framebuffers.
            var changed = actualWidth != _MsWidth || actualHeight != _MsHeight;

            _MsWidth = actualWidth;
            _MsHeight = actualHeight;
            return changed;

        }

        /// <summary>
        /// Sets the subplot's area in window pixels and the GL viewport in the bound buffer's
        /// pixels. A change in multisample size rebuilds the framebuffers, while a viewport-only
        /// change just refits the blit quad. Outside pick passes the GL viewport is scaled by the
        /// factor: factor 2 turns 10, 20, 600, 400 into 20, 40, 1200, 800.
        /// </summary>
        public void Viewport(int x, int y, int width, int height) {

            // Limits are logged here only when this is their first read.
            if (_Limitations == null) {
                _Limitations = _GL.IdentifyLimitations();
                I("GL Limitations: " + _Limitations?.ToString(),"wgl2");
            }


            var didChangeSize = width != ViewW || height != ViewH;
            var didAdjustMulti = SetMultiSampleFactors(width, height);
            ViewW = width;
            ViewH = height;
            ViewX = x;
            ViewY = y;
            if (didAdjustMulti) {
                this.InitClickPickFrameBuffer();
            }
            else if(didChangeSize && !BypassMultiSampling) {
                this.UpdateMultiSampleVertsForNPOT(width, height);
            }
            var factor = _ClickPick ? 1 : MultiSampleFactor;
            _GL.Finish();
            _GL.Viewport(x * factor, y * factor, width * factor, height * factor);
            _GL.Finish();
        }

        private void I(string message, string tag = "ogl") {
            ObsLogger.RenderLogger.Info(message, tag);
        }


    }

    /// <summary>
    /// Drives OpenGL for plots through IRenderer. Public GL work goes through DoCurrent, so it runs
    /// under the static lock with this control's context current. Creating and deleting resources
    /// is handed to RendererGC, which gets the same lock.
    /// </summary>
    public class Renderer : IRenderer {


        private bool _ShouldUseSmoothStep;
        private bool? _LastUseSmoothStep;

        private RendererGC _MyGC;

        public ObsLogger _Logger;

        private const string TAG = "OpenGL";

        private IGL _GL;


        /// <summary>
        /// The lock is static, so every Renderer and its RendererGC serialise against one another.
        /// </summary>
        public object GlobalLock {
            get {
                return _OpenGLLock;
            }
        }

       
        public int ID {
            get;
            private set;
        }

        public IGLControl Control {
            get {
                return _Control;
            }
        }

        private void I(string message, string tag = "OpenGL") {
            _Logger.Info(message, tag);
        }

        private void D(string message, string tag = "OpenGL") {
            _Logger.Debug(message, tag);
        }

        /// <summary>
        /// Warnings are also written to the console.
        /// </summary>
        private void W(string message, string tag = "OpenGL") {
            OConsole.WriteLine(message);
            _Logger.Warn(message, tag);
        }

        private void E(string message, string tag = "OpenGL") {
            _Logger.Error(message, tag);
        }

        /// <summary>
        /// One sampler per subplot name. SetActiveSubPlot creates each on first use, and this code
        /// never removes them.
        /// </summary>
        private Dictionary<Name, MultiSampler> _MultiSamplers = new Dictionary<Name, MultiSampler>();

       


        private ShaderProgramSet _Shader;
        
        private IGLControl _Control;


        #region renderstate

        private GLState State = new GLState();

        #endregion

        /// <summary>
        /// Assigns an id from the static counter under the global lock. The counter starts at -1,
        /// so the first renderer gets 0. SetAndInitControl makes the control current before any
        /// shader is compiled. Its nested lock is the same one, which the holding thread may
        /// re-enter.
        /// </summary>
        public Renderer(IGLControl control) {
            lock (this.GlobalLock) {
                Renderer.MaxID++;
                this.ID = Renderer.MaxID;
               
                this._GL = control.GLChannel;

                _Logger = new ObsLogger();
                _Logger.Subscribe(ObsLogger.RenderLogger);


                this._MyGC = new RendererGC(ID, _GL, _OpenGLLock);

                I("Creating Renderer R" + this.ID.ToString(), TAG);
                this.SetAndInitControl(control);

                _Shader = ShaderProgram.CreateAllShaders(control.GLChannel);
            }            
        }


        private MultiSampler _ActiveMulti = null;

        /// <summary>
        /// Selects the sampler for a subplot, creating it on first use. A new sampler has a zero
        /// viewport until UpdateVantageState sizes it. With a clear colour given, the area is
        /// cleared to that colour at zero alpha.
        /// </summary>
        public void SetActiveSubPlot(Name name, Color? clear = null) {
            
            if (!_MultiSamplers.ContainsKey(name)) {
                _MultiSamplers.Add(name, new MultiSampler(_GL));
            }
            _ActiveMulti = _MultiSamplers[name];
            // Set also for a subplot that does not clear (a figure's full-window layer), which
            // would otherwise be clipped to the area of the subplot drawn before it.
            _GL.Scissor(_ActiveMulti.ViewX, _ActiveMulti.ViewY, _ActiveMulti.ViewW, _ActiveMulti.ViewH);
            if (clear != null) {
                _GL.ClearColor(clear.Value.WithAlpha(0));
                _GL.Clear(ClearBufferEnum.Color, ClearBufferEnum.Depth );                
            }
        }

        /// <summary>
        /// Makes the control current and enables program-set point sizes and point sprites, then
        /// reads and logs the GL versions. RendererFactory calls this again when a later control is
        /// handed over.
        /// </summary>
        public void SetAndInitControl(IGLControl control) {
            lock (this.GlobalLock) {
                this._Control = control;
                this._Control.MakeCurrent();
                _GL.Enable(EnableEnum.ProgramPointSize);
                _GL.Enable(EnableEnum.PointSprite);

                var ver = _GL.CheckWarnVersionsStatic();
            }
        }

        private static object _OpenGLLock = new object();

        // runs a function with force to make it current if it's not gonna run anyway.
        private void DoCurrent(Action a) {
            // Monitor locks are re-entrant, so nested DoCurrent calls on one thread do not
            // deadlock, as when BufferVao calls BufferArray.
            lock (_OpenGLLock) {
                if (!_Control.IsCurrent) {
                    _Control.MakeCurrent();
                }
                a();
            }
        }

        private T DoCurrent<T>(Func<T> a) {
            lock (_OpenGLLock) {
                if (!_Control.IsCurrent) {
                    _Control.MakeCurrent();
                }
                return a();
            }
        }


        public void MakeCurrent() {
            _Control.MakeCurrent();
        }

        public void ToggleDepthTest(bool enable) {
            DoCurrent(() => {
                if (enable) {
                    _GL.Enable(EnableEnum.DepthTest);                    
                }
                else {
                    _GL.Disable(EnableEnum.DepthTest);
                }
                this._ShouldUseSmoothStep = !enable;
            });            
        }

        /// <summary>
        /// Uploads data[i] into the vao's array buffer i, skipping null arrays, then uploads the
        /// element indices. It records the element count, which RenderVao reads to skip empty vaos.
        /// </summary>
        public void BufferVao(Vao vao, float[][] data, uint[] elements) {
            DoCurrent(() => {

                for (int i = 0; i < data.Length; i++) {
                    BufferArray(vao, i, data[i]);
                }
                BufferElements(vao, elements);

                State.VaoElementLengths[vao] = elements.Length;
            });
        }

        private void BufferArray(Vao vao, int index, float[] data) {
            if (data == null) {
                return;
            }
            DoCurrent(() => {
                _GL.BindArrayBuffer(vao.ArrayBuffers[index]);
                _GL.BufferArrayData(data);
            });
        }

        private void BufferElements(Vao vao, uint[] elements) {
            if (elements == null) {
                return;
            }
            DoCurrent(() => {
                _GL.BindElementBuffer(vao.ElementBuffer);
                _GL.BufferElementData(elements);
            });
        }

        public ObsTextureId BufferBitmapImage(Bitmap image, bool allowInterp) {
            return DoCurrent(() => {
                return BufferImageStatic(_GL, image, allowInterp);
            });
        }

        /// <summary>
        /// Minification filtering is always on, and only magnification follows allowInterp. The new
        /// texture is left bound.
        /// </summary>
        public static ObsTextureId BufferImageStatic(IGLCore gl, Bitmap image, bool allowInterp = true) {
            var texId = gl.GenTexture();
            gl.BindTexture2d(texId);
            gl.BufferImageData(image);

            gl.TexMinFilter2d(true);
            gl.TexMagFilter2d(allowInterp);
            return texId;
        }

        /// <summary>
        /// Uploads float data with nearest filtering. Width is Stride/4, and height is
        /// Values.Length/4 divided by that width: Stride 400 with 40,000 values gives 100 by 100.
        /// </summary>
        public ObsTextureId BufferFloatImage(FloatImageSpec image) {
            return DoCurrent(() => {
                var texId = _GL.GenTexture();
                var elPer = image.Stride / 4;
                var high = image.Values.Length / 4 / elPer;
                _GL.BindTexture2d(texId);
                _GL.TexMinFilter2d(false);
                _GL.TexMagFilter2d(false);

                _GL.BufferImageDataFloats(elPer, high, image.Values);
                return texId;
            });
            

        }


        private bool Allow(VaoType type) {
            return true;
        }
        public void ResetForNewFrame(bool clickPick) {
            DoCurrent(() => {
                if (!_Control.IsCurrent) {
                    this.MakeCurrent();
                }
                // Every subplot draws into the frame buffer bound last, and each subplot's is its
                // own size: the largest (the window-wide one) is bound last, so no subplot's
                // drawing falls outside it when a subplot is added after the first frame.
                foreach (var m in _MultiSamplers.Values.OrderBy(m => m.ViewW * m.ViewH)) {
                    m.SetFrameBuffer(clickPick);
                }
                // Picking clears to the miss colour so empty pixels read back as no item;
                // otherwise the background colour is used with zero alpha. Both passes clear the
                // whole window, so a cell that no plot covers shows no stale content.
                var multiClearColor = clickPick ? PickId.Miss.Color : new Color(0, _BackgroundColor.R, _BackgroundColor.G, _BackgroundColor.B) ;
                // Each sampler stores the colour, so a framebuffer rebuilt during this frame
                // starts from the same background.
                foreach (var m in _MultiSamplers.Values) {
                    m.SetClearColor(multiClearColor);
                }

                // The scissor is widened to the whole window before clearing, since the last
                // SetActiveSubPlot may have left it on one subplot.
                _GL.Scissor(0, 0, this._Control.Width, _Control.Height);
                _GL.ClearColor(multiClearColor);
                _GL.Clear(ClearBufferEnum.Color, ClearBufferEnum.Depth);
                this._Shader.UniformClickPick(clickPick);
            });
        }

        /// <summary>
        /// Created for the first map and reused afterwards, so later maps overwrite the same
        /// texture.
        /// </summary>
        public ObsTextureId ColorMapTextureId { get; private set; }
        public void BufferColorMap(ColorMap map, Interval minMaxB) {
            DoCurrent(() => {
                if (map != null) {
                    var vals = map.GetBytes();

                    if (ColorMapTextureId == null) {
                        ColorMapTextureId = _GL.GenTexture();
                    }

                    // set the texture.
                    _GL.BindTexture2d(ColorMapTextureId);
                    // Uploaded as a texture one texel wide and vals.Length/4 tall: 1,024 bytes
                    // give a height of 256.
                    _GL.BufferImageDataBytes(1, vals.Length / 4, vals);

                    _GL.TexMinFilter2d(true);
                    _GL.TexMagFilter2d(true);

                    this._Shader.UniformColors(map);
                }
                // The range uniform is set even when map is null, so the range can change without
                // re-uploading a map.
                this._Shader.UniformColorMinMax(minMaxB);
               
            });
        }

        public void Finish() {
            DoCurrent(() => {
                _GL.Finish();
            });
        }

        /// <summary>
        /// Each sampler draws its offscreen image onto the window before the control swaps buffers.
        /// </summary>
        public void SwapBuffers() {
            DoCurrent(() => {
                _GL.Finish();
                foreach (var m in _MultiSamplers.Values) {
                    m.RenderMultiSample();
                }
                _GL.Finish();
                this._Control.SwapBuffers();
                _GL.Finish();
            });
        }

        #region vao

        // can read depth at pixel as a float
        public float ReadDepthAtPixel(int x, int y) {
            return DoCurrent(() => {
                return _GL.ReadDepth(x, y);
            });
        }

        public PickId ReadPixel(int x, int y) {
            return DoCurrent(() => {
                // x and y are window pixels, and the GL flips y against the last viewport's
                // height, which the pick pass leaves at one pane's: the whole window is made the
                // viewport first.
                _GL.Viewport(0, 0, _Control.Width, _Control.Height);
                Shorthand.Start("GLReadPixel");
                var color = _GL.ReadPixel(x, y);
                Shorthand.Stop("GLReadPixel");
                Shorthand.Start("IdentifyColor");
                var res = PickId.IdentifyColor(color);
                Shorthand.Stop("IdentifyColor");
                return res;
            });
        }

        /// <summary>
        /// Reads the whole window.
        /// </summary>
        public Bitmap ReadPixels() {
            return ReadPixels(0, 0, this._Control.Width, this._Control.Height);
        }

        public Bitmap ReadPixels(int x, int y, int width, int height) {
            return DoCurrent(() => {
                return _GL.ReadPixels(x, y,width, height);
            });
        }
        #endregion

        /// <summary>
        /// SetActiveSubPlot must come first, because UpdateCameraState sizes _ActiveMulti.
        /// </summary>
        public void UpdateVantageState(CameraState camera, ConversionParameters c) {
            DoCurrent(() => {
                UpdateCameraState(camera);
                _Shader.UniformConversions(c);
            });
        }
        /// <summary>
        /// Viewport runs before the point size cap is read, since the cap depends on the sampling
        /// factor Viewport may change.
        /// </summary>
        private void UpdateCameraState(CameraState state) {
            _ActiveMulti.Viewport(state.ViewPortLeft, state.ViewPortTop, state.ViewPort.Width, state.ViewPort.Height);
            _Shader.UniformViewport(state.ViewPort);
            _Shader.UniformMaxPointSize(_ActiveMulti.MaxAllowedPointSize);
            var proj = state.ProjectionMatrix().ToMatrix4();
            _Shader.UniformProjection(proj);
            var mdv = state.ModelViewMatrix().ToMatrix4();
            _Shader.UniformModelView(mdv);
            _Shader.UniformScreenFrac(state.ScreenArea);

        }
        public Vao CreateVao(VaoType type) {
            return DoCurrent(() => {                
                return _Shader[type].CreateVao(_GL);                
            });
        }

        /// <summary>
        /// Skips vaos with no recorded elements and empty instructions, and brings GL state to the
        /// requested conditions first. Without explicit slots, one slot covers elements 0 to len.
        /// The active sampler's factor goes to the shader program.
        /// </summary>
        public void RenderVao(Vao vao, GlConditions req, VaoRenderInstructions instructions) {
            DoCurrent(() => {
                var len = State.VaoElementLengths[vao];
                if (len == 0) {
                    return;
                }
                if (instructions.IsEmpty()) {
                    return;
                }

                State.EnsureState(req, _GL);
                var slots = instructions.Slots == null ? new Slot[] { new Slot(0, len) } : instructions.Slots;
                _Shader[vao.Format].RenderVao(_GL, this._ActiveMulti.MultiSampleFactor, vao, req, instructions.Prim, slots);


            });
        }

        /// <summary>
        /// Buffer, vertex array and texture lifetimes are handed to RendererGC.
        /// </summary>
        public ObsBufferId GenBuffer() {
            return _MyGC.GenBuffer();
        }

        public void DeleteBuffer(ObsBufferId id) {
            _MyGC.DeleteBuffer(id);
        }

        public int GenVertexArray() {
            return _MyGC.GenVertexArray();
        }

        public void DeleteVertexArray(int id) {
            _MyGC.DeleteVertexArray(id);
        }

        public ObsTextureId GenTexture() {
            return _MyGC.GenTexture();
        }

        public void DeleteTexture(ObsTextureId id) {
            _MyGC.DeleteTexture(id);
        }

        public void FreeGpuResources(bool deleteAll = false) {            
            _MyGC.FreeGpuResources(deleteAll);            
        }



        private static int MaxID = -1;
        
        /// <summary>
        /// Its RGB feeds the normal-pass clear colour in ResetForNewFrame.
        /// </summary>
        private static Color _BackgroundColor = Color.FromArgb(0, Color.FromArgb(250, 250, 255));
    }
}

/*
 * Wraps linked GL shader programs and the uniform values they still need to receive. The base
 * constructor creates the program from a ShaderSource, binds input variable i to attribute
 * location i, links, reports any link log, and records uniform locations, per-input strides and
 * attribute indices. The Uniform* setters send nothing to GL: they queue values in a
 * PendingUniforms, and UseProgram later sends each queued value that the subclass's
 * StandardLocations has a location for, then empties the queue. RenderVao calls UseProgram, binds
 * the VAO and its buffers, points each sampler uniform at its texture unit and draws each slot;
 * the subclasses only choose which uniform names fill those location tables.
 */
namespace ObservatoryLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using ObservatoryLib.Drawing;

    /// <summary>
    /// Wraps an OpenGL program containing shader.
    /// </summary>
    public abstract class ShaderProgram
    {
        /// <summary>
        /// The OpenGL ID of this program.
        /// </summary>
        public ObsGLProgramId ProgramId;

        /// <summary>
        /// Set once by the constructor; CreateVao and the Strides and AttributeLocations tables are
        /// all derived from its InputVariables and Format.
        /// </summary>
        public ShaderSource Source { get; private set; }
        /// <summary>
        /// Mapping of uniform names to locations.
        /// </summary>
        public Dictionary<string, ObsUniformLocation> UniformLocations = new Dictionary<string, ObsUniformLocation>();
        /// <summary>
        /// Stride of each input array in the shader.
        /// </summary>
        public readonly int[] Strides;
        /// <summary>
        /// Mapping of input variable names to indices.
        /// </summary>
        public readonly Dictionary<string, int> AttributeLocations;
        /// <summary>
        /// A null entry in this table means the program has no such uniform, so UseProgram skips
        /// that value and the flush at its end discards it.
        /// </summary>
        protected abstract StandardUniformLocations StandardLocations { get; }

        /// <summary>
        /// Are VAOs supported.
        /// </summary>
        public static bool SupportsVAOs = false;

        /// <summary>
        /// Started when the program is built; the time uniform sent in trippy mode is the seconds
        /// elapsed since then.
        /// </summary>
        private readonly Stopwatch _Watch = Stopwatch.StartNew();
        /// <summary>
        /// Lets the fixed -1 time value go out only on the first UseProgram that happens while
        /// trippy mode is off.
        /// </summary>
        private bool _FirstSend = true;
        /// <summary>
        /// Values queued by the Uniform* setters. They stay here until the next UseProgram, which
        /// sends them and then clears them all.
        /// </summary>
        private PendingUniforms _Uniforms = new PendingUniforms();

        /// <summary>
        /// The order of steps matters: attribute locations must be bound before linking to take
        /// effect, and uniform locations can only be queried once the program is linked.
        /// </summary>
        protected ShaderProgram(ShaderSource source, IGLShader gl)
        {
            Source = source;
            ProgramId = gl.CreateShaderProgram(source.Format, source, out string log);


            // Bind attribute locations
            var vars = source.InputVariables;
            // Input variable i gets attribute location i, so the same index also selects
            // Strides[i], the buffer made at position i in CreateVao, and the entry in
            // AttributeLocations.
            for (int i = 0; i < vars.Length; i++)
            {
                gl.BindAttributeLocation(ProgramId, i, vars[i].Name);
            }
            
            
            gl.LinkProgram(ProgramId, out log);
            // A non-empty link log is printed as a warning and handed to WarnCompatibility, but
            // construction still goes on and no exception is thrown here.
            if (log != null && log.Length > 0)
            {
                OConsole.WriteLine("WARNING: " + log);
                gl.WarnCompatibility(log, "Occurred during program linking.");
            }

            // Each uniform name the source declares is looked up once here; Dictionary.Add throws
            // if the source lists the same name twice.
            foreach (string s in source.UniformNames())
            {
                UniformLocations.Add(s, gl.GetUniformLocation(ProgramId, s));
            }

            // Strides come in input-variable order, so Strides[i] is the stride of the attribute
            // bound to location i.
            Strides = Source.InputVariables
                .Select(i => i.Stride)
                .ToArray();

            // Maps each input name to its attribute index, for example the "vp" lookup in
            // MultiSamplerShaderProgram; a repeated input name makes Add throw.
            AttributeLocations = new Dictionary<string, int>();
            for (int i = 0; i < Source.InputVariables.Length; i++)
                AttributeLocations.Add(Source.InputVariables[i].Name, i);
        }

        /// <summary>
        /// Builds six programs and passes null for the multi-sampler, so ForEachShader in the set
        /// skips that slot and the set's indexer returns null for VaoType.MultiSampler.
        /// </summary>
        public static ShaderProgramSet CreateAllShaders(IGLShader gl)
        {
            return new ShaderProgramSet(
                new PrimitiveShaderProgram(gl),
                new ImageShaderProgram(gl),
                new ValueImageShaderProgram(gl),
                new ImageScreenShaderProgram(gl),
                new CharShaderProgram(gl),
                new PrimScreenShaderProgram(gl),
                multiSampler: null
            );
        }

        public Vao CreateVao(IGL gl)
        {
            // The VAO is bound first so the array setup below is recorded in it. One array buffer
            // is created per input variable and enabled at that index with its stride, then an
            // element buffer is added; the buffers are only created here and get no data.
            var vao = gl.GenVertexArray();
            gl.BindVertexArray(vao);
            // Create array buffer for each input variable
            var strides = Strides;
            int len = strides.Length;
            ObsBufferId[] arrayBuffers = new ObsBufferId[len];
            for (int i = 0; i < len; i++)
            {
                var buff = gl.GenBuffer();
                arrayBuffers[i] = buff;
                gl.EnableVertexArray(i, buff, strides[i]);
            }
            var elementBuffer = gl.GenBuffer();
            return new Vao(Source.Format, vao, elementBuffer, arrayBuffers);
        }

        /// <summary>
        /// The order is: make the program current and send queued uniforms, bind the VAO, assign
        /// samplers, bind the element buffer, then draw.
        /// </summary>
        public void RenderVao(IGL gl, int multiSampleFactor, Vao vao, GlConditions req, PrimType type, Slot[] slots)
        {
            UseProgram(gl, multiSampleFactor);
            gl.BindVertexArray(vao.VaoId);
            // When VAOs are not supported, the VAO does not hold the array setup between draws, so
            // every array buffer is enabled again before each render.
            if (!SupportsVAOs)
            {
                for (int i = 0; i < Strides.Length; i++)
                {
                    gl.EnableVertexArray(i, vao.ArrayBuffers[i], Strides[i]);
                }
            }

            // Each sampler uniform is set to its texture unit number. The lookup in req.Textures
            // throws if req has no texture at that unit, so req must have one for every sampler
            // the program maps; for example, ValueImageShaderProgram needs units 0 and 1.
            foreach (var kvp in ActiveTextureLocations())
            {
                var samplerNum = kvp.Value;
                var loc = kvp.Key;
                var tex = req.Textures[samplerNum];
                gl.Uniform1(loc, samplerNum);
            }

            // Bound after the VAO and just before drawing, so the DrawElements calls below read
            // indices from this VAO's element buffer.
            gl.BindElementBuffer(vao.ElementBuffer);

            // Each slot becomes its own DrawElements call with that slot's start and length; an
            // empty slots array binds everything and draws nothing.
            foreach(var slot in slots)
                gl.DrawElements(type, length: slot.Length, start: slot.Start);
        }

        /// <summary>
        /// Queue the uniform value of the clickPick variable for the next use of this program.
        /// </summary>
        public void UniformClickPick(bool clickPick)
        {
            // Only queued here; the value reaches GL at this program's next UseProgram, where it
            // is combined with the multi-sample factor.
            _Uniforms.ClickPick = clickPick;
        }

        /// <summary>
        /// Queue the uniform values of the color map for the next use of this program.
        /// </summary>
        public void UniformColors(ColorMap map)
        {
            _Uniforms.Colors = map;
        }

        /// <summary>
        /// Queued as a value range; UseProgram sends it as a two-component uniform of Min then Max.
        /// </summary>
        public void UniformColorMinMax(Interval cmm)
        {
            _Uniforms.ColorMinMax = cmm;
        }

        /// <summary>
        /// Queued area; UseProgram turns it into a four-component vector with GetAsVector4 before
        /// sending it.
        /// </summary>
        public void UniformScreenFrac(RectangularArea area)
        {
            _Uniforms.ScreenFrac = area;
        }

        /// <summary>
        /// Queued size; UseProgram sends Width and Height as a two-component uniform.
        /// </summary>
        public void UniformViewport(Size size)
        {
            _Uniforms.Viewport = size;
        }
        
        /// <summary>
        /// Queue the uniform values of the conversion variables for the next use of this program.
        /// </summary>
        public void UniformConversions(ConversionParameters c)
        {
            // Queued parameters; UseProgram sends both the three-component factors and the
            // three-component offsets taken from them.
            _Uniforms.Conversion = c;
        }

        /// <summary>
        /// Queued model-view matrix; only programs with a model-view location send it.
        /// </summary>
        public void UniformModelView(Matrix4 mv)
        {
            _Uniforms.ModelView = mv;
        }

        /// <summary>
        /// Queued projection matrix; only programs with a projection location send it.
        /// </summary>
        public void UniformProjection(Matrix4 pj)
        {
            _Uniforms.Projection = pj;
        }

        /// <summary>
        /// The int is stored in the nullable float field, so UseProgram sends it as a float
        /// uniform.
        /// </summary>
        public void UpdateUniformMaxPointSize(int mps)
        {
            _Uniforms.MaxPointSize = mps;
        }

        /// <summary>
        /// Call to set the current shader.
        /// </summary>
        public void UseProgram(IGL gl, int multiSampleFactor)
        {
            // The program is made current first so that the uniform calls below apply to this
            // program and not to whichever one was current before.
            gl.UseProgram(ProgramId);

            // Click-pick and the multi-sample factor share one float: the whole part is the flag
            // and each factor step adds 0.1. For example, true with factor 4 sends 1.4, and false
            // with factor 2 sends 0.2.
            if (_Uniforms.ClickPick.HasValue && StandardLocations.ClickPick != null)
            {
                var bValue = _Uniforms.ClickPick.Value;
                float clickPick = bValue ? 1f : 0f;
                clickPick += multiSampleFactor * 0.1f;
                gl.Uniform1f(StandardLocations.ClickPick, clickPick);
            }
            // Only the too-low location is checked before all five colors are sent; in every
            // subclass shown the five color locations are either all set or all null.
            if (_Uniforms.Colors != null && StandardLocations.TooLo != null)
            {
                ColorMap map = _Uniforms.Colors;
                gl.Uniform4(StandardLocations.TooLo, map.TooLowColor.ToVector4());
                gl.Uniform4(StandardLocations.TooHi, map.TooHighColor.ToVector4());
                gl.Uniform4(StandardLocations.PosInf, map.PosInfColor.ToVector4());
                gl.Uniform4(StandardLocations.NegInf, map.NegInfColor.ToVector4());
                gl.Uniform4(StandardLocations.NanColor, map.NaNColor.ToVector4());
            }
            // Sent as (Min, Max) in one two-component uniform.
            if (_Uniforms.ColorMinMax.HasValue && StandardLocations.ColorMinMax != null)
            {
                Interval i = _Uniforms.ColorMinMax.Value;
                gl.Uniform2(StandardLocations.ColorMinMax, i.Min, i.Max);
            }
            if (_Uniforms.ScreenFrac != null && StandardLocations.ScreenFrac != null)
            {
                var screenResult = _Uniforms.ScreenFrac;
                var screenFracVector = screenResult.GetAsVector4();
                gl.Uniform4(StandardLocations.ScreenFrac, screenFracVector);
            }
            // The queued viewport is always removed by the flush below, even when this program has
            // no viewport location.
            if (_Uniforms.Viewport.HasValue)
            {
                Size s = _Uniforms.Viewport.Value;
                if (StandardLocations.ViewportSize != null)
                    gl.Uniform2(StandardLocations.ViewportSize, s.Width, s.Height);
            }
            // Only the factors location is checked before the offsets are sent too; in every
            // subclass shown the two are either both set or both null.
            if (_Uniforms.Conversion.HasValue && StandardLocations.ConversionFactors != null)
            {
                var c = _Uniforms.Conversion.Value;
                gl.Uniform3(StandardLocations.ConversionFactors, c.Factors());
                gl.Uniform3(StandardLocations.ConversionOffsets, c.Offsets());
            }
            if (_Uniforms.ModelView.HasValue && StandardLocations.ModelView != null)
            {
                gl.UniformMatrix4(StandardLocations.ModelView, _Uniforms.ModelView.Value);
            }
            if (_Uniforms.Projection.HasValue && StandardLocations.ProjMatrix != null)
            {
                gl.UniformMatrix4(StandardLocations.ProjMatrix, _Uniforms.Projection.Value);
            }
            if (_Uniforms.MaxPointSize.HasValue && StandardLocations.MaxPointSize != null)
            {
                gl.Uniform1f(StandardLocations.MaxPointSize, _Uniforms.MaxPointSize.Value);
            }

            // We take seconds mod 2*PI to avoid float-precision issues in sine function.
            double seconds = (_Watch.Elapsed.TotalSeconds * 1.0) % (2.0 * Math.PI);
            // Read from the config on every UseProgram, so changing the setting takes effect at
            // the next use.
            bool trippy = Config.Get().BoolValueOf("Trippy", false);
            // Only CharShaderProgram maps a time location. In trippy mode the time is sent on
            // every use, for example 10 s elapsed sends 10 mod 6.283 ≈ 3.717; otherwise -1 is sent
            // once and then nothing more.
            if (StandardLocations.Time != null)
            {
                if (trippy)
                    gl.Uniform1f(StandardLocations.Time, (float)seconds);
                else if (_FirstSend)
                {
                    _FirstSend = false;
                    gl.Uniform1f(StandardLocations.Time, -1.0f);
                }
            }

            // Clears every queued value, sent or not. A uniform that is not queued again before
            // the next use keeps whatever value GL last received for this program.
            _Uniforms.Flush();
        }

        /// <summary>
        /// Maps each sampler uniform's location to the texture unit number that RenderVao assigns
        /// to it.
        /// </summary>
        protected abstract Dictionary<ObsUniformLocation, int> ActiveTextureLocations();

    }

    /// <summary>
    /// World primitives: sampler "ctxt" on unit 0, and every standard uniform except time.
    /// </summary>
    public class PrimitiveShaderProgram : ShaderProgram
    {
        /// <summary>
        /// Both tables are built on first use and then reused; they depend on UniformLocations,
        /// which is filled in the base constructor.
        /// </summary>
        private Dictionary<ObsUniformLocation, int> _ActiveTxLocs;
        private StandardUniformLocations _StandardLocs;

        public PrimitiveShaderProgram(IGLShader gl) : base(new PrimitiveShaderSource(), gl)
        {
            
        }

        /// <summary>
        /// The index lookup throws KeyNotFoundException if the source declares no "ctxt" uniform.
        /// </summary>
        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            if (_ActiveTxLocs == null)
            {
                _ActiveTxLocs = new Dictionary<ObsUniformLocation, int> {
                    { UniformLocations["ctxt"], 0 }
                };
            }
            return _ActiveTxLocs;
        }

        /// <summary>
        /// Location of number of distinct colors uniform
        /// </summary>
        public ObsUniformLocation NumberDistinctColorsLocation => UniformLocations["ndc"];

        /// <summary>
        /// Built once on first read; each name lookup throws if the source lacks that uniform, so
        /// the source's uniform names must include every name listed here.
        /// </summary>
        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                    conversionFactors: UniformLocations["conf"],
                    conversionOffsets: UniformLocations["cono"],
                    clickPick: UniformLocations["cp"],
                    tooLo: UniformLocations["toolo"],
                    tooHi: UniformLocations["toohi"],
                    posInf: UniformLocations["posinf"],
                    negInf: UniformLocations["neginf"],
                    nanColor: UniformLocations["nancolor"],
                    screenFrac: UniformLocations["sf"],
                    colorMinMax: UniformLocations["cmm"],
                    viewportSize: UniformLocations["vSize"],
                    modelView: UniformLocations["mv"],
                    projMatrix: UniformLocations["pj"],
                    maxPointSize: UniformLocations["mps"],
                    time: null
                    );
                return _StandardLocs;
            }
        }
    }

    /// <summary>
    /// World images: sampler "txt" on unit 0; it has no color-map, color-range or point-size
    /// uniforms, so those queued values are dropped for it.
    /// </summary>
    public class ImageShaderProgram : ShaderProgram
    {
        private Dictionary<ObsUniformLocation, int> _ActiveTxLocs;
        private StandardUniformLocations _StandardLocs;

        public ImageShaderProgram(IGLShader gl) : base(new ImageShaderSource(), gl)
        {
        }

        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            if (_ActiveTxLocs == null)
            {
                _ActiveTxLocs = new Dictionary<ObsUniformLocation, int> {
                    { UniformLocations["txt"], 0 }
                };
            }
            return _ActiveTxLocs;
        }

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: UniformLocations["conf"],
                        conversionOffsets: UniformLocations["cono"],
                        clickPick: UniformLocations["cp"],
                        tooLo: null,
                        tooHi: null,
                        posInf: null,
                        negInf: null,
                        nanColor: null,
                        screenFrac: UniformLocations["sf"],
                        colorMinMax: null,
                        viewportSize: UniformLocations["vSize"],
                        modelView: UniformLocations["mv"],
                        projMatrix: UniformLocations["pj"],
                        maxPointSize: null,
                        time: null
                        );
                return _StandardLocs;
            }
        }
    }

    /// <summary>
    /// Value images use two samplers: "txt" on unit 0 and "ctxt" on unit 1, so requests for them
    /// must supply textures at both units.
    /// </summary>
    public class ValueImageShaderProgram : ShaderProgram
    {
        private Dictionary<ObsUniformLocation, int> _ActiveTxLocs;
        private StandardUniformLocations _StandardLocs;

        public ValueImageShaderProgram(IGLShader gl) : base(new ValueImageShaderSource(), gl)
        {
            
        }

        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            if (_ActiveTxLocs == null)
            {
                _ActiveTxLocs = new Dictionary<ObsUniformLocation, int> {
                    { UniformLocations["txt"], 0 },
                    { UniformLocations["ctxt"], 1 }
                };
            }
            return _ActiveTxLocs;
        }

        /// <summary>
        /// Location of number of distinct colors uniform
        /// </summary>
        public ObsUniformLocation NumberDistinctColorsLocation => UniformLocations["ndc"];

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: UniformLocations["conf"],
                        conversionOffsets: UniformLocations["cono"],
                        clickPick: UniformLocations["cp"],
                        tooLo: UniformLocations["toolo"],
                        tooHi: UniformLocations["toohi"],
                        posInf: UniformLocations["posinf"],
                        negInf: UniformLocations["neginf"],
                        nanColor: UniformLocations["nancolor"],
                        screenFrac: UniformLocations["sf"],
                        colorMinMax: UniformLocations["cmm"],
                        viewportSize: UniformLocations["vSize"],
                        modelView: UniformLocations["mv"],
                        projMatrix: UniformLocations["pj"],
                        maxPointSize: null,
                        time: null
                        );
                return _StandardLocs;
            }
        }
    }

    

    /// <summary>
    /// Text: sampler "txt" on unit 0. The queued viewport goes to "wSize", and this is the only
    /// program given a time location ("T").
    /// </summary>
    public class CharShaderProgram : ShaderProgram
    {
        private Dictionary<ObsUniformLocation, int> _ActiveTxLocs;
        private StandardUniformLocations _StandardLocs;

        public CharShaderProgram(IGLShader gl) : base(new CharShaderSource(), gl)
        {            
        }

        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            // active tx locations -> sampler num
            if (_ActiveTxLocs == null)
            {
                _ActiveTxLocs = new Dictionary<ObsUniformLocation, int> {
                    { UniformLocations["txt"], 0 }
                };
            }
            return _ActiveTxLocs;
        }

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: null,
                        conversionOffsets: null,
                        clickPick: UniformLocations["cp"],
                        tooLo: null,
                        tooHi: null,
                        posInf: null,
                        negInf: null,
                        nanColor: null,
                        screenFrac: null,
                        colorMinMax: null,
                        viewportSize: UniformLocations["wSize"],
                        modelView: null,
                        projMatrix: null,
                        maxPointSize: null,
                        time: UniformLocations["T"]
                        );
                return _StandardLocs;
            }
        }
    }

    /// <summary>
    /// Screen primitives: sampler "ctxt" on unit 0, with color, color-range and point-size uniforms
    /// but no conversion, screen fraction, model-view or projection.
    /// </summary>
    public class PrimScreenShaderProgram : ShaderProgram
    {
        private Dictionary<ObsUniformLocation, int> _ActiveTxLocs;
        private StandardUniformLocations _StandardLocs;

        public PrimScreenShaderProgram(IGLShader gl) : base(new PrimitiveScreenShaderSource(), gl)
        {
            
        }

        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            // active tx locations -> sampler num
            if (_ActiveTxLocs == null)
            {
                _ActiveTxLocs = new Dictionary<ObsUniformLocation, int> {
                    { UniformLocations["ctxt"], 0 }
                };
            }
            return _ActiveTxLocs;
        }

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: null,
                        conversionOffsets: null,
                        clickPick: UniformLocations["cp"],
                        tooLo: UniformLocations["toolo"],
                        tooHi: UniformLocations["toohi"],
                        posInf: UniformLocations["posinf"],
                        negInf: UniformLocations["neginf"],
                        nanColor: UniformLocations["nancolor"],
                        screenFrac: null,
                        colorMinMax: UniformLocations["cmm"],
                        viewportSize: UniformLocations["vSize"],
                        modelView: null,
                        projMatrix: null,
                        maxPointSize: UniformLocations["mps"],
                        time: null
                        );
                return _StandardLocs;
            }
        }
    }

    /// <summary>
    /// Screen images: sampler "txt" on unit 0; only the click-pick and viewport uniforms are sent.
    /// </summary>
    public class ImageScreenShaderProgram : ShaderProgram
    {
        private Dictionary<ObsUniformLocation, int> _ActiveTxLocs;
        private StandardUniformLocations _StandardLocs;

        public ImageScreenShaderProgram(IGLShader gl) : base(new ImageScreenShaderSource(), gl)
        {
            
        }

        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            if (_ActiveTxLocs == null)
            {
                _ActiveTxLocs = new Dictionary<ObsUniformLocation, int> {
                    { UniformLocations["txt"], 0 }
                };
            }
            return _ActiveTxLocs;
        }

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: null,
                        conversionOffsets: null,
                        clickPick: UniformLocations["cp"],
                        tooLo: null,
                        tooHi: null,
                        posInf: null,
                        negInf: null,
                        nanColor: null,
                        screenFrac: null,
                        colorMinMax: null,
                        viewportSize: UniformLocations["vSize"],
                        modelView: null,
                        projMatrix: null,
                        maxPointSize: null,
                        time: null
                        );
                return _StandardLocs;
            }
        }
    }

    /// <summary>
    /// Every standard location is null, so UseProgram only makes this program current and discards
    /// the queued values; ActiveTextureLocations throws, so RenderVao cannot run with this program.
    /// </summary>
    public class MultiSamplerShaderProgram : ShaderProgram
    {
        private StandardUniformLocations _StandardLocs;
        public MultiSamplerShaderProgram(IGLShader gl) : base(new MultiSampleShaderSource(), gl)
        {
        }

        /// <summary>
        /// The attribute index of the "vp" input; the lookup throws if the source has no such
        /// input.
        /// </summary>
        public int PositionAttributeIndex => AttributeLocations["vp"];

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: null,
                        conversionOffsets: null,
                        clickPick: null,
                        tooLo: null,
                        tooHi: null,
                        posInf: null,
                        negInf: null,
                        nanColor: null,
                        screenFrac: null,
                        colorMinMax: null,
                        viewportSize: null,
                        modelView: null,
                        projMatrix: null,
                        maxPointSize: null,
                        time: null
                        );
                return _StandardLocs;
            }
        }

        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            throw new NotSupportedException();
        }
    }

    public class SymbolShaderProgram : ShaderProgram
    {
        private StandardUniformLocations _StandardLocs;
        public SymbolShaderProgram(IGLShader gl) : base(null, gl)
        {
        }

        /// <summary>
        /// These named locations are exposed because StandardLocations maps nothing for this
        /// program, so none of the queued uniforms ever reach it.
        /// </summary>
        public ObsUniformLocation ModelViewLocation => UniformLocations[SymbolShaderSource.ModelViewName];
        public ObsUniformLocation ProjMatrixLocation => UniformLocations[SymbolShaderSource.ProjMatrixName];
        public ObsUniformLocation ForegroundSamplerLocation => UniformLocations[SymbolShaderSource.ForegroundSamplerName];
        public ObsUniformLocation BackgroundSamplerLocation => UniformLocations[SymbolShaderSource.BackgroundSamplerName];

        protected override StandardUniformLocations StandardLocations
        {
            get
            {
                if (_StandardLocs == null)
                    _StandardLocs = new StandardUniformLocations(
                        conversionFactors: null,
                        conversionOffsets: null,
                        clickPick: null,
                        tooLo: null,
                        tooHi: null,
                        posInf: null,
                        negInf: null,
                        nanColor: null,
                        screenFrac: null,
                        colorMinMax: null,
                        viewportSize: null,
                        modelView: null,
                        projMatrix: null,
                        maxPointSize: null,
                        time: null
                        );
                return _StandardLocs;
            }
        }

        /// <summary>
        /// Throws, so RenderVao cannot run with this program.
        /// </summary>
        protected override Dictionary<ObsUniformLocation, int> ActiveTextureLocations()
        {
            throw new NotSupportedException();
        }
    }
}

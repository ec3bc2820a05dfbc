/*
 * Supplies the GLSL programs, vertex layout and uniform declarations for drawing text glyphs as
 * textured quads placed in window pixels. The shader bodies use the uniform and attribute names
 * from the constants here without declaring them, so renaming a constant means editing the shader
 * text too. The vertex stage maps pixels to clip space, chooses colours and scales the stencil;
 * the fragment stage clips to the stencil and blends foreground into background by glyph coverage.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class CharShaderSource : ShaderSource
    {
        public override VaoType Format => VaoType.Char;

        public const string ViewportSize = "wSize";
        public const string Time = "T";
        public const string SamplerName = "txt";
        public const string ClickPickName = "cp"; // mod 1 * 10 = stencil zoom

        public const string VertexPositionName = "vp";
        public const string TextureCoordName = "tx";
        public const string TexPerPixName = "tpp";
        public const string ForeColorName = "fColor";
        public const string BackColorName = "bColor";
        public const string VisibilityName = "vis";
        public const string ClickIdName = "cl";
        public const string StencilName = "stn";

        /// <summary>
        /// Per-vertex inputs in buffer order, each with its component count: 2+2+2+4+4+1+3+4 = 22
        /// per vertex. The index properties below are computed from this array on every read, so
        /// reordering it shifts them.
        /// </summary>
        public static VertexAttribute[] VertexInputs = {
            new VertexAttribute(VertexPositionName, 2), 
            new VertexAttribute(TextureCoordName, 2), 
            new VertexAttribute(TexPerPixName, 2), 
            new VertexAttribute(ForeColorName, 4), 
            new VertexAttribute(BackColorName, 4), 
            new VertexAttribute(VisibilityName, 1), 
            new VertexAttribute(ClickIdName, 3), 
            new VertexAttribute(StencilName, 4) 
        };

        public static int VertexPositionAttribute { get { return IndexOf(VertexInputs, VertexPositionName); } }
        public static int TextureCoordAttribute { get { return IndexOf(VertexInputs, TextureCoordName); } }
        public static int TexPerPixelCoordAttribute { get { return IndexOf(VertexInputs, TexPerPixName); } }
        public static int ForeColorAttribute { get { return IndexOf(VertexInputs, ForeColorName); } }
        public static int BackColorAttribute { get { return IndexOf(VertexInputs, BackColorName); } }
        public static int VisibilityAttribute { get { return IndexOf(VertexInputs, VisibilityName); } }
        public static int VertexClickIdAttribute { get { return IndexOf(VertexInputs, ClickIdName); } }
        public static int StencilAttribute { get { return IndexOf(VertexInputs, StencilName); } }

        public override VertexAttribute[] InputVariables => VertexInputs;

        public override Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>{ 
                { ViewportSize, "vec2" },
                { ClickPickName, "float" },
                { Time, "float" } };
        }

        public override Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>{ 
                { SamplerName, "sampler2D" } };
        }

        /// <summary>
        /// Maps pixel positions (origin top left, y down) to clip space at depth -1: with wSize
        /// (800,600), vp (400,150) gives (0, 0.5). When T is not negative, sines of time and
        /// position shift each vertex by up to 0.003 clip units. A cp of 1 or more paints both
        /// colours with the click id. The fractional part of cp times ten scales the stencil and
        /// window size: cp 0.2 gives 2, cp 1.0 gives 0.
        /// </summary>
        protected override string VertexBody()
        {
            return @"
varying vec2 txF;
varying vec2 hp;
varying vec4 fc;
varying vec4 bc;
varying float vs;
varying vec4 stns;
varying vec2 ws;
varying float dtime;

void main() {
    txF = tx;

    if (T < 0)
    {
        gl_Position = vec4(2.0*vp.x/wSize.x-1.0, 1.0-2.0*vp.y/wSize.y, -1.0, 1.0);
    }
    else
    {
        float tripx = 0.003 * sin(T + 6.28 * 2 * vp.x/wSize.x);
        float tripy = 0.003 * sin(2.0 * T + 6.28 * 2 * vp.y/wSize.y);
        gl_Position = vec4(tripx + 2.0*vp.x/wSize.x-1.0, tripy + 1.0-2.0*vp.y/wSize.y, -1.0, 1.0);
    }

    hp = vec2(tpp.x, tpp.y);
    
    if (cp >= 1.0)
    {
        fc = vec4(cl, 1.0);
        bc = vec4(cl, 1.0);
    }
    else
    {
        fc = fColor;
        bc = bColor;
    }
    
    float ms = 10.0 * mod(cp, 1.0);

    vs = vis;
    stns = stn * ms;
    ws = wSize * ms;
    dtime = T;
}";
        }

        /// <summary>
        /// A negative stencil bound disables that side; z and w are measured down from the top of
        /// the scaled window. Red coverage p passes through smoothstep between v0 and v1, which
        /// spread with tpp.x and are clamped to 0.1 and 0.9 (tpp.x 0.001 gives 0.4 and 0.7). The
        /// squared result blends from fColor at low p to bColor at high p.
        /// </summary>
        protected override string FragmentBody()
        {
            return @"
varying vec2 txF;         
varying vec2 hp;       
varying vec4 fc;
varying vec4 bc;
varying float vs;
varying vec4 stns;
varying vec2 ws;
varying float dtime;

void main() {

    if (vs < 0.5)
        discard;

    if (stns.x >= 0.0 && gl_FragCoord.x < stns.x) 
        discard;
    if (stns.y >= 0.0 && gl_FragCoord.x > stns.y)
        discard;
    if (stns.z >= 0.0 && (ws.y - gl_FragCoord.y) < stns.z)
        discard;
    if (stns.w >= 0.0 && (ws.y - gl_FragCoord.y) > stns.w)
        discard;

    float fudge = 100.0;
    float v0 = 0.5 - fudge*hp.x;
    float v1 = 0.5 + 2.0*fudge*hp.x;
    
    if (v0 < 0.1)
        v0 = 0.1;
    if (v1 > 0.9)
        v1 = 0.9;

    float p = texture2D(txt, txF).r;
    // TODO: BOLDNESS
    //float bld = sin(dtime) * 0.2;
    //float p = texture2D(txt, txF).r * (1 - bld) + bld;
    
    float v = -1.0;
    if (p > v1)
        v = 1.0;
    if (p < v0)
        v = 0.0;
    else
        v = smoothstep(v0, v1, p);

    v = v * v;
    gl_FragColor = vec4(
        fc.r + v*(bc.r-fc.r),
        fc.g + v*(bc.g-fc.g),
        fc.b + v*(bc.b-fc.b),
        fc.a + v*(bc.a-fc.a));
    
}";
        }
    }
}

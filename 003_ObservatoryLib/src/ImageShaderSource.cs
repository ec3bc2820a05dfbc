/*
 * Supplies the GLSL programs and layout for textured images placed in world space. Each vertex is
 * scaled and offset per axis and projected through the model-view and projection matrices. The
 * result is remapped into a sub-rectangle of the viewport. Fragments then go through the same
 * visibility, stencil and click-pick handling as the screen-space shaders. The uniform
 * dictionaries declare every name the bodies use but do not declare themselves.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ImageShaderSource : ShaderSource
    {
        public override VaoType Format => VaoType.WorldImage;

        public const string ModelViewName = "mv";
        public const string ProjMatrixName = "pj";
        public const string ClickPickName = "cp";
        public const string ScreenFracName = "sf";

        public const string ConversionFactorsName = "conf";
        public const string ConversionOffsetsName = "cono";
        public const string ViewportName = "vSize";

        public const string SamplerTxtName = "txt";

        public const string TooLoColorName = "toolo";
        public const string TooHiColorName = "toohi";
        public const string PosInfColorName = "posinf";
        public const string NegInfColorName = "neginf";
        public const string NanColorName = "nancolor";

        public const string ColorMinMaxName = "cmm";
        public const string NumberDistinctColorsName = "ndc";

        public const string VertexPositionName = "vp";
        public const string TextureCoordName = "tx";
        public const string VertexClickIdName = "cl";
        public const string VisibilityName = "vis";
        public const string StencilName = "stn";

        /// <summary>
        /// Unlike the screen shaders, the position here has three components, so a vertex spans
        /// 3+2+3+1+4 = 13 components.
        /// </summary>
        public static VertexAttribute[] VertexInputs = {
            new VertexAttribute(VertexPositionName, 3), 
            new VertexAttribute(TextureCoordName, 2), 
            new VertexAttribute(VertexClickIdName, 3), 
            new VertexAttribute(VisibilityName, 1),
            new VertexAttribute(StencilName, 4)
        };

        public static int VertexPositionAttribute { get { return IndexOf(VertexInputs, VertexPositionName); } }
        public static int TextureCoordAttribute { get { return IndexOf(VertexInputs, TextureCoordName); } }
        public static int VertexClickIdAttribute { get { return IndexOf(VertexInputs, VertexClickIdName); } }
        public static int VisibilityAttribute { get { return IndexOf(VertexInputs, VisibilityName); } }
        public static int StencilAttribute { get { return IndexOf(VertexInputs, StencilName); } }

        public override VertexAttribute[] InputVariables => VertexInputs;

        public override Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>{
                { ModelViewName, "mat4" },
                { ProjMatrixName, "mat4" },
                { ScreenFracName, "vec4" },
                { ConversionFactorsName, "vec3" },
                { ConversionOffsetsName, "vec3" },
                { ViewportName, "vec2" },
                { ClickPickName, "float" }};
        }

        public override Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>{ 
                { SamplerTxtName, "sampler2D" },
                { TooLoColorName, "vec4" }, 
                { TooHiColorName, "vec4" },
                { PosInfColorName, "vec4" },
                { NegInfColorName, "vec4" },
                { NanColorName, "vec4" },
                { ColorMinMaxName, "vec2" },
                { NumberDistinctColorsName, "float" }
            };
        }

        /// <summary>
        /// World position is vp*conf + cono per axis, then pj*mv. Writing sf.x*w + sf.y*x keeps the
        /// value after perspective division at sf.x + sf.y*x_ndc, and the same holds for y with
        /// sf.z and sf.w. So sf (0,1,0,1) leaves the image in place, while sf.x = sf.y = 0.5
        /// squeezes x from -1..1 into the right half, 0..1. ms scales the stencil as in the screen
        /// shaders.
        /// </summary>
        protected override string VertexBody()
        {
            return @"
varying float cp2;
varying vec2 txF;
varying float vs;
varying vec3 clf;
varying vec4 stns;
varying vec2 ws;

void main() {
    clf = cl;
    cp2=cp;
    txF = tx;
    
    float x = vp.x*conf.x + cono.x;
    float y = vp.y*conf.y + cono.y;
    float z = vp.z*conf.z + cono.z;

    vec4 p = pj * (mv * vec4(x, y, z, 1.0));
    gl_Position = vec4(sf.x*p.w+sf.y*p.x, sf.z*p.w+sf.w*p.y,p.z,p.w);
    
    float ms = 10.0 * mod(cp, 1.0);

    vs = vis;
    stns = stn * ms;
    ws = vSize * ms;
}";
        }

        /// <summary>
        /// Only vis at or below zero discards here. The texel's colour is kept but its alpha is
        /// replaced by vis, so vis between 0 and 1 fades the image. In pick mode the opaque click
        /// id is written instead.
        /// </summary>
        protected override string FragmentBody()
        {
            return @"
varying float cp2;
varying vec2 txF;                
varying vec3 clf;
varying float vs;
varying vec4 stns;
varying vec2 ws;

void main() {
    
    if (vs <= 0.0)
        discard;

    if (stns.x >= 0.0 && gl_FragCoord.x < stns.x) 
        discard;
    if (stns.y >= 0.0 && gl_FragCoord.x > stns.y)
        discard;
    if (stns.z >= 0.0 && (ws.y-gl_FragCoord.y) < stns.z)
        discard;
    if (stns.w >= 0.0 && (ws.y-gl_FragCoord.y) > stns.w)
        discard;

    if (cp2 >= 1.0)
        gl_FragColor = vec4(clf, 1.0);
    else
    { 
        vec4 rgb = texture2D(txt, txF);
        gl_FragColor = vec4(rgb.r, rgb.g, rgb.b, vs);
        //gl_FragColor = texture2D(txt, txF);
        //gl_FragColor.a = vs;
    }
       

}";
        }
    }
}

/*
 * Declares the GLSL program that draws a world-space image whose texels encode values. The vertex
 * stage converts and projects the corners and forwards the texture coordinate, click id,
 * visibility and stencil. The fragment stage reads the value texture and maps it to a color
 * through a ramp texture, or outputs the click id while picking.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ValueImageShaderSource : ShaderSource
    {
        /// <summary>
        /// Position 3, texture coordinate 2, click id 3, visibility 1 and stencil 4. The Attribute
        /// properties below look up indices in this order.
        /// </summary>
        public static VertexAttribute[] VertexInputs = new[]
        {
            new VertexAttribute(VertexPositionName, 3),
            new VertexAttribute(TextureCoordName, 2),
            new VertexAttribute(VertexClickIdName, 3),
            new VertexAttribute(VisibilityName, 1),
            new VertexAttribute(StencilName, 4)
        };

        public override VaoType Format
        {
            get { return VaoType.WorldValueImage; }
        }

        public const string ModelViewName = "mv";
        public const string ProjMatrixName = "pj";
        public const string ClickPickName = "cp";
        public const string ScreenFracName = "sf";
        public const string ConversionFactorsName = "conf";
        public const string ConversionOffsetsName = "cono";
        public const string ViewportName = "vSize";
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
        public const string SamplerName = "txt";
        public const string ColorSamplerName = "ctxt";

        /// <summary>
        /// Each of these properties does a linear lookup through ShaderSource.IndexOf on every
        /// read. Position resolves to 0, texture coordinate to 1, click id to 2 and visibility to
        /// 3, and stencil has no property.
        /// </summary>
        public static int VertexPositionAttribute
        {
            get { return ShaderSource.IndexOf(VertexInputs, VertexPositionName); }
        }
        public static int TextureCoordAttribute
        {
            get { return ShaderSource.IndexOf(VertexInputs, TextureCoordName); }
        }
        public static int VertexClickIdAttribute
        {
            get { return ShaderSource.IndexOf(VertexInputs, VertexClickIdName); }
        }
        public static int VisibilityAttribute
        {
            get { return ShaderSource.IndexOf(VertexInputs, VisibilityName); }
        }

        public override VertexAttribute[] InputVariables
        {
            get { return VertexInputs; }
        }

        /// <summary>
        /// Unlike the primitive shader, there is no mps uniform, because this program draws no
        /// points.
        /// </summary>
        public override Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>
            {
                {ModelViewName, "mat4" }, 
                {ProjMatrixName, "mat4"},
                {ScreenFracName, "vec4"}, 
                {ConversionFactorsName, "vec3"},
                {ConversionOffsetsName, "vec3"},
                {ClickPickName, "float" },
                {ViewportName,"vec2"}
            };
        }

        public override Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>
            {
                {SamplerName, "sampler2D"},
                {ColorSamplerName, "sampler2D"},
                {TooLoColorName, "vec4"},
                {TooHiColorName, "vec4"},
                {PosInfColorName, "vec4"},
                {NegInfColorName, "vec4"},
                {NanColorName, "vec4"},
                {ColorMinMaxName, "vec2"},
                {NumberDistinctColorsName, "float"}
            };
        }

        /// <summary>
        /// Uses the same conversion as the primitive shader, vp*conf + cono, followed by projection
        /// and the sf rescale. ms = 10*mod(cp,1) always scales the stencil and vSize, including
        /// while picking. For example, cp = 0.1 gives ms = 1 and leaves both unchanged.
        /// </summary>
        protected override string VertexBody()
        {
            return
@"
varying float cp2;
varying vec2 txF;
varying float vs;
varying vec3 clf;
varying vec2 ws;
varying vec4 stns;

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
    ws=vSize * ms;
}";
        }

        /// <summary>
        /// After the visibility and stencil discards, picking outputs clf. Otherwise color.r values
        /// 0.1, 0.2 and 0.3 select the infinity and NaN colors by exact comparison. Any other texel
        /// gives value = g/b, and frac is tested against 0 and 1 before it is squeezed to dz +
        /// frac*(1-2dz) with dz = 1/256. That maps frac 0 to 1/256 and frac 1 to 255/256, which is
        /// then sampled at column 0.5.
        /// </summary>
        protected override string FragmentBody()
        {
            return
@"
varying float cp2;
varying vec2 txF;                
varying float vs;
varying vec3 clf;
varying vec4 stns;
varying vec2 ws;

void main() {
    
    if (vs < 0.5)
        discard;

    if (stns.x >= 0.0 && gl_FragCoord.x < stns.x) 
        discard;
    if (stns.y >= 0.0 && gl_FragCoord.x > stns.y)
        discard;
    if (stns.z >= 0.0 && (ws.y-gl_FragCoord.y) < stns.z)
        discard;
    if (stns.w >= 0.0 && (ws.y-gl_FragCoord.y) > stns.w)
        discard;

	vec4 color = texture2D(txt, txF);

    if (cp2 >= 1.0)
        gl_FragColor = vec4(clf, 1.0);
    else 
    { 
        if (color.r == 0.1)
            gl_FragColor = posinf;
        else if (color.r == 0.2)
            gl_FragColor = neginf;
        else if (color.r == 0.3)
            gl_FragColor = nancolor;
        else 
        {
            float value = color.g/color.b;
            //if (color.r < 0.3)
            //    value = -1.0*value;
            //value = color.r;

            float frac = (value - cmm.x)/(cmm.y-cmm.x);
            
            if (frac > 1.0)
                gl_FragColor = toohi;
            else if (frac < 0.0)
                gl_FragColor = toolo;
            else
            {
                float dz = 0.00390625;
                //frac = 0.5*dz + frac * (1.0 - dz);
                //if (frac > 0.9)
                //    frac = 0.9;
                //if (frac < 0.1)
                //    frac = 0.1;
                //float dz = 0.02;
                frac = dz + frac * (1-2.0*dz);
                gl_FragColor = texture2D(ctxt, vec2(0.5,frac));
            }
        }

    }
}";
        }

    }
}

/*
 * Supplies the GLSL programs and layout for drawing textured images placed directly in window
 * pixels. These images get the same visibility, stencil clipping and click-id picking as the other
 * screen-space shaders here. The uniform names and types listed here are the ones the shader
 * bodies use without declaring them.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ImageScreenShaderSource : ShaderSource
    {
        public override VaoType Format => VaoType.ScreenImage;

        public const string ViewportName = "vSize";
        public const string ClickPickName = "cp";

        public const string VertexPositionName = "vp";
        public const string TextureCoordName = "tx";
        public const string VertexClickIdName = "cl";
        public const string VisibilityName = "vis";
        public const string StencilName = "stn";
        public const string SamplerName = "txt";


        /// <summary>
        /// Buffer order of the per-vertex inputs, 2+2+3+1+4 = 12 components; the index properties
        /// are derived from it by name.
        /// </summary>
        public static VertexAttribute[] VertexInputs = {
            new VertexAttribute(VertexPositionName, 2), 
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
                { ViewportName, "vec2" },
                { ClickPickName, "float" } };
        }

        public override Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>{ 
                { SamplerName, "sampler2D" } };
        }

        /// <summary>
        /// Converts top-left-origin pixels to clip space as the text shader does. The click pick
        /// value passes on unchanged as cp2. Stencil bounds and window size are scaled by ten times
        /// the fractional part of cp, so cp 0.3 triples them.
        /// </summary>
        protected override string VertexBody()
        {
            return @"
varying vec2 txF;
varying float vs;
varying vec4 stns;
varying vec3 clf;
varying float cp2;
varying vec2 ws;

void main() {

    gl_Position = vec4(2.0*vp.x/vSize.x-1.0, 1.0-2.0*vp.y/vSize.y, -1.0, 1.0);

    float ms = 10.0 * mod(cp, 1.0);

    clf = cl;
    cp2=cp;
    txF = tx;
    vs = vis;
    stns = stn * ms;
    ws = vSize * ms;
}";
        }

        /// <summary>
        /// Fragments with vis below 0.5 or outside any non-negative stencil bound are dropped. In
        /// pick mode (cp2 at least 1) the opaque click id is written in place of the texel, so each
        /// image reads back as its id.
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

	if (cp2 >= 1.0)
        gl_FragColor = vec4(clf, 1.0);
    else
        gl_FragColor = texture2D(txt, txF);
}";
        }
    }
}

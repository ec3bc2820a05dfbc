/*
 * Describes a symbol shader that takes position, point size and two colors per vertex. It exposes
 * GLSL names through static properties and attribute indices through lookups in VertexInputs.
 * Unlike the other sources it does not derive from ShaderSource, and its bodies already use
 * desktop out and frag_color syntax.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class SymbolShaderSource
    {
        public static string ModelViewName { get { return "mv"; } }
        public static string ProjMatrixName { get { return "pj"; } }
        public static string ForegroundSamplerName { get { return "txt1"; } }
        public static string BackgroundSamplerName { get { return "txt2"; } }
        public static string VertexPositionName { get { return "vp"; } }
        public static string PointSizeName { get { return "ps"; } }
        public static string Color1Name { get { return "color1"; } }
        public static string Color2Name { get { return "color2"; } }

        /// <summary>
        /// Each index is whatever VertexInputs.IndexOf reports for the name, so the indices depend
        /// on the insertion order in VertexInputs.
        /// </summary>
        public static int VertexPositionAttribute { get { return VertexInputs.IndexOf(VertexPositionName); } }
        public static int PointSizeAttribute { get { return VertexInputs.IndexOf(PointSizeName); } }
        public static int Color1Attribute { get { return VertexInputs.IndexOf(Color1Name); } }
        public static int Color2Attribute { get { return VertexInputs.IndexOf(Color2Name); } }

        /// <summary>
        /// Returns the shared static VertexInputs instance, not a fresh collection.
        /// </summary>
        public OrderedDictionary<string, string> InputVariables()
        {
            return VertexInputs;
        }

        public Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>
            {
                {ModelViewName, "mat4" }, 
                {ProjMatrixName, "mat4"}
            };
        }

        public Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>
            {
                {ForegroundSamplerName, "sampler2D"},
                {BackgroundSamplerName, "sampler2D"}
            };
        }
        /// <summary>
        /// Passes both colors through unchanged, projects vp with pj and mv, and uses ps directly
        /// as the point size.
        /// </summary>
        protected string VertexBody()
        {
            return 
@"
out vec4 _color1;
out vec4 _color2;

void main() {
    _color1 = color1;
	_color2 = color2;
    gl_Position = pj * (mv * vec4(vp, 1.0));
    gl_PointSize = ps;
}";
        }

        /// <summary>
        /// The output is the constant vec4(0,0,0,0) for every fragment. The declared samplers and
        /// the interpolated colors do not affect the result.
        /// </summary>
        protected string FragmentBody()
        {
            return
@"
out vec4 frag_color;

void main() {
	float frac1 = 0; //texture2D(txt1, gl_PointCoord);
	float frac2 = 0; //texture2D(txt2, gl_PointCoord);
	
	float a1 = 1.0; // _color1.w * frac1; 
	float a2 = 1.0; //_color2.w * frac2;
	float d1 = 1.0; //1.0 / (a1 + a2);

	float a = 1.0; // a1 + a2 - a1 * a2;
	float r = 0.0; //(_color1.r * a1 + _color2.r * a2) * d1;
	float g = 0.0; //(_color1.g * a1 + _color2.g * a2) * d1;
	float b = 0.0; //(_color1.b * a1 + _color2.b * a2) * d1;

	frag_color = vec4(0.0,0.0,0.0,0.0); // vec4(r, g, b, a);
}";
        }

        /// <summary>
        /// Maps each attribute name to its GLSL type. The static properties above are read while
        /// this initializer runs.
        /// </summary>
        public static OrderedDictionary<string, string> VertexInputs = new OrderedDictionary<string, string>
        {
            { VertexPositionName, "vec3" }, 
            { PointSizeName, "float" }, 
            { Color1Name, "vec4" }, 
            { Color2Name, "vec4" }
        };
    }
}

/*
 * Builds GLSL vertex and fragment shader text for either a web target or a desktop "#version 330"
 * target from pieces that subclasses supply: uniform name-to-type maps, vertex attributes and
 * shader bodies. VertexSource and FragmentSource each emit a header, then uniform declarations
 * (and attribute declarations for the vertex stage), then the body. Before the body is appended it
 * is rewritten per target by plain string replacement: older keywords such as varying, texture2D
 * and gl_FragColor become their 330 forms on desktop, and the ISNUMERIC placeholder gets a
 * target-specific test.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public abstract class ShaderSource
    {
        public abstract VaoType Format { get; }

        public abstract VertexAttribute[] InputVariables { get; }

        public abstract Dictionary<string, string> UniformVertexVars();

        public abstract Dictionary<string, string> UniformFragmentVars();

        protected abstract string VertexBody();

        protected abstract string FragmentBody();

        /// <summary>
        /// Linear search that returns the first attribute with a matching Name; an absent name
        /// throws KeyNotFoundException carrying that name instead of returning -1.
        /// </summary>
        protected static int IndexOf(VertexAttribute[] v, string name)
        {
            for (var a = 0; a < v.Length; a++)
            {
                if (v[a].Name == name)
                {
                    return a;
                }
            }
            throw new KeyNotFoundException(name);
        }

        public List<string> UniformNames()
        {
            // Vertex uniform names come first, then fragment ones; a name present in both maps
            // appears twice.
            return UniformVertexVars().Keys.Concat(UniformFragmentVars().Keys).ToList();
        }

        public string VertexSource(bool isWeb)
        {
            var sb = new StringBuilder();
            // The header goes first because GLSL needs #version ahead of any other statement.
            sb.AppendLine(HeaderLine(isWeb));
            sb.AppendLine("");
            foreach (var uni in UniformVertexVars())
            {
                // Key is the name and Value the type, so ("mvp", "mat4") yields "uniform mat4
                // mvp;".
                sb.AppendLine("uniform " + uni.Value + " " + uni.Key + ";");
            }
            sb.AppendLine("");
            foreach (var i in InputVariables)
            {
                sb.AppendLine(i.Declaration(isWeb));
            }
            sb.AppendLine("");
            var body = ProcessVertexBody(VertexBody(), isWeb);
            return sb.ToString() + body;
        }

        private static string HeaderLine(bool isWeb)
        {
            if (isWeb)
            {
                return "precision highp float;";
            }
            return "#version 330";
        }

        private static string ProcessVertexBody(string body, bool isWeb)
        {
            if (isWeb)
            {
                return body;
            }
            // Matching "varying " with its trailing space turns vertex outputs into 330 "out"
            // declarations; the replace is textual, so comments are rewritten too.
            return body.Replace("varying ", "out ");
        }

        public string FragmentSource(bool isWeb)
        {
            var sb = new StringBuilder();
            sb.AppendLine(HeaderLine(isWeb));
            sb.AppendLine("");
            foreach (var uni in UniformFragmentVars())
            {
                sb.AppendLine("uniform " + uni.Value + " " + uni.Key + ";");
            }
            sb.AppendLine("");
            var body = ProcessFragmentBody(FragmentBody(), isWeb);
            return sb.ToString() + body;
        }

        public ShaderSource() { }

        private static string ProcessFragmentBody(string body, bool isWeb)
        {
            if (isWeb)
            {
                // On web, ISNUMERIC becomes the test color.r < -0.9; desktop uses isnan(color.r).
                body = body.Replace("ISNUMERIC", "color.r < -0.9");
            }
            else
            {
                body = body.Replace("varying ", "in ").Replace("texture2D", "texture");
                // The output is declared only when absent, and only by inserting it before the
                // exact text "void main()".
                if (!body.Contains("out vec4 frag_color;"))
                {
                    body = body.Replace("void main()", "out vec4 frag_color; \nvoid main()");
                }
                body = body.Replace("gl_FragColor", "frag_color");
                body = body.Replace("ISNUMERIC", "isnan(color.r)");
            }
            return body;
        }

        /// <summary>
        /// The half-texel offset dz comes from the texture's height, so a 256-texel scale gives dz
        /// = 1/256. The fraction is reversed before the lookup, so the highest value maps near the
        /// bottom of the texture; past that bottom lie values above the range, and past the top
        /// values below it.
        /// </summary>
        protected static string ColorNumeric()
        {
            // The green channel selects a special colour (1, 2 or 3); otherwise frac places
            // color.b between cmm.x and cmm.y, e.g. b=5, cmm=(0,10) gives 0.5, which stays 0.5
            // after the texel adjustment.
            return
@"
        
if (color.g == 1)
    frag_color = posinf;
else if (color.g == 2)
    frag_color = neginf;
else if (color.g == 3)
    frag_color = nancolor;
else 
{
    float frac = (color.b - cmm.x)/(cmm.y-cmm.x);
            
    float dz = 1.0/float(textureSize(ctxt,0).y);
    frac = 0.5*dz + (1.0-frac) * (1 - dz);

    if (frac > 1)
        frag_color = toolo;
    else if (frac < 0)
        frag_color = toohi;
    else
    {
        frag_color = texture2D(ctxt, vec2(0.0,frac));
    }
}

//    float frac = 0.0 + gl_FragCoord.x/1000.0;
//    if (frac > 1)
//        frag_color = vec4(0,0,0,1);
//    else    
//        frag_color = texture(txt, frac);


//    float pos = gl_PointCoord.x + gl_PointCoord.y;
//    float factor = (pos - 1)/2.0*0.8;
//
//    if (pos > 0)
//    {
//        frag_color.r += factor;
//        frag_color.g += factor;
//        frag_color.b += factor;
//    }

";
        }
    }

}

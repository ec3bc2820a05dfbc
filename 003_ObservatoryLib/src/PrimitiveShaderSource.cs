/*
 * Declares the GLSL program used to draw world primitives (points, and line segments widened into
 * quads), including its uniform names, per-vertex attributes and shader bodies. ShaderSource turns
 * these parts into web or desktop source. The vertex stage converts coordinates, applies the
 * screen fraction, clips against the near plane and widens segments. The fragment stage then
 * handles visibility, stencil rectangles, round points, and numeric or flat coloring.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class PrimitiveShaderSource : ShaderSource
    {
        // Uniform variable name strings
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
        public const string MaxPointSize = "mps";

        // Attribute name strings
        public const string VertexPositionName = "vp";
        public const string VertexOtherPosName = "vo";
        public const string VertexColorName = "vc";
        public const string VertexClickIdName = "cl";
        public const string VertexPointSizeName = "ps";
        public const string VisibilityName = "vis";
        public const string StencilName = "stn";

        public const string ColorSamplerName = "ctxt";

        /// <summary>
        /// Static and shared by every instance. The order of the array fixes attribute order and
        /// the generated declaration order.
        /// </summary>
        public static VertexAttribute[] VertexInputs;

        public override VaoType Format
        {
            get { return VaoType.WorldPrim; }
        }

        public PrimitiveShaderSource()
        {
            MakeVertexInputs();
        }

        /// <summary>
        /// Builds the array only while it is null, so both the constructor and the InputVariables
        /// getter can call it without replacing an existing array.
        /// </summary>
        private static void MakeVertexInputs()
        {
            if (VertexInputs == null)
            {
                // Components per vertex in this order: position 3, color 4, click id 3, point size
                // 1, visibility 1, stencil 4 and other position 3, which is 19 in total.
                VertexInputs = new List<VertexAttribute>()
                {
                    new VertexAttribute(VertexPositionName, 3),
                    new VertexAttribute(VertexColorName, 4),
                    new VertexAttribute(VertexClickIdName, 3),
                    new VertexAttribute(VertexPointSizeName, 1),
                    new VertexAttribute(VisibilityName, 1),
                    new VertexAttribute(StencilName, 4),
                    new VertexAttribute(VertexOtherPosName, 3)
                }.ToArray();
                
            }
        }

        public override VertexAttribute[] InputVariables
        {
            get
            {
                MakeVertexInputs();
                return VertexInputs;
            }
        }

        /// <summary>
        /// Every key is emitted as a uniform declaration in the vertex source, so each key must
        /// match the name used in the body below.
        /// </summary>
        public override Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>
            {
                {ModelViewName, "mat4" }, 
                {ProjMatrixName, "mat4"}, 
                {ClickPickName, "float"}, 
                {ScreenFracName, "vec4"}, 
                {ConversionFactorsName, "vec3"},
                {ConversionOffsetsName, "vec3"},
                {ViewportName, "vec2"},
                {MaxPointSize, "float"}
            };
         }
         public override Dictionary<string, string> UniformFragmentVars()
         {
             return new Dictionary<string, string>
             {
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
        /// When cp is at least 1 the vertex outputs its click id as its color, which draws a
        /// picking image; otherwise it uses vc. Each coordinate becomes vp*conf + cono, is
        /// projected, and then sf rescales it: x' = sf.x*w + sf.y*x, which in normalized
        /// coordinates is sf.x + sf.y*x. The point size is capped at mps. Outside picking, ms =
        /// 10*mod(cp,1) scales the point size, vSize and the stencil, so cp = 0.1 gives ms = 1 and
        /// cp = 0.2 doubles them.
        /// </summary>
        protected override string VertexBody()
        {
            // If vo differs from vp, the vertex is one corner of a widened segment. An endpoint
            // with w below 0.01 is slid along the segment to w = 0.01, and if both endpoints are
            // below it the vertex is hidden. The start point is pulled back into a box of plus or
            // minus 1.01 using the largest correction. The vertex is then offset by a pixel-space
            // perpendicular of length ps2. ps2 is set to 0 afterwards, which tells the fragment
            // stage it is not a point.
            return
@"

varying vec4 color;
varying float vs;
varying float cp2;
varying vec4 stns;
varying float ps2;
varying vec2 ws;

void main() {
    if (cp >= 1.0)
        color = vec4(cl, 1.0);
    else
        color = vc;

    cp2=cp;
    vs = vis;

    float x = vp.x*conf.x + cono.x;
    float y = vp.y*conf.y + cono.y;
    float z = vp.z*conf.z + cono.z;

    vec4 p = pj * (mv * vec4(x, y, z, 1.0));
    vec4 glp = vec4(sf.x*p.w+sf.y*p.x, sf.z*p.w+sf.w*p.y,p.z,p.w);
        
    ps2 = ps;
    ws = vSize;
    stns = stn;
    if (ps2 > mps)
        ps2 = mps;

    float ms = 10.0 * mod(cp, 1.0);
    if (cp < 1.0)
    {
        ps2 = ps2 * ms;
        ws = ws * ms;
        stns = stns * ms;
    }

    if (vo != vp)
    {
        float xo = vo.x*conf.x + cono.x;
        float yo = vo.y*conf.y + cono.y;
        float zo = vo.z*conf.z + cono.z;
            
        vec4 po = pj * (mv * vec4(xo, yo, zo, 1.0));
        vec4 glo = vec4(sf.x*po.w+sf.y*po.x, sf.z*po.w+sf.w*po.y,po.z,po.w);

        float w0 = 0.01;
        if (glp.w < w0 && glo.w > w0)
        {
            vec4 dir = glo-glp;
            float dt = (w0-glp.w)/dir.w;
            glp = glp + dt*dir;
        } 
        else if (glo.w < w0 && glp.w > w0)
        {
            vec4 dir = glp-glo;
            float dt = (w0-glo.w)/dir.w;
            glo = glo + dt*dir;
        }
        else if (glo.w < w0 && glp.w < w0)
        {
            vs = 0.0;
        }

        vec4 clipp = vec4(glp.x/glp.w, glp.y/glp.w, glp.z/glp.w, 1.0);
        vec4 clipo = vec4(glo.x/glo.w, glo.y/glo.w, glo.z/glo.w, 1.0);
        vec4 v = clipo-clipp;

        float min = -1.01;
        float max = 1.01;
            
        float px = clipp.x;
        float py = clipp.y;
            
        float c = 0.0; 
        if (px < min && v.x != 0.0)
            c = (min-px)/v.x;

        if (py < min && v.y != 0.0)
        {
            float c2 = (min-py)/v.y;
            if (abs(c2) > abs(c))
                c = c2;
        }

        if (px > max && v.x != 0.0)
        {
            float c2 = (max-px)/v.x;
            if (abs(c2) > abs(c))
                c = c2;
        }

        if (py > max && v.y != 0.0)
        {
            float c2 = (max-py)/v.y;
            if (abs(c2) > abs(c))
                c = c2;
        }
            
        if (c > 0.0)
        { 
            clipp = clipp + c*v;
            glp = vec4(clipp.x*glp.w, clipp.y*glp.w, clipp.z*glp.w, glp.w);
        }
            
        vec2 pixp = vec2(clipp.x*ws.x, clipp.y*ws.y);
        vec2 pixo = vec2(clipo.x*ws.x, clipo.y*ws.y);
        vec2 perp = vec2(pixp.y-pixo.y, pixo.x-pixp.x);
        float mag = length(perp);
        perp = perp * (ps2 / mag);

        glp.x = glp.x+(perp.x*glp.w/ws.x*2.0);
        glp.y = glp.y+(perp.y*glp.w/ws.y*2.0);

		ps2=0.0;
    }
        
    gl_Position = glp;
    gl_PointSize = abs(ps2);
}";
        }

        /// <summary>
        /// Discards hidden fragments, fully transparent fragments, and fragments outside the
        /// stencil bounds. stns.x and stns.y bound x, while stns.z and stns.w bound the distance
        /// from the top edge, and a negative bound turns that test off. For points, anything more
        /// than 0.5 from the sprite center is discarded, which makes points round.
        /// </summary>
        protected override string FragmentBody()
        {
            // ISNUMERIC is replaced by ShaderSource. In numeric mode, color.g values 1, 2 and 3
            // pick the infinity and NaN colors. Otherwise color.b is scaled by cmm and squeezed by
            // dz = 1/256, so cmm = (0,10) and b = 5 give 0.5, which samples the ramp column at x =
            // 0.5. Flat-colored points outside picking are shaded by 1 + (0.5-s)*0.2 +
            // (0.5-t)*0.4, which gives 1.3 at s = t = 0 and 0.7 at s = t = 1.
            return
@"

varying vec4 color;
        varying float vs;
        varying float cp2;
        varying vec4 stns;
        varying float ps2;
        varying vec2 ws;

        void main() {

        if (vs < 0.5)
            discard;

        if (color.a == 0.0)
            discard;

        if (stns.x >= 0.0 && gl_FragCoord.x < stns.x)
            discard;
        if (stns.y >= 0.0 && gl_FragCoord.x > stns.y)
            discard;
        if (stns.z >= 0.0 && (ws.y-gl_FragCoord.y) < stns.z)
            discard;
        if (stns.w >= 0.0 && (ws.y-gl_FragCoord.y) > stns.w)
            discard;

        float rx = gl_PointCoord.s-0.5;
        float ry = gl_PointCoord.t-0.5;
        float r2 = rx*rx+ry*ry;
        float r = distance(gl_PointCoord, vec2(0.5,0.5));

        //if (gl_PointCoord.s + gl_PointCoord.t == 0.0)
        //    r2 = 0.0;

        if (ps2 != 0.0 && r2 > 0.25)
            discard;
        
//		if (ps2 != 0.0 && (gl_PointCoord.s != 0.0 || gl_PointCoord.t != 0.0))
//			discard;

        //if (!(color.r <= 0.0 || 0.0 <= color.r))
        if (ISNUMERIC)
        {
            if (color.g == 1.0)
                gl_FragColor = posinf;
            else if (color.g == 2.0)
                gl_FragColor = neginf;
            else if (color.g == 3.0)
                gl_FragColor = nancolor;
            else
            {     
                float frac = (color.b - cmm.x)/(cmm.y-cmm.x);

                float dz = 0.00390625;
                frac = 0.5*dz + frac * (1.0 - dz);

                if (frac > 1.0)
                    gl_FragColor = toohi;
                else if (frac < 0.0)
                    gl_FragColor = toolo;
                else
                {
                    gl_FragColor = texture2D(ctxt, vec2(0.5,frac));
                }
            }
        }
        else
        {
            // Flat Color
            gl_FragColor = color;            
            //gl_FragColor.g = r2;

            if (cp2 < 1.0)
            {
                // Add some shading effect

                if (ps2 != 0.0)
                {
                    float factor = (0.5-gl_PointCoord.s)*0.2+(0.5-gl_PointCoord.t)*0.4;
                    
                    factor = 1.0 + factor;
                    gl_FragColor.r *= factor;
                    gl_FragColor.g *= factor;
                    gl_FragColor.b *= factor;
                }
            }
        }

        //if (uss == 1.0 && cp2 < 1.0 && r > 0.2 && r <= 0.5)
        //if (cp2 < 1.0 && r > 0.2 && r <= 0.5)
        //{
        //    // Use smooth step around edge of point
        //    float msmooth = 0.5-2.0/ps2;
        //    gl_FragColor.a = gl_FragColor.a*(1.0-smoothstep(msmooth, 0.5, r));
        //}

        }";
        }
    }
}

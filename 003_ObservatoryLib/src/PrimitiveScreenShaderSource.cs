/*
 * Supplies the GLSL programs for points and thick line segments given in window pixels. A vertex
 * whose other-end position equals its own becomes a round point sprite. Any other vertex is pushed
 * sideways from its segment to build a band of width given by its point size. Colours are either
 * taken per vertex or, for numeric data, looked up in a colour ramp texture, with set colours for
 * out-of-range, infinite and NaN values.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class PrimitiveScreenShaderSource : ShaderSource
    {
        public override VaoType Format => VaoType.ScreenPrim;

        public const string ViewportName = "vSize";
        public const string ClickPickName = "cp";
        public const string MaxPointSize = "mps";

        public const string TooLoColorName = "toolo";
        public const string TooHiColorName = "toohi";
        public const string PosInfColorName = "posinf";
        public const string NegInfColorName = "neginf";
        public const string NanColorName = "nancolor";

        public const string ColorMinMaxName = "cmm";

        public const string VertexPositionName = "vp";
        public const string VertexColorName = "vc";
        public const string VertexPointSizeName = "ps";
        public const string VertexClickIdName = "cl";
        public const string VisibilityName = "vis";
        public const string StencilName = "stn";
        public const string VertexOtherPosName = "vo";

        public const string ColorSamplerName = "ctxt";

        /// <summary>
        /// Buffer order is 2+4+3+1+1+4+2 = 17 components per vertex. The other-end position vo has
        /// no index property, so its slot follows only from this array.
        /// </summary>
        public static VertexAttribute[] VertexInputs = {
            new VertexAttribute(VertexPositionName, 2), 
            new VertexAttribute(VertexColorName, 4), 
            new VertexAttribute(VertexClickIdName, 3),
            new VertexAttribute(VertexPointSizeName, 1),
            new VertexAttribute(VisibilityName, 1),
            new VertexAttribute(StencilName, 4),
        new VertexAttribute(VertexOtherPosName, 2)};
            

        public static int VertexPositionAttribute { get { return IndexOf(VertexInputs, VertexPositionName); } }
        public static int VertexColorAttribute { get { return IndexOf(VertexInputs, VertexColorName); } }
        public static int PointSizeAttribute { get { return IndexOf(VertexInputs, VertexPointSizeName); } }
        public static int VertexClickIdAttribute { get { return IndexOf(VertexInputs, VertexClickIdName); } }
        public static int VisibilityAttribute { get { return IndexOf(VertexInputs, VisibilityName); } }
        public static int StencilAttribute { get { return IndexOf(VertexInputs, StencilName); } }

        public override VertexAttribute[] InputVariables => VertexInputs;

        public override Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>{ 
                { ViewportName, "vec2" },
                { ClickPickName, "float" },
                { MaxPointSize, "float"} };
        }

        public override Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>{ 
                { ColorSamplerName, "sampler2D" },
                { TooLoColorName, "vec4" }, 
                { TooHiColorName, "vec4" },
                { PosInfColorName, "vec4" },
                { NegInfColorName, "vec4" },
                { NanColorName, "vec4" },
                { ColorMinMaxName, "vec2" }
            };
        }

        /// <summary>
        /// Point size is first clamped to mps. The cp-derived factor scales size, window and
        /// stencil only when cp is below 1, so pick passes keep unscaled sizes. For a segment, the
        /// vertex moves by ps2 pixels at right angles to vp→vo. Take vp (100,100), vo (200,100),
        /// vSize (400,400), ps 3: glp.y rises 0.015 clip units, which is 3 pixels toward the top.
        /// The sign of ps picks the side. ps2 then becomes 0, so line vertices get point size 0,
        /// skip the round clip and are not shaded.
        /// </summary>
        protected override string VertexBody()
        {
            return @"

varying vec4 color;
varying vec4 stns;
varying float vs;
varying float ps2;
varying float cp2;
varying vec2 ws;

void main() {
    if (cp >= 1.0)
        color = vec4(cl, 1.0);
    else
        color = vc;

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
    
    vs = vis;
    cp2=cp;

    vec4 glp = vec4(2.0*vp.x/vSize.x-1.0, 1.0-2.0*vp.y/vSize.y, -1.0, 1.0);

    if (vo != vp)
    {
        vec4 glo = vec4(2.0*vo.x/vSize.x-1.0, 1.0-2.0*vo.y/vSize.y, -1.0, 1.0);
            
        vec2 pixp = vec2(glp.x*ws.x, glp.y*ws.y);
        vec2 pixo = vec2(glo.x*ws.x, glo.y*ws.y);
            
        vec2 perp = vec2(pixp.y-pixo.y, pixo.x-pixp.x);
        float mag = sqrt(perp.x*perp.x+perp.y*perp.y);
        
        if (mag == 0.0)
            color = vec4(1,0,0,1);
        else
        {
            perp = perp * (ps2 / mag);

            glp.x = glp.x+(perp.x/ws.x*2.0);
            glp.y = glp.y+(perp.y/ws.y*2.0);
        }
        ps2=0.0;
    }
    
    gl_Position = glp;
    gl_PointSize = abs(ps2);
}";
        }

        /// <summary>
        /// Point sprites are cut to a circle by dropping fragments more than 0.5 from the centre of
        /// gl_PointCoord. In the ISNUMERIC branch, green 1, 2 and 3 select posinf, neginf and
        /// nancolor. Otherwise blue is normalised over cmm: cmm (0,10) with blue 5 gives 0.5. That
        /// fraction is pulled inward by dz before the ramp lookup, and anything still beyond 0..1
        /// gets toohi or toolo. For plain colours outside pick mode, alpha 0 discards. The point
        /// shading factor runs from 1.3 at top left to 0.7 at bottom right, and is skipped while
        /// picking so click ids stay exact.
        /// </summary>
        protected override string FragmentBody()
        {
            return @"
varying vec4 color;
varying vec4 stns;
varying float vs; 
varying float cp2;
varying float ps2;  
varying vec2 ws;

//layout(origin_upper_left) in vec4 gl_FragCoord;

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

    float r = distance(gl_PointCoord, vec2(0.5,0.5));
    
    //if (gl_PointCoord.x + gl_PointCoord.y == 0.0)
    //    r = 0.0;

    if (ps2 != 0.0 && r > 0.5)
        discard;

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
        gl_FragColor = color;
        if (cp2 < 1.0)
        {
            if (color.a == 0.0)
                discard;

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

    //float msmooth = 0.5-2.0/ps2;
    //if (cp2 < 1.0 && r > 0.2 && r <= 0.5)
    //    gl_FragColor.a = gl_FragColor.a*(1.0-smoothstep(msmooth, 0.5, r));

}";
        }
    }
}

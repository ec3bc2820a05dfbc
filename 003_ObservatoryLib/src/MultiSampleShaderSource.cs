/*
 * Draws a texture through a quad whose vertices are given straight in clip space, with no uniforms
 * in the vertex stage.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class MultiSampleShaderSource : ShaderSource
    {
        public override VaoType Format => VaoType.MultiSampler;

        /// <summary>
        /// Each vertex packs clip x and y in the first two components and texture coordinates in
        /// the last two.
        /// </summary>
        public override VertexAttribute[] InputVariables =>
            new VertexAttribute[]{ 
                new VertexAttribute("vp", 4)
            };

        public override Dictionary<string, string> UniformVertexVars()
        {
            return new Dictionary<string, string>{ };
        }

        public override Dictionary<string, string> UniformFragmentVars()
        {
            return new Dictionary<string, string>{ 
                { "im", "sampler2D" } };
        }

        protected override string VertexBody()
        {
            return @"

varying vec2 tx;
void main() {
    gl_Position=vec4(vp.x, vp.y, -1.0, 1.0);
    tx = vec2(vp.z,vp.w);
}";
        }

        protected override string FragmentBody()
        {
            return @"

varying vec2 tx;
void main() {
    gl_FragColor = texture2D(im, tx);
}";
        }
    }
}

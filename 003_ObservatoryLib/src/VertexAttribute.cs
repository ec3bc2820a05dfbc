/*
 * Describes one shader input by name and component count, and emits its GLSL declaration:
 * "attribute vec3 vp;" for web or "in vec3 vp;" for desktop.
 */
using System;

namespace ObservatoryLib
{
    public struct VertexAttribute
    {
        public readonly string Name;
        public readonly int Stride;


        public VertexAttribute(string name, int stride)
        {
            this.Name = name;
            Stride = stride;
        }

        private static string Identifier(bool isWeb)
        {
            if (isWeb)
            {
                return "attribute";
            }
            return "in";
        }

        public string Declaration(bool isWeb)
        {
            return Identifier(isWeb) + " " + Type() + " " + Name + ";";
        }

        /// <summary>
        /// Only component counts 1 to 4 are valid. Any other Stride, such as 5, throws while the
        /// shader source is being generated.
        /// </summary>
        public string Type()
        {
            switch (Stride)
            {
                case 1:
                    return "float";
                case 2:
                    return "vec2";
                case 3:
                    return "vec3";
                case 4:
                    return "vec4";
                default:
                    throw new Exception();
            }
        }
    }
}

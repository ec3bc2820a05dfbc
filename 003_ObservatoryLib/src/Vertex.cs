/*
 * Defines coloured vertices: Vertex2 with a double-precision 2D position and Vertex3 with a
 * single-precision 3D one.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    public class Vertex2 {
        public Vector2d Location;
        public GLColor Color;

        /// <summary>
        /// Each convenience constructor chains to the last one, first turning a double cGl value or
        /// a Color into GLColor.
        /// </summary>
        public Vertex2(double x, double y, double cGl) : this(new Vector2d(x, y), cGl) { }
        public Vertex2(Vector2d xy, double cGl) : this(xy, new GLColor(cGl)) { }
        public Vertex2(double x, double y, Color color) : this(new Vector2d(x, y), color) { }
        public Vertex2(Vector2d xy, Color color) : this(xy, new GLColor(color)) { }
        public Vertex2(Vector2d location, GLColor color) {
            this.Location = location;
            this.Color = color;
        }
    }

    public class Vertex3 {
        public Vector3 Location;
        public GLColor Color;

        /// <summary>
        /// Chains the same way as Vertex2, with float coordinates building a Vector3.
        /// </summary>
        public Vertex3(float x, float y, float z, double cGl) : this(new Vector3(x, y, z), cGl) { }
        public Vertex3(Vector3 xyz, double cGl) : this(xyz, new GLColor(cGl)) { }
        public Vertex3(float x, float y, float z, Color color) : this(new Vector3(x, y, z), color) { }
        public Vertex3(Vector3 xyz, Color color) : this(xyz, new GLColor(color)) { }
        public Vertex3(Vector3 location, GLColor color) {
            this.Location = location;
            this.Color = color;
        }
    }
}

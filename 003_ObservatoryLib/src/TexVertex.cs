/*
 * Pairs a 3D position with a 2D texture coordinate for a textured vertex.
 */
namespace ObservatoryLib
{
    public struct TexVertex {
        public Vector3 Location;
        public Vector2 TexCoord;
        public TexVertex(Vector3 location, Vector2 texCoord) {
            this.Location = location;
            this.TexCoord = texCoord;
        }
    }
}

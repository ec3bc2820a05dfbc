namespace ObservatoryLib
{
    /// <summary>
    /// Three floats, as uploaded to GL vertex buffers.
    /// </summary>
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}

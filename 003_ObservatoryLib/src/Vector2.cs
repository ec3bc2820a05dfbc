namespace ObservatoryLib
{
    /// <summary>
    /// Two floats, as uploaded to GL vertex buffers.
    /// </summary>
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}

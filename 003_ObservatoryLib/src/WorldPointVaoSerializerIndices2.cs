namespace ObservatoryLib
{
    /// <summary>
    /// Buffer indices of IrregularWorldPrimSerializer, in the order of the world primitive
    /// shader's vertex inputs (PrimitiveShaderSource): position (3 floats), fill colour (4), pick
    /// colour (3), point size (1), visibility (1), stencil (4) and the other position (3).
    /// NumArrays is the number of buffers.
    /// </summary>
    public enum WorldPointVaoSerializerIndices2
    {
        Position,
        FillColor,
        ClickColor,
        PointSize,
        IsVisible,
        Stencil,
        Other,
        NumArrays
    }
}

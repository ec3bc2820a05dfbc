namespace ObservatoryLib
{
    /// <summary>
    /// Array indices of RegularScreenPrimSerializer, in the order of the screen primitive
    /// shader's vertex inputs (PrimitiveScreenShaderSource): position (2 floats), colour (4),
    /// pick colour (3), point size (1), visibility (1), stencil (4) and the other position (2).
    /// NumArrays is the number of arrays.
    /// </summary>
    public enum WorldPointVaoSerializerIndices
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

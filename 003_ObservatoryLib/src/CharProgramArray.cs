namespace ObservatoryLib
{
    /// <summary>
    /// Array indices of CharSerializer, in the order of the character shader's vertex inputs
    /// (CharShaderSource): position (2 floats), texture coordinate (2), texels per pixel (2),
    /// fore colour (4), back colour (4), visibility (1), pick colour (3) and stencil (4).
    /// NumArrays is the number of arrays.
    /// </summary>
    public enum CharProgramArray
    {
        Position,
        TexCoord,
        TexPerPixel,
        ForeColor,
        BackColor,
        IsVisible,
        ClickColor,
        Stencil,
        NumArrays
    }
}

namespace ObservatoryLib;

/// <summary>
/// Helps the plot objects to handle the 2d or 3d value axis types consistently
/// </summary>
/// <typeparam name="TV">An instance of IV created by the plot and given to the plot object</typeparam>
/// <typeparam name="TP">A simple struct for vertex buffer, defined by the rendering system</typeparam>
public interface IVP<TV, TP> : IV<TV>, IVal<TV>
{
    /// <summary>
    /// The colour is supplied at the point where a vertex struct is made.
    /// </summary>
    TP MakePoint(IColor color);
}

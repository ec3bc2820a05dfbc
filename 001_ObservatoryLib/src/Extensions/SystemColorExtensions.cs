namespace ObservatoryLib.Extensions
{
    /// <summary>
    /// Conversions between the library's colour and System.Drawing's; alpha, red, green and blue
    /// pass through unchanged.
    /// </summary>
    public static class SystemColorExtensions
    {
        public static System.Drawing.Color ToSystem(this Drawing.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static Drawing.Color ToObs(this System.Drawing.Color color)
        {
            return Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}

namespace ObservatoryLib
{
    /// <summary>
    /// Empty elements that only take room, e.g. a fixed gap in a stack.
    /// </summary>
    public static class ScreenSpacer
    {
        /// <summary>
        /// A gap the given number of pixels wide and of no height.
        /// </summary>
        public static ScreenBase Horizontal(double pixels)
        {
            var spacer = new ScreenStage("spacer");
            spacer.SetMinWidth(pixels);
            return spacer;
        }
    }
}

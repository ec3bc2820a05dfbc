/*
 * Converts FigureResolution presets into pixel sizes, and pads a canvas size out to a larger size
 * by fixed horizontal and vertical amounts.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Both buffer constants are used by WindowSize only; Resolution returns the bare canvas size.
    /// </summary>
    public static class FigureResolutionExtensions
    {
        /// <summary>
        /// Windows 10 with VS PC
        /// </summary>
        public const int XWindowBuffer = 16;
        /// <summary>
        /// Windows 10 with VS PC
        /// </summary>
        public const int YWindowBuffer = 38;

        /// <summary>
        /// Gets the viewport resolution of the canvas associated with the figure.
        /// </summary>
        public static Size Resolution(this FigureResolution res)
        {
            // Presets are grouped by aspect ratio. The 16:9 entries name only the line count and
            // pair it with the matching width (720p is 1280x720), while the 4:3 and 16:10 entries
            // carry both dimensions in their names.
            switch (res)
            {
                case FigureResolution.Res_16to9_240p:
                    return new Size(426, 240);
                case FigureResolution.Res_16to9_360p:
                    return new Size(640, 360);
                case FigureResolution.Res_16to9_480p:
                    return new Size(854, 480);
                case FigureResolution.Res_16to9_720p:
                    return new Size(1280,  720);
                case FigureResolution.Res_16to9_1080p:
                    return new Size(1920, 1080);
                case FigureResolution.Res_16to9_1440p:
                    return new Size(2560, 1440);
                case FigureResolution.Res_16to9_2160p:
                    return new Size(3840, 2160);

                case FigureResolution.Res_4to3_640_480:
                    return new Size(640, 480);
                case FigureResolution.Res_4to3_800_600:
                    return new Size(800, 600);
                case FigureResolution.Res_4to3_1024_768:
                    return new Size(1024, 768);
                case FigureResolution.Res_4to3_1152_864:
                    return new Size(1152, 864);
                case FigureResolution.Res_4to3_1280_960:
                    return new Size(1280, 960);
                case FigureResolution.Res_4to3_1400_1050:
                    return new Size(1400, 1050);
                case FigureResolution.Res_4to3_1600_1200:
                    return new Size(1600, 1200);
                case FigureResolution.Res_4to3_2048_1536:
                    return new Size(2048, 1536);

                case FigureResolution.Res_16to10_1440_900:
                    return new Size(1440, 900);
                case FigureResolution.Res_16to10_1680_1050:
                    return new Size(1680, 1050);
                case FigureResolution.Res_16to10_1920_1200:
                    return new Size(1920, 1200);
            }
            // Any value without a case, including an integer cast to the enum outside its members,
            // falls back to 800x600, the same size as Res_4to3_800_600.
            return new Size(800, 600);
        }

        public static Size WindowSize(this Size resolution)
        {
            // Adds 16 to the width and 38 to the height, e.g. a 1280x720 resolution gives
            // 1296x758.
            return new Size(resolution.Width + XWindowBuffer, resolution.Height + YWindowBuffer);
        }
    }
}

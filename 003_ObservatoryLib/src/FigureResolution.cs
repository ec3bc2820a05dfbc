/*
 * Preset figure sizes grouped by aspect ratio: 16:9 named by height, 4:3 and 16:10 named by width
 * and height.
 */
namespace ObservatoryLib
{
    public enum FigureResolution
    {
        Res_16to9_240p, Res_16to9_360p, Res_16to9_480p, Res_16to9_720p, Res_16to9_1080p, Res_16to9_1440p, Res_16to9_2160p,
        Res_4to3_640_480, Res_4to3_800_600, Res_4to3_1024_768, Res_4to3_1152_864, Res_4to3_1280_960, Res_4to3_1400_1050, Res_4to3_1600_1200, Res_4to3_2048_1536,
        Res_16to10_1440_900, Res_16to10_1680_1050, Res_16to10_1920_1200
    }
}

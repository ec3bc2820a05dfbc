/*
 * Holds one resolved location per standard uniform so that a renderer can set every value shared
 * across shader programs from a single object.
 */
namespace ObservatoryLib
{
    public class StandardUniformLocations
    {

        /// <summary>
        /// Public mutable fields, each one set once by the constructor and not checked for
        /// validity.
        /// </summary>
        public ObsUniformLocation ConversionOffsets, ConversionFactors,
            ClickPick, TooLo, TooHi, PosInf, NegInf, NanColor, ScreenFrac, ColorMinMax, ViewportSize, ModelView, ProjMatrix,
            MaxPointSize, Time;

        /// <summary>
        /// Arguments map one to one, by position, onto the fields with the same names.
        /// </summary>
        public StandardUniformLocations
            (
             ObsUniformLocation conversionOffsets, ObsUniformLocation conversionFactors,
            ObsUniformLocation clickPick, ObsUniformLocation tooLo, ObsUniformLocation tooHi, 
            ObsUniformLocation posInf, ObsUniformLocation negInf, ObsUniformLocation nanColor,
            ObsUniformLocation screenFrac, ObsUniformLocation colorMinMax, ObsUniformLocation viewportSize, 
            ObsUniformLocation modelView, ObsUniformLocation projMatrix, ObsUniformLocation maxPointSize,
            ObsUniformLocation time)
        {
            ConversionOffsets = conversionOffsets;
            ConversionFactors = conversionFactors;
            ClickPick = clickPick;
            TooLo = tooLo;
            TooHi = tooHi;
            PosInf = posInf;
            NegInf = negInf;
            NanColor = nanColor;
            ScreenFrac = screenFrac;
            ColorMinMax = colorMinMax;
            ViewportSize = viewportSize;
            ModelView = modelView;
            ProjMatrix = projMatrix;
            MaxPointSize = maxPointSize;
            Time = time;
        }
    }
}

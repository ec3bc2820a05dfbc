/*
 * Hands out colors from five independent sequences: standard, alert, warning, good and neutral.
 * Each sequence is built once in the constructor from ColorHelper. A Next*Color call advances only
 * its own sequence, so drawing alert colors leaves the standard order untouched. Reset rewinds all
 * five together.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class CategoricalColorHelper : IColorSequence
    {
        IColorSequence _StandardColors;
        IColorSequence _AlertColors;
        IColorSequence _WarningColors;
        IColorSequence _GoodColors;
        IColorSequence _NeutralColors;
        public CategoricalColorHelper()
        {
            _StandardColors = ColorHelper.Standard();
            _AlertColors = ColorHelper.AlertColors();
            _WarningColors = ColorHelper.WarningColors();
            _GoodColors = ColorHelper.GoodColors();
            _NeutralColors = ColorHelper.NeutralColors();
        }

        public Color NextAlertColor()
        {
            return _AlertColors.NextColor();
        }

        public Color NextWarningColor()
        {
            return _WarningColors.NextColor();
        }

        public Color NextGoodColor()
        {
            return _GoodColors.NextColor();
        }

        public Color NextNeutralColor()
        {
            return _NeutralColors.NextColor();
        }

        public Color NextStandardColor()
        {
            return NextColor();
        }
        /// <summary>
        /// Implements IColorSequence by drawing from the standard sequence, so NextStandardColor
        /// and NextColor advance the same position.
        /// </summary>
        public Color NextColor()
        {
            return _StandardColors.NextColor();
        }
        public void Reset()
        {
            _StandardColors.Reset();
            _AlertColors.Reset();
            _WarningColors.Reset();
            _GoodColors.Reset();
            _NeutralColors.Reset();
        }

        /// <summary>
        /// Reports on the standard sequence only; the other four sequences can run out without
        /// changing this value.
        /// </summary>
        public bool HasExhaustedColors { get { return _StandardColors.HasExhaustedColors; } }
    }
}

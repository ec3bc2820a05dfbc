using System;
using System.Collections.Generic;
using ObservatoryLib.Drawing;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Helper class to get progressively different colors.
    /// </summary>
    public class ColorHelper : IColorSequence
    {
        /// <summary>
        /// Creates a new color helper full of colors related to alerts (red).
        /// </summary>
        /// <returns></returns>
        public static ColorHelper AlertColors()
        {
            var fixedColors = new List<Color>() { Colors.BrightRed, Colors.Red, Colors.DarkRed, Colors.LightRed };
            IColorSequence f1 = new FixedColorSequence(fixedColors);
            IColorSequence f2 = SpiralColorSequence.AlertColors(fixedColors);
            return new ColorHelper(f1, f2);
        }
        /// <summary>
        /// Creates a new color helper full of colors related to warnings (orange an yellow).
        /// </summary>
        /// <returns></returns>
        public static ColorHelper WarningColors()
        {
            var fixedColors = new List<Color>()
            {
                Colors.Yellow,
                Colors.BrightOrange,
                Colors.BrightYellow,
                Colors.Orange,
                Colors.DarkYellow,
                Colors.LightOrange,
                Colors.LightYellow
            };
            IColorSequence f1 = new FixedColorSequence(fixedColors);
            IColorSequence f2 = SpiralColorSequence.WarningColors(fixedColors);
            return new ColorHelper(f1, f2);
        }

        /// <summary>
        /// Creates a new color helper full of colors related to good things (blue and green).
        /// </summary>
        /// <returns></returns>
        public static ColorHelper GoodColors()
        {
            var fixedColors = new List<Color>()
            {
                Colors.Blue,
                Colors.Green,
                Colors.BrightBlue,
                Colors.BrightGreen,
                Colors.DarkBlue,
                Colors.DarkGreen,
                Colors.LightBlue,
                Colors.LightGreen,
                Colors.PastelBlue,
                Colors.PastelGreen
            };
            IColorSequence f1 = new FixedColorSequence(fixedColors);
            IColorSequence f2 = SpiralColorSequence.GoodColors(fixedColors);
            return new ColorHelper(f1, f2);
        }
        /// <summary>
        /// Creates a new color helper full of colors related to neutral coloring (gray).
        /// </summary>
        /// <returns></returns>
        public static ColorHelper NeutralColors()
        {
            var fixedColors = new List<Color>() { Colors.Gray, Colors.LightGray, Colors.DarkGray, Colors.BrightGray, Colors.PastelGray, Colors.Black, Colors.FaintGray };
            IColorSequence f1 = new FixedColorSequence(fixedColors);
            IColorSequence f2 = SpiralColorSequence.NeutralColors(fixedColors);
            return new ColorHelper(f1, f2);
        }

        /// <summary>
        /// Creates a new color helper with a standard palette of colors.
        /// </summary>
        /// <returns></returns>
        public static ColorHelper Standard()
        {
            // A null array makes the constructor substitute the standard palette sequences.
            return new ColorHelper((IColorSequence[])null);
        }

        /// <summary>
        /// The standard colors yieled by this helper.
        /// </summary>
        /// <returns></returns>
        public static List<Color> StandardColors()
        {
            // Loops until every fixed sequence is used up; the random fallback is never reached
            // here.
            ColorHelper c = new ColorHelper();
            List<Color> ret = new List<Color>();
            while (!c.HasExhaustedColors)
                ret.Add(c.NextColor());

            return ret;
        }

        /// <summary>
        /// Guards all sequence state, so one helper can hand out colors from several threads.
        /// </summary>
        readonly object _Baton = new object();

        /// <summary>
        /// The underlying color sequences.
        /// </summary>
        List<IColorSequence> _Sequences = new List<IColorSequence>();

        /// <summary>
        /// The index of the color sequence currently in use.
        /// </summary>
        int _SequenceIndex;
        /// <summary>
        /// The sequence being currently used. If the active sequence has exhausted all colors it will
        /// move onto the next one.
        /// </summary>
        IColorSequence _ActiveSequence { get { if (_SequenceIndex > _Sequences.Count - 1) return null; return _Sequences[_SequenceIndex]; } }

        /// <summary>
        /// Records every color returned, so the random fallback avoids repeats, including
        /// fixed-sequence colors.
        /// </summary>
        HashSet<Color> _AlreadyUsed = new HashSet<Color>();

        /// <summary>
        /// Fixed seed makes the random fallback produce the same colors on each run.
        /// </summary>
        System.Random _Random = new System.Random(0);

        /// <summary>
        /// Creates a new ColorHelper with a linked set of fixed color sequences.
        /// </summary>
        /// <param name="sequences"></param>
        public ColorHelper(params IColorSequence[] sequences)
        {
            // An empty or null list falls back to the standard palettes, so _Sequences is never
            // empty at start.
            if (sequences == null || sequences.Length == 0)
                sequences = StandardSequences();

            _Sequences = sequences.ToList();
        }

        private static IColorSequence[] StandardSequences()
        {
            return new IColorSequence[]
            {
                FixedColorSequence.FromPalette(Palette.Standard()),
                FixedColorSequence.FromPalette(Palette.Light()),
                FixedColorSequence.FromPalette(Palette.Dark()),
                FixedColorSequence.FromPalette(Palette.Bright()),
                FixedColorSequence.FromPalette(Palette.Pastel())
            };
        }

        /// <summary>
        /// Resets this color helper back to the first color in its sequence.
        /// </summary>
        public void Reset()
        {
            lock (_Baton)
            {
                foreach (var c in _Sequences)
                    c.Reset();
                // Starting again from the first sequence also clears the used set, so random
                // colors may repeat those of earlier rounds.
                _SequenceIndex = 0;
                _AlreadyUsed.Clear();
            }
        }

        /// <summary>
        /// Returns the next color in the sequence.
        /// </summary>
        /// <returns></returns>
        public Color NextColor()
        {
            lock (_Baton)
            {
                Color ret;
                if (_ActiveSequence == null)
                    ret = GetNextRandomColor();
                else
                {
                    ret = _ActiveSequence.NextColor();
                    // Advances right after the last color is taken, so HasExhaustedColors turns
                    // true as soon as the final fixed color is returned.
                    if (_ActiveSequence.HasExhaustedColors)
                        _SequenceIndex++;
                }
                _AlreadyUsed.Add(ret);
                return ret;
            }
        }

        /// <summary>
        /// Returns a random color not already returned in this color helper.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private Color GetNextRandomColor()
        {
            // The lock is re-entrant, so calling this while NextColor holds it does not deadlock.
            lock (_Baton)
            {
                int tries = 0;
                do
                {
                    Color cr = Color.FromArgb(_Random.Next(0, 256), _Random.Next(0, 256), _Random.Next(0, 256));
                    if (!_AlreadyUsed.Contains(cr))
                        return cr;

                    tries++;
                } while (tries < 1000);

                throw new Exception("Could not find another unique color");
            }
        }

        /// <summary>
        /// If True, all new colors will be random.
        /// </summary>
        public bool HasExhaustedColors { get { lock (_Baton) { return _ActiveSequence == null; } } }
    }
}

/*
 * Holds how a selection looks and where it stands. SelectionSettings keeps a color and a beat
 * frequency and raises Updated after either property is set. SelectionState bundles a settings
 * object with a phase, a mode and a region rectangle as public fields.
 */
using ObservatoryLib.Drawing;
using System;


namespace ObservatoryLib
{
    public class SelectionSettings
    {
        /// <summary>
        /// Raised after every property set, including when the value is unchanged.
        /// </summary>
        public event Action Updated;

        private Color color;

        private double beatFrequency;

        public Color Color
        {
            get
            {
                return color;}
            set
            {
                color = value;
                OnUpdate();
            }
        }

        public double BeatFrequency
        {
            get
            {
                return beatFrequency;
            }
            set
            {
                beatFrequency = value;
                OnUpdate();
            }
        }

        void OnUpdate()
        {
            if (Updated != null)
            {
                Updated();
            }
        }

        public SelectionSettings(Color color, double beatFrequency)
        {
            // Writes the backing fields directly, so no Updated is raised during construction.
            this.color = color;
            this.beatFrequency = beatFrequency;
        }
    }

    public class SelectionState
    {
        public SelectionSettings Settings;

        public SelectionPhase Phase;

        public SelectionMode Mode;

        public RectangleF Roi;

        /// <summary>
        /// Blue, a beat frequency of 3π, an empty rectangle, phase None and mode XY; each call
        /// builds its own settings, so defaults share no Updated subscribers.
        /// </summary>
        public static SelectionState FromDefault()
        {
            return new SelectionState(new SelectionSettings(Colors.Blue, Math.PI * 3)
                              , new RectangleF(),
                                 SelectionPhase.None, SelectionMode.XY);
        }

        public SelectionState(SelectionSettings settings, RectangleF SelectionWindow
            , SelectionPhase selectionMode, SelectionMode mode)
        {
            this.Settings = settings;
            this.Roi = SelectionWindow;
            this.Phase = selectionMode;
            this.Mode = mode;
        }
    }
}

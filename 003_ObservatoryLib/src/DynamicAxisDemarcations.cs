/*
 * Plain data holders for axis demarcations. Each holds either a single value or a min–max
 * interval, together with a level and an identifier string. IsMajor and IsMinor only compare the
 * level, so both are false for any other level.
 */
namespace ObservatoryLib
{
    public class DemarcationPoint
    {
        public double Value;
        public DemarcationLevel Level;
        public string Identifier;
        public bool IsMajor { get { return Level == DemarcationLevel.Major; } }
        public bool IsMinor { get { return Level == DemarcationLevel.Minor; } }

        public DemarcationPoint(double value, DemarcationLevel level, string identifier)
        {
            this.Value = value;
            this.Level = level;
            this.Identifier = identifier;
        }
    }
    public class DemarcationInterval
    {
        /// <summary>
        /// Both bounds are stored exactly as passed. The constructor neither reorders nor validates
        /// them.
        /// </summary>
        public double MinValue;
        public double MaxValue;
        public DemarcationLevel Level;
        public string Identifier;
        public bool IsMajor { get { return Level == DemarcationLevel.Major; } }
        public bool IsMinor { get { return Level == DemarcationLevel.Minor; } }

        public DemarcationInterval(double minValue, double maxValue, DemarcationLevel level, string identifier)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.Level = level;
            this.Identifier = identifier;
        }
    }
}

/*
 * Immutable pair of a start position and a length; neither value is checked when set.
 */
namespace ObservatoryLib
{
    public struct Slot
    {
        public readonly int Start;
        public readonly int Length;

        public Slot(int start, int length)
        {
            Start = start;
            Length = length;
        }
    }
}

/*
 * Two levels, Minor and Major, for ranking demarcation marks.
 */
namespace ObservatoryLib
{
    public enum DemarcationLevel { Minor, Major }
}

/*
 * Whether a dropdown shows automatically or stays showing at all times.
 */
namespace ObservatoryLib
{
    public enum DropdownMode { Auto, AlwaysShowing }
}

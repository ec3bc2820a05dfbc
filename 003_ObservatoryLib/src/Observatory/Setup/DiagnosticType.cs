/*
 * Diagnostic event categories and a cache that saves events. Feedback is pinned at 9, leaving 8
 * unused, so it and the three after it take 9 to 12.
 */
namespace Observatory.Setup
{
    public enum DiagnosticType
    {
        Unknown,
        CompositionUsage,
        SyncableException,
        RendererException,
        OtherException,
        SystemLog,
        VersionInfo,
        ProTip,
        Feedback = 9,
        OtherUsage,
        ActivationInfo,
        FreeloadReminder
    }
    public interface IDiagnosticCache
    {
        void Save(DiagnosticEvent item);
    }

}

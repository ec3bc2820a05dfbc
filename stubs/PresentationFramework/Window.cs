// Stands in for WPF's PresentationFramework assembly (System.Windows.Window), which Mono does not
// have. Only the parameterless constructor that the backend's NetPlatformInjections calls exists.
// This assembly is copied next to programs and tests that run under Mono; on Windows the real WPF
// assembly is used instead.

namespace System.Windows
{
    /// <summary>
    /// Stand-in for WPF's Window: constructing it does nothing.
    /// </summary>
    public class Window
    {
    }
}

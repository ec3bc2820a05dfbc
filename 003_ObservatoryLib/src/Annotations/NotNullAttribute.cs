using System;

namespace ObservatoryLib.Annotations
{
    /// <summary>
    /// Marks a parameter, field or return value that must never be null. It is a note for readers
    /// and code-analysis tools only; nothing checks it at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}

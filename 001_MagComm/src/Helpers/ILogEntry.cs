/*
 * Describes a read-only log entry: text, a timestamp and two boolean flags.
 */
using System;
namespace Helpers
{
    public interface ILogEntry
    {
        bool NewLine { get; }
        bool IncludeTS { get; }
        string Entry { get; }
        DateTime Timestamp { get; }
    }
}

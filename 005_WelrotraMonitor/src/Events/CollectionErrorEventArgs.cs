using System;
using Welrotra.Types.Enum;

namespace Welrotra.Monitor.Events;

/// <summary>
/// Event arguments for collection errors
/// </summary>
public class CollectionErrorEventArgs : EventArgs
{
    /// <summary>
    /// The exception that occurred
    /// </summary>
    public Exception Exception { get; }

    /// <summary>
    /// The entity type being collected (if applicable)
    /// </summary>
    public EntityType? EntityType { get; }

    /// <summary>
    /// Timestamp of the error
    /// </summary>
    public DateTime Timestamp { get; }

    /// <summary>
    /// Error message
    /// </summary>
    public string Message => Exception?.Message;

    public CollectionErrorEventArgs(Exception exception, EntityType? entityType = null)
    {
        // Not null-checked; Message then returns null.
        Exception = exception;
        EntityType = entityType;
        // Stamped in UTC when the arguments are built, so it records when the error was reported,
        // not when the exception was thrown.
        Timestamp = DateTime.UtcNow;
    }
}

using System;
using System.Collections.Generic;

namespace Welrotra.Monitor.Events;

/// <summary>
/// Event arguments for repository changes
/// </summary>
public class RepositoryChangedEventArgs : EventArgs
{
    /// <summary>
    /// The changes that occurred
    /// </summary>
    public IReadOnlyList<EntityChange> Changes { get; }

    /// <summary>
    /// Timestamp of the change event
    /// </summary>
    public DateTime Timestamp { get; }

    /// <summary>
    /// Total number of changes in this event
    /// </summary>
    public int TotalChanges => Changes.Count;

    public RepositoryChangedEventArgs(IReadOnlyList<EntityChange> changes)
    {
        // A null list becomes an empty array, so TotalChanges never throws and an event may carry
        // zero changes.
        Changes = changes ?? Array.Empty<EntityChange>();
        Timestamp = DateTime.UtcNow;
    }
}

using Welrotra.Types.Entities;
using Welrotra.Types.Enum;

namespace Welrotra.Monitor.Events;

/// <summary>
/// Represents a change to an entity
/// </summary>
public class EntityChange
{
    /// <summary>
    /// The entity that changed
    /// </summary>
    public IEntityIdentifier Entity { get; }

    /// <summary>
    /// Type of change
    /// </summary>
    public ChangeType ChangeType { get; }

    /// <summary>
    /// The entity type
    /// </summary>
    public EntityType? EntityType => Entity?.EntityType;

    /// <summary>
    /// The entity UUID
    /// </summary>
    public string Uuid => Entity?.Uuid;

    public EntityChange(IEntityIdentifier entity, ChangeType changeType)
    {
        // A null entity is accepted; EntityType and Uuid then return null instead of throwing.
        Entity = entity;
        ChangeType = changeType;
    }
}

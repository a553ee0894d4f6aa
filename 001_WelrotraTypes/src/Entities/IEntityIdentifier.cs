/*
 * Identifies an entity by pairing a string Uuid with its EntityType.
 */
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    public interface IEntityIdentifier
    {
        string Uuid { get; }

        EntityType EntityType { get; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Welrotra.Monitor.Events;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;

namespace Welrotra.Monitor.Repository
{
    /// <summary>
    /// Generic collection for a specific entity type with caching and update support.
    /// </summary>
    /// <typeparam name="TEntity">Entity type</typeparam>
    public class EntityCollection<TEntity> : IEnumerable<TEntity> where TEntity : BaseEntity, IEntityIdentifier
    {
        private readonly Dictionary<string, TEntity> _entities;
        private DateTime _lastUpdate;
        private readonly object _lock = new object();

        public EntityCollection()
        {
            // Keys are case-insensitive, so UUIDs that differ only in letter case share one entry.
            // Update builds its new dictionary with the same comparer so lookups agree.
            _entities = new Dictionary<string, TEntity>(StringComparer.OrdinalIgnoreCase);
            _lastUpdate = DateTime.MinValue;
        }

        /// <summary>
        /// Gets the entity type this collection stores.
        /// </summary>
        public EntityType? EntityType
        {
            get
            {
                lock (_lock)
                {
                    // Returns null when the collection is empty. The type is read from whichever
                    // entry comes first, so this assumes every entry has the same EntityType.
                    return _entities.Values.FirstOrDefault()?.EntityType;
                }
            }
        }

        /// <summary>
        /// Gets the last update time.
        /// </summary>
        public DateTime LastUpdate => _lastUpdate;

        /// <summary>
        /// Gets the number of entities in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _entities.Count;
                }
            }
        }

        /// <summary>
        /// Gets all entities in the collection.
        /// </summary>
        public IReadOnlyList<TEntity> Entities
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while
                    // Update replaces the contents.
                    return _entities.Values.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets the UUIDs of all entities in the collection.
        /// </summary>
        public IReadOnlyList<string> Uuids
        {
            get
            {
                lock (_lock)
                {
                    return _entities.Keys.ToList().AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Gets an entity by UUID.
        /// </summary>
        public bool TryGetValue(string uuid, out TEntity entity)
        {
            lock (_lock)
            {
                return _entities.TryGetValue(uuid, out entity);
            }
        }

        /// <summary>
        /// Gets an entity by UUID.
        /// </summary>
        public TEntity GetByUuid(string uuid)
        {
            if (string.IsNullOrEmpty(uuid)) return null;

            lock (_lock)
            {
                _entities.TryGetValue(uuid, out var entity);
                return entity;
            }
        }

        /// <summary>
        /// Checks if an entity with the specified UUID exists.
        /// </summary>
        public bool ContainsKey(string uuid)
        {
            if (string.IsNullOrEmpty(uuid)) return false;

            lock (_lock)
            {
                return _entities.ContainsKey(uuid);
            }
        }

        /// <summary>
        /// Updates the collection with new entities and returns the changes.
        /// </summary>
        /// <param name="newEntities">New entity collection</param>
        /// <returns>List of changes</returns>
        public IReadOnlyList<EntityChange> Update(IEnumerable<TEntity> newEntities)
        {
            // A null sequence reports nothing and leaves the cache untouched. An empty sequence
            // instead reports every cached entity as Removed and empties the cache.
            if (newEntities == null) return Array.Empty<EntityChange>();

            var changes = new List<EntityChange>();
            var newDict = new Dictionary<string, TEntity>(StringComparer.OrdinalIgnoreCase);

            // Build new dictionary
            foreach (var entity in newEntities)
            {
                if (entity == null) continue;
                // Entities without a UUID are dropped. When UUIDs repeat, the last entity wins.
                if (!string.IsNullOrEmpty(entity.Uuid))
                {
                    newDict[entity.Uuid] = entity;
                }
            }

            // The new dictionary is built outside the lock to keep it short. Diffing and replacing
            // happen under one lock, so readers never see a half-updated set.
            lock (_lock)
            {
                // Find created and modified entities
                foreach (var kvp in newDict)
                {
                    if (_entities.ContainsKey(kvp.Key))
                    {
                        // Any UUID present in both passes is reported as Updated; the entity
                        // contents are never compared. For example, old {a, b} and new {b, c} give
                        // b Updated, c Added and a Removed, with Removed entries listed last.
                        changes.Add(new EntityChange(kvp.Value, ChangeType.Updated));
                    }
                    else
                    {
                        changes.Add(new EntityChange(kvp.Value, ChangeType.Added));
                    }
                }

                // Find deleted entities (in old but not in new)
                foreach (var kvp in _entities)
                {
                    if (!newDict.ContainsKey(kvp.Key))
                    {
                        changes.Add(new EntityChange(kvp.Value, ChangeType.Removed));
                    }
                }

                // Update the collection
                _entities.Clear();
                foreach (var kvp in newDict)
                {
                    _entities[kvp.Key] = kvp.Value;
                }
                // The timestamp is set in UTC even when no changes were found.
                _lastUpdate = DateTime.UtcNow;
            }

            return changes.AsReadOnly();
        }

        /// <summary>
        /// Clears the collection and returns all entities as deleted.
        /// </summary>
        public IReadOnlyList<EntityChange> Clear()
        {
            lock (_lock)
            {
                // ToList is required here. A lazy Select would run only after the Clear below and
                // would yield nothing.
                var deleted = _entities.Values.Select(e => new EntityChange(e, ChangeType.Removed)).ToList();
                _entities.Clear();
                _lastUpdate = DateTime.UtcNow;
                return deleted.AsReadOnly();
            }
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            lock (_lock)
            {
                // Enumerates a snapshot taken under the lock, so changes made during enumeration
                // are not seen and do not throw.
                return _entities.Values.ToList().GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

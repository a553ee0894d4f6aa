/*
 * Abstract root for entities: subclasses supply EntityType, all share a settable Uuid, and
 * ParseStat turns stored string stats into numbers.
 */
using System.Collections.Generic;
using System.Globalization;
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    public abstract class BaseEntity : IEntityIdentifier
    {
        protected BaseEntity() { }

        /// <summary>
        /// Yields 0 for a null dictionary, an absent key or unparsable text, so a missing stat
        /// reads as zero; e.g. "1,234.5" gives 1234.5.
        /// </summary>
        protected static double ParseStat(Dictionary<string, string> stats, string key)
        {
            if (stats == null || !stats.TryGetValue(key, out var value))
            {
                return 0;
            }

            // The service writes numbers with a dot, so they are read with the invariant culture.
            if (!double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                return 0;
            }
            return result;
        }

        public abstract EntityType EntityType { get; }
        public virtual string Uuid { get; set; }
    }
}

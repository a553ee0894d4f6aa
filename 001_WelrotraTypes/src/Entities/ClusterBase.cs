/*
 * Abstract cluster entity that fixes EntityType to Cluster and declares overridable properties for
 * naming, versions, node count, external address, failover and name and NTP servers.
 */
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    public abstract class ClusterBase : BaseEntity, IEntityIdentifier
    {
        protected ClusterBase() { }
        public override EntityType EntityType => EntityType.Cluster;
        public virtual string Name { get; set; }
        public virtual string Version { get; set; }
        public virtual string FullVersion { get; set; }
        public virtual int NumNodes { get; set; }
        public virtual string ExternalIpAddress { get; set; }
        public virtual bool? FailoverEnabled { get; set; }
        public virtual string[] NameServers { get; set; }
        public virtual string[] NtpServers { get; set; }

        /// <summary>
        /// Returns 0 for every key unless a subclass overrides it.
        /// </summary>
        public virtual double GetStat(string keyName)
        {
            return 0;
        }

        /// <summary>
        /// Defaults to false unless overridden.
        /// </summary>
        public virtual bool IsPrismCentral => false;
    }
}

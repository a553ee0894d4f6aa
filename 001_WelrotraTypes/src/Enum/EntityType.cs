/*
 * Six entity kinds, valued zero (VirtualMachine) through five (Snapshot) by declaration order.
 */
namespace Welrotra.Types.Enum;

public enum EntityType
{
    VirtualMachine,
    VDisk,
    Host,
    Cluster,
    Datastore,
    Snapshot
}

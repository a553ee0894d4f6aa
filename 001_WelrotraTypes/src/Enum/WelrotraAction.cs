/*
 * Seven host and VM actions numbered one to seven, so zero names no action.
 */
namespace Welrotra.Types.Enum;

public enum WelrotraAction
{
    HostEnterMaintenanceMode = 1,
    HostExitMaintenanceMode = 2,
    ForcePowerOffVm = 3,
    ForceResetVm = 4,
    PowerOnVm = 5,
    RestartGuest = 6,
    ShutdownGuest = 7,
}

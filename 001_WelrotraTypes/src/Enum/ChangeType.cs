/*
 * Three kinds of change, implicitly numbered zero (Added) to two (Removed).
 */
namespace Welrotra.Types.Enum;

public enum ChangeType
{
    Added,
    Updated,
    Removed
}

/*
 * Five connection states with explicit values; SignInRequired, zero, is the enum's default.
 */
namespace WeldeBex.Windows.Core;

public enum ConnectionState
{
    SignInRequired = 0,
    Connecting = 1,
    Tracking = 2,
    Offline = 3,
    ActionRequired = 4,
}

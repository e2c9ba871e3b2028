/*
 * Gives a 1 second delay after one failure and 2 seconds after two, null from three on, and throws
 * below one.
 */
namespace WeldeBex.Windows.Core;

public static class RestartBackoffPolicy
{
    public static TimeSpan? DelayAfterFailure(int consecutiveFailures) => consecutiveFailures switch
    {
        < 1 => throw new ArgumentOutOfRangeException(nameof(consecutiveFailures)),
        1 => TimeSpan.FromSeconds(1),
        2 => TimeSpan.FromSeconds(2),
        _ => null
    };
}

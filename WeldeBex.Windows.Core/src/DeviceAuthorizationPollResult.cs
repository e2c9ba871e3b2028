namespace WeldeBex.Windows.Core;

/// <summary>
/// One poll outcome; Authorized, Denied, Expired and Claimed are final, Pending and SlowDown say how
/// long to wait before the next poll.
/// </summary>
public abstract record DeviceAuthorizationPollResult
{
    public sealed record Authorized(string ApiKey) : DeviceAuthorizationPollResult;

    public sealed record Pending(TimeSpan Interval, TimeSpan ExpiresIn) : DeviceAuthorizationPollResult;

    public sealed record SlowDown(TimeSpan Interval) : DeviceAuthorizationPollResult;

    public sealed record Denied : DeviceAuthorizationPollResult;

    public sealed record Expired : DeviceAuthorizationPollResult;

    public sealed record Claimed : DeviceAuthorizationPollResult;
}

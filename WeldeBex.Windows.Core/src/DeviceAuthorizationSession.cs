/*
 * Immutable record with value equality, holding one authorization session's codes, verification
 * links, expiry and interval.
 */
namespace WeldeBex.Windows.Core;

public sealed record DeviceAuthorizationSession(
    Guid AuthorizationId,
    string DeviceCode,
    string UserCode,
    Uri VerificationUri,
    Uri VerificationUriComplete,
    DateTimeOffset ExpiresAt,
    TimeSpan Interval);

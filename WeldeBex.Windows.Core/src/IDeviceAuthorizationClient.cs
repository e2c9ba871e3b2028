/*
 * Contract for device sign-in: StartAsync opens a session for a device, PollAsync checks that
 * session, RevokeAsync ends a key.
 */
namespace WeldeBex.Windows.Core;

public interface IDeviceAuthorizationClient
{
    Task<DeviceAuthorizationSession> StartAsync(Uri serverUri, Guid deviceId, string deviceName, string clientVersion, CancellationToken cancellationToken);

    Task<DeviceAuthorizationPollResult> PollAsync(Uri serverUri, DeviceAuthorizationSession session, CancellationToken cancellationToken);

    /// <summary>
    /// Revocation works from the API key alone, with no session.
    /// </summary>
    Task RevokeAsync(Uri serverUri, string apiKey, CancellationToken cancellationToken);
}

/*
 * Start reply read from snake_case JSON; the tests show ExpiresIn and Interval are seconds, which
 * StartAsync turns into an expiry instant and a poll interval.
 */
using System.Text.Json.Serialization;

namespace WeldeBex.Windows.Core;

/// <summary>
/// Missing fields keep their defaults, so StartAsync can reject a partial reply.
/// </summary>
internal sealed record DeviceAuthorizationStartResponse
{
    [JsonPropertyName("authorization_id")]
    public Guid AuthorizationId { get; init; }

    [JsonPropertyName("device_code")]
    public string DeviceCode { get; init; } = "";

    [JsonPropertyName("user_code")]
    public string UserCode { get; init; } = "";

    [JsonPropertyName("verification_uri")]
    public Uri? VerificationUri { get; init; }

    [JsonPropertyName("verification_uri_complete")]
    public Uri? VerificationUriComplete { get; init; }

    [JsonPropertyName("expires_in")]
    public double ExpiresIn { get; init; }

    [JsonPropertyName("interval")]
    public double Interval { get; init; }
}

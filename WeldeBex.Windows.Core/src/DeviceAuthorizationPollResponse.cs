/*
 * Binds the snake_case JSON fields of a device-authorization poll reply to properties through
 * System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace WeldeBex.Windows.Core;

internal sealed record DeviceAuthorizationPollResponse
{
    /// <summary>
    /// Stays empty rather than null when the reply omits status.
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; init; } = "";

    [JsonPropertyName("api_key")]
    public string? ApiKey { get; init; }

    [JsonPropertyName("interval")]
    public double? Interval { get; init; }

    [JsonPropertyName("expires_in")]
    public double? ExpiresIn { get; init; }
}

/*
 * Immutable snapshot of tracker state exchanged as JSON, with each property bound to a snake_case
 * key through System.Text.Json attributes. Keys missing from the JSON leave the initializer
 * defaults in place.
 */
using System;
using System.Text.Json.Serialization;

namespace WeldeBex.Windows.Core;

public sealed record TrackerStatus
{
    [JsonPropertyName("schema_version")]
    public int SchemaVersion { get; init; }

    [JsonPropertyName("tracker_version")]
    public string TrackerVersion { get; init; } = "unknown";

    [JsonPropertyName("device_id")]
    public string DeviceId { get; init; } = "";

    [JsonPropertyName("device_name")]
    public string DeviceName { get; init; } = "";

    [JsonPropertyName("queued_heartbeats")]
    public int QueuedHeartbeats { get; init; }

    [JsonPropertyName("queued_activity_segments")]
    public int QueuedActivitySegments { get; init; }

    /// <summary>
    /// Starts as "unknown" rather than empty, so a missing coverage key reads as unknown.
    /// </summary>
    [JsonPropertyName("presence_coverage")]
    public string PresenceCoverage { get; init; } = "unknown";

    [JsonPropertyName("presence_reason")]
    public string PresenceReason { get; init; } = "";

    /// <summary>
    /// Nullable, so a missing or null key leaves it null instead of a default timestamp.
    /// </summary>
    [JsonPropertyName("last_successful_upload_at")]
    public DateTimeOffset? LastSuccessfulUploadAt { get; init; }

    [JsonPropertyName("last_upload_error_kind")]
    public string? LastUploadErrorKind { get; init; }

    [JsonPropertyName("last_upload_error")]
    public string? LastUploadError { get; init; }
}

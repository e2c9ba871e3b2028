/*
 * Body posted to start a device sign-in; the client tests show Platform is sent as "windows".
 */
using System.Text.Json.Serialization;

namespace WeldeBex.Windows.Core;

internal sealed record DeviceAuthorizationStartRequest(
    [property: JsonPropertyName("device_id")] Guid DeviceId,
    [property: JsonPropertyName("device_name")] string DeviceName,
    [property: JsonPropertyName("platform")] string Platform,
    [property: JsonPropertyName("client_version")] string ClientVersion);

/*
 * Poll body: the authorization id and its device code, under snake_case JSON names.
 */
using System.Text.Json.Serialization;

namespace WeldeBex.Windows.Core;

internal sealed record DeviceAuthorizationPollRequest(
    [property: JsonPropertyName("authorization_id")] Guid AuthorizationId,
    [property: JsonPropertyName("device_code")] string DeviceCode);

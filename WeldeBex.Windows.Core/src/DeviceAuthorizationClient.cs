/*
 * Runs a device authorization flow over HTTP against a WeldeBex server. StartAsync registers the
 * device and returns a session holding the codes, the verification links, an absolute expiry and a
 * poll interval. PollAsync is then called with that session until it returns a terminal result.
 * RevokeAsync invalidates an issued API key. All three build their URLs through Endpoint and send
 * through SendAsync, and they report timeouts, unreachable hosts, unexpected statuses and bad
 * payloads as DeviceAuthorizationException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace WeldeBex.Windows.Core;

public sealed class DeviceAuthorizationException(string message) : Exception(message);

public sealed class DeviceAuthorizationClient(HttpClient httpClient) : IDeviceAuthorizationClient
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching when reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// A response body larger than 64 KiB is reported as an invalid response.
    /// </summary>
    private const int MaximumResponseBytes = 64 * 1024;

    public async Task<DeviceAuthorizationSession> StartAsync(
        Uri serverUri,
        Guid deviceId,
        string deviceName,
        string clientVersion,
        CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint(serverUri, "device-authorizations"))
        {
            Content = JsonContent.Create(new DeviceAuthorizationStartRequest(deviceId, deviceName, "windows", clientVersion), options: JsonOptions)
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // Only 201 Created is accepted. Any other status, including 200, becomes a rejection that
        // names the numeric code.
        if (response.StatusCode != HttpStatusCode.Created) throw Rejected(response.StatusCode);
        var body = await ReadJsonAsync<DeviceAuthorizationStartResponse>(response, cancellationToken).ConfigureAwait(false);
        // Every field the session needs must be present, and the expiry and the interval must be
        // positive. Otherwise the whole response is rejected instead of returning a partial
        // session.
        if (body.AuthorizationId == Guid.Empty || string.IsNullOrWhiteSpace(body.DeviceCode) || string.IsNullOrWhiteSpace(body.UserCode) ||
            body.VerificationUri is null || body.VerificationUriComplete is null || body.ExpiresIn <= 0 || body.Interval <= 0)
        {
            throw new DeviceAuthorizationException("WeldeBex returned an invalid authorization response.");
        }

        // For example, ExpiresIn 900 read at 12:00:00 UTC gives an expiry of 12:15:00, and
        // Interval 5 becomes a 5-second TimeSpan.
        return new(body.AuthorizationId, body.DeviceCode, body.UserCode, body.VerificationUri, body.VerificationUriComplete,
            DateTimeOffset.UtcNow.AddSeconds(body.ExpiresIn), TimeSpan.FromSeconds(body.Interval));
    }

    public async Task<DeviceAuthorizationPollResult> PollAsync(Uri serverUri, DeviceAuthorizationSession session, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint(serverUri, "device-authorizations/poll"))
        {
            Content = JsonContent.Create(new DeviceAuthorizationPollRequest(session.AuthorizationId, session.DeviceCode), options: JsonOptions)
        };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is parsed before the status is checked. An unexpected status with a non-JSON
        // body therefore surfaces as an invalid-response error, not as a rejection.
        var body = await ReadJsonAsync<DeviceAuthorizationPollResponse>(response, cancellationToken).ConfigureAwait(false);
        // The status code and the status string must match as a pair. For example, 200 with
        // "pending", or "authorized" without an API key, falls through to the rejection arm.
        return (response.StatusCode, body.Status) switch
        {
            (HttpStatusCode.OK, "authorized") when !string.IsNullOrWhiteSpace(body.ApiKey) => new DeviceAuthorizationPollResult.Authorized(body.ApiKey),
            (HttpStatusCode.Accepted, "pending") => new DeviceAuthorizationPollResult.Pending(Seconds(body.Interval, session.Interval), TimeSpan.FromSeconds(Math.Max(body.ExpiresIn ?? 0, 0))),
            (HttpStatusCode.TooManyRequests, "slow_down") => new DeviceAuthorizationPollResult.SlowDown(Seconds(body.Interval, session.Interval)),
            (HttpStatusCode.Forbidden, "denied") => new DeviceAuthorizationPollResult.Denied(),
            (HttpStatusCode.Gone, "expired") => new DeviceAuthorizationPollResult.Expired(),
            (HttpStatusCode.Conflict, "claimed") => new DeviceAuthorizationPollResult.Claimed(),
            _ => throw Rejected(response.StatusCode)
        };
    }

    public async Task RevokeAsync(Uri serverUri, string apiKey, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, Endpoint(serverUri, "device/revoke"));
        // The API key is sent as a bearer token, and only 204 No Content counts as success.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode != HttpStatusCode.NoContent) throw Rejected(response.StatusCode);
    }

    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, and ReadJsonAsync reads the
        // body later.
        try { return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false); }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested) { throw new DeviceAuthorizationException("WeldeBex did not respond in time."); }
        catch (HttpRequestException) { throw new DeviceAuthorizationException("WeldeBex could not be reached."); }
    }

    private static async Task<T> ReadJsonAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var bytes = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        if (bytes.Length > MaximumResponseBytes) throw new DeviceAuthorizationException("WeldeBex returned an invalid authorization response.");
        try { return JsonSerializer.Deserialize<T>(bytes, JsonOptions) ?? throw new JsonException("Missing payload."); }
        catch (JsonException) { throw new DeviceAuthorizationException("WeldeBex returned an invalid authorization response."); }
    }

    /// <summary>
    /// For example, 7.5 gives 7.5 seconds, while null, 0 or -1 gives the fallback.
    /// </summary>
    private static TimeSpan Seconds(double? value, TimeSpan fallback) => value is > 0 ? TimeSpan.FromSeconds(value.Value) : fallback;

    private static Uri Endpoint(Uri serverUri, string path)
    {
        // Only absolute http or https addresses are accepted.
        if (!serverUri.IsAbsoluteUri || serverUri.Scheme is not ("https" or "http")) throw new DeviceAuthorizationException("The WeldeBex server address is invalid.");
        // Trailing slashes are trimmed, so a base address with or without a final slash gets
        // exactly one slash before the path, and any base path is kept.
        return new Uri(serverUri.AbsoluteUri.TrimEnd('/') + "/" + path, UriKind.Absolute);
    }

    private static DeviceAuthorizationException Rejected(HttpStatusCode status) => new($"WeldeBex rejected device authorization (HTTP {(int)status}).");
}

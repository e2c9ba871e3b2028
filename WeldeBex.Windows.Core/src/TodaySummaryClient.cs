/*
 * Fetches today's total from a server endpoint with a bearer API key and returns its display text
 * and seconds as a TodaySummary. It throws on a failing status, on a body over 64 KiB, and on JSON
 * that lacks non-empty text or has negative seconds.
 */
using System.IO;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WeldeBex.Windows.Core;

public sealed class TodaySummaryClient : ITodaySummaryClient
{
    private readonly HttpClient httpClient;
    private const int MaximumResponseBytes = 64 * 1024;

    public TodaySummaryClient(HttpClient httpClient)
    {
        this.httpClient = httpClient;
    }

    public async Task<TodaySummary> FetchAsync(Uri serverUri, string apiKey, CancellationToken cancellationToken)
    {
        // Trimming the trailing slash avoids a double slash: a base ending in /api/ gives
        // .../api/users/current/statusbar/today.
        var url = new Uri(serverUri.AbsoluteUri.TrimEnd('/') + "/users/current/statusbar/today", UriKind.Absolute);
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
        // ResponseHeadersRead lets the status be checked before any of the body is read.
        using var response = await httpClient.SendAsync(
            request,
            HttpCompletionOption.ResponseHeadersRead,
            cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"WeldeBex rejected the Today request (HTTP {(int)response.StatusCode}).");
        }

        var responseBytes = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
        // A body over 65,536 bytes is rejected before it is parsed.
        if (responseBytes.Length > MaximumResponseBytes)
        {
            throw new InvalidDataException("WeldeBex returned an invalid Today response.");
        }

        // Missing nested objects, or a literal null body, turn into a null total through the
        // null-conditional chain; malformed JSON makes Deserialize throw JsonException.
        var body = JsonSerializer.Deserialize<TodayResponse>(responseBytes);
        var total = body?.Data?.GrandTotal;
        if (total is null || string.IsNullOrWhiteSpace(total.Text) || total.TotalSeconds < 0)
        {
            throw new InvalidDataException("WeldeBex returned an invalid Today response.");
        }
        return new TodaySummary(total.Text, total.TotalSeconds);
    }

    /// <summary>
    /// These records map the snake_case JSON path data.grand_total.text and total_seconds.
    /// </summary>
    private sealed record TodayResponse([property: JsonPropertyName("data")] TodayData Data);
    private sealed record TodayData([property: JsonPropertyName("grand_total")] TodayTotal GrandTotal);
    private sealed record TodayTotal(
        [property: JsonPropertyName("text")] string Text,
        [property: JsonPropertyName("total_seconds")] int TotalSeconds);
}

/*
 * Contract that fetches a TodaySummary from a server using an API key.
 */
namespace WeldeBex.Windows.Core;

public interface ITodaySummaryClient
{
    Task<TodaySummary> FetchAsync(Uri serverUri, string apiKey, CancellationToken cancellationToken);
}

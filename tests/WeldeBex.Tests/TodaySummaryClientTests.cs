/*
 * Tests TodaySummaryClient. A good reply maps data.grand_total to a TodaySummary, and the key is
 * sent as a Bearer header. A failed status raises HttpRequestException and a bad body raises
 * InvalidDataException.
 */
using System.Net;
using WeldeBex.Windows.Core;

namespace WeldeBex.Tests;

public sealed class TodaySummaryClientTests
{
    /// <summary>
    /// Has no trailing slash, yet the expected URL still keeps api/v1 before the route.
    /// </summary>
    private static readonly Uri Server = new("https://weldebex.test/api/v1");

    [Fact]
    public async Task FetchAsyncReturnsTheTextAndSeconds()
    {
        var handler = new StubHandler(HttpStatusCode.OK, """{"data":{"grand_total":{"text":"1 hr 30 mins","total_seconds":5400}}}""");

        var today = await new TodaySummaryClient(new HttpClient(handler)).FetchAsync(Server, "secret", CancellationToken.None);

        Assert.Equal(new TodaySummary("1 hr 30 mins", 5400), today);
        Assert.Equal("https://weldebex.test/api/v1/users/current/statusbar/today", handler.Request!.RequestUri!.AbsoluteUri);
        Assert.Equal("Bearer secret", handler.Request.Headers.Authorization!.ToString());
    }

    [Theory]
    [InlineData(HttpStatusCode.Unauthorized, """{"data":{"grand_total":{"text":"1 hr","total_seconds":3600}}}""", typeof(HttpRequestException))]
    [InlineData(HttpStatusCode.OK, """{"data":{}}""", typeof(InvalidDataException))]
    [InlineData(HttpStatusCode.OK, """{"data":{"grand_total":{"text":" ","total_seconds":60}}}""", typeof(InvalidDataException))]
    [InlineData(HttpStatusCode.OK, """{"data":{"grand_total":{"text":"-1 min","total_seconds":-60}}}""", typeof(InvalidDataException))]
    public async Task FetchAsyncRejectsAFailedStatusOrAnInvalidBody(HttpStatusCode status, string reply, Type expected)
    {
        var client = new TodaySummaryClient(new HttpClient(new StubHandler(status, reply)));

        await Assert.ThrowsAsync(expected, () => client.FetchAsync(Server, "secret", CancellationToken.None));
    }
}

/*
 * Checks DeviceAuthorizationClient against canned replies from StubHandler. The tests cover the
 * URL and JSON body each call sends, how a start reply becomes a session, how each pair of poll
 * status and HTTP code maps to a result, and which statuses or bodies raise
 * DeviceAuthorizationException. Each test builds its own handler, so Request and RequestBody hold
 * only that test's single call.
 */
using System.Net;
using System.Text.Json;
using WeldeBex.Windows.Core;

namespace WeldeBex.Tests;

public sealed class DeviceAuthorizationClientTests
{
    /// <summary>
    /// Ends with a slash; the expected URLs show each route appended after api/v1/ with no doubled
    /// slash.
    /// </summary>
    private static readonly Uri Server = new("https://weldebex.test/api/v1/");

    /// <summary>
    /// Its 7-second interval is what the poll tests expect when a reply gives no interval or gives
    /// zero; the expiry is five minutes out.
    /// </summary>
    private static readonly DeviceAuthorizationSession Session = new(
        Guid.NewGuid(), "device-code", "ABCD", new Uri("https://weldebex.test/device"),
        new Uri("https://weldebex.test/device?user_code=ABCD"), DateTimeOffset.UtcNow.AddMinutes(5), TimeSpan.FromSeconds(7));

    /// <summary>
    /// expires_in 300 and interval 2 are seconds: the first test expects an Interval of 2 s and an
    /// ExpiresAt about 300 s from now.
    /// </summary>
    private const string StartReply = """
        {"authorization_id":"6f1c1f4e-8f3a-4c55-9d43-0a0c3f2b1a77","device_code":"dc","user_code":"ABCD",
         "verification_uri":"https://weldebex.test/device","verification_uri_complete":"https://weldebex.test/device?user_code=ABCD",
         "expires_in":300,"interval":2}
        """;

    [Fact]
    public async Task StartAsyncPostsTheDeviceAndReturnsTheSession()
    {
        var handler = new StubHandler(HttpStatusCode.Created, StartReply);
        var deviceId = Guid.NewGuid();

        var session = await new DeviceAuthorizationClient(new HttpClient(handler)).StartAsync(Server, deviceId, "desk", "1.2.3", CancellationToken.None);

        Assert.Equal(HttpMethod.Post, handler.Request!.Method);
        Assert.Equal("https://weldebex.test/api/v1/device-authorizations", handler.Request.RequestUri!.AbsoluteUri);
        using var sent = JsonDocument.Parse(handler.RequestBody!);
        Assert.Equal(deviceId, sent.RootElement.GetProperty("device_id").GetGuid());
        Assert.Equal("desk", sent.RootElement.GetProperty("device_name").GetString());
        // Platform is not an argument to StartAsync, so the client supplies "windows" itself.
        Assert.Equal("windows", sent.RootElement.GetProperty("platform").GetString());
        Assert.Equal("1.2.3", sent.RootElement.GetProperty("client_version").GetString());
        Assert.Equal(Guid.Parse("6f1c1f4e-8f3a-4c55-9d43-0a0c3f2b1a77"), session.AuthorizationId);
        Assert.Equal(("dc", "ABCD"), (session.DeviceCode, session.UserCode));
        Assert.Equal("https://weldebex.test/device?user_code=ABCD", session.VerificationUriComplete.AbsoluteUri);
        Assert.Equal(TimeSpan.FromSeconds(2), session.Interval);
        // ExpiresAt is computed from expires_in when the reply arrives, so a 10-second window
        // allows for the time the test itself takes.
        Assert.InRange(session.ExpiresAt - DateTimeOffset.UtcNow, TimeSpan.FromSeconds(290), TimeSpan.FromSeconds(300));
    }

    /// <summary>
    /// Rejected: 200 where 201 is needed, a reply without the verification addresses, and a body
    /// that is not JSON.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, StartReply)]
    [InlineData(HttpStatusCode.Created, """{"authorization_id":"6f1c1f4e-8f3a-4c55-9d43-0a0c3f2b1a77","device_code":"dc","user_code":"ABCD","expires_in":300,"interval":2}""")]
    [InlineData(HttpStatusCode.Created, "not json")]
    public async Task StartAsyncRejectsAnotherStatusOrAPartialReply(HttpStatusCode status, string reply)
    {
        var client = new DeviceAuthorizationClient(new HttpClient(new StubHandler(status, reply)));

        await Assert.ThrowsAsync<DeviceAuthorizationException>(() => client.StartAsync(Server, Guid.NewGuid(), "desk", "1", CancellationToken.None));
    }

    /// <summary>
    /// Each status string is accepted only with its own HTTP code. A missing or zero interval falls
    /// back to the session's 7 s, and a missing expires_in becomes zero.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, """{"status":"authorized","api_key":"key"}""", "Authorized { ApiKey = key }")]
    [InlineData(HttpStatusCode.Accepted, """{"status":"pending","interval":3,"expires_in":120}""", "Pending { Interval = 00:00:03, ExpiresIn = 00:02:00 }")]
    [InlineData(HttpStatusCode.Accepted, """{"status":"pending"}""", "Pending { Interval = 00:00:07, ExpiresIn = 00:00:00 }")]
    [InlineData(HttpStatusCode.TooManyRequests, """{"status":"slow_down","interval":10}""", "SlowDown { Interval = 00:00:10 }")]
    [InlineData(HttpStatusCode.TooManyRequests, """{"status":"slow_down","interval":0}""", "SlowDown { Interval = 00:00:07 }")]
    [InlineData(HttpStatusCode.Forbidden, """{"status":"denied"}""", "Denied { }")]
    [InlineData(HttpStatusCode.Gone, """{"status":"expired"}""", "Expired { }")]
    [InlineData(HttpStatusCode.Conflict, """{"status":"claimed"}""", "Claimed { }")]
    public async Task PollAsyncMapsEachStatusPairToItsResult(HttpStatusCode status, string reply, string expected)
    {
        var handler = new StubHandler(status, reply);

        var result = await new DeviceAuthorizationClient(new HttpClient(handler)).PollAsync(Server, Session, CancellationToken.None);

        Assert.Equal(expected, result.ToString());
        // Whatever the reply, every poll posts the session's id and device code to the poll route.
        Assert.Equal("https://weldebex.test/api/v1/device-authorizations/poll", handler.Request!.RequestUri!.AbsoluteUri);
        using var sent = JsonDocument.Parse(handler.RequestBody!);
        Assert.Equal(Session.AuthorizationId, sent.RootElement.GetProperty("authorization_id").GetGuid());
        Assert.Equal("device-code", sent.RootElement.GetProperty("device_code").GetString());
    }

    /// <summary>
    /// Rejected: a known status under the wrong HTTP code, a blank api_key, a not_found reply, and
    /// a JSON null body.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.OK, """{"status":"pending"}""")]
    [InlineData(HttpStatusCode.Accepted, """{"status":"authorized","api_key":"key"}""")]
    [InlineData(HttpStatusCode.OK, """{"status":"authorized","api_key":" "}""")]
    [InlineData(HttpStatusCode.NotFound, """{"status":"not_found"}""")]
    [InlineData(HttpStatusCode.Accepted, "null")]
    public async Task PollAsyncRejectsAMismatchedOrInvalidReply(HttpStatusCode status, string reply)
    {
        var client = new DeviceAuthorizationClient(new HttpClient(new StubHandler(status, reply)));

        await Assert.ThrowsAsync<DeviceAuthorizationException>(() => client.PollAsync(Server, Session, CancellationToken.None));
    }

    [Fact]
    public async Task RevokeAsyncPostsTheBearerKey()
    {
        // 204 No Content is the one status RevokeAsync accepts.
        var handler = new StubHandler(HttpStatusCode.NoContent, "");

        await new DeviceAuthorizationClient(new HttpClient(handler)).RevokeAsync(Server, "secret", CancellationToken.None);

        Assert.Equal(HttpMethod.Post, handler.Request!.Method);
        Assert.Equal("https://weldebex.test/api/v1/device/revoke", handler.Request.RequestUri!.AbsoluteUri);
        Assert.Equal("Bearer secret", handler.Request.Headers.Authorization!.ToString());
    }

    /// <summary>
    /// 200 and 401 fail on their status, while the ftp address fails even though the reply is 204.
    /// </summary>
    [Theory]
    [InlineData("https://weldebex.test/api/v1", HttpStatusCode.OK)]
    [InlineData("https://weldebex.test/api/v1", HttpStatusCode.Unauthorized)]
    [InlineData("ftp://weldebex.test/api/v1", HttpStatusCode.NoContent)]
    public async Task RevokeAsyncFailsOnAnythingButNoContentOrOnABadAddress(string server, HttpStatusCode status)
    {
        var client = new DeviceAuthorizationClient(new HttpClient(new StubHandler(status, "")));

        await Assert.ThrowsAsync<DeviceAuthorizationException>(() => client.RevokeAsync(new Uri(server), "secret", CancellationToken.None));
    }
}

// A stand-in for the WeldeBex server, for trying the libraries here; it is not the real server.
// It serves only the sign-in, sign-out and Today routes that the clients call, keeps its state in
// memory, and is started as:
//   dotnet run --project stubs/WeldeBexServer -- --urls http://127.0.0.1:5080 --today-seconds 5400
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
var app = builder.Build();
var todaySeconds = app.Configuration.GetValue("today-seconds", 0);
const string Prefix = "/api/weldebex/v1";
var interval = TimeSpan.FromSeconds(1);
var lifetime = TimeSpan.FromSeconds(300);
var authorizations = new List<Authorization>();
var apiKeys = new HashSet<string>();
var gate = new object();
var api = app.MapGroup(Prefix);

api.MapPost("/device-authorizations", (StartRequest body, HttpRequest request) =>
{
    if (body.DeviceId is null || string.IsNullOrWhiteSpace(body.DeviceName)) return Results.Json(new { Status = "invalid_request" }, statusCode: 400);
    var authorization = new Authorization(Guid.NewGuid(), RandomText(), RandomNumberGenerator.GetString("BCDFGHJKLMNPQRSTVWXZ", 8), DateTimeOffset.UtcNow + lifetime);
    lock (gate) authorizations.Add(authorization);
    var page = $"{request.Scheme}://{request.Host}{Prefix}/device";
    return Results.Json(new
    {
        authorization.AuthorizationId, authorization.DeviceCode, authorization.UserCode, VerificationUri = page,
        VerificationUriComplete = page + "?user_code=" + authorization.UserCode, ExpiresIn = lifetime.TotalSeconds, Interval = interval.TotalSeconds
    }, statusCode: 201);
});

// The page that a person opens to approve the sign-in, or to deny it with deny=true.
api.MapGet("/device", ([FromQuery(Name = "user_code")] string? userCode, bool deny = false) =>
{
    lock (gate)
    {
        var authorization = authorizations.Find(a => a.UserCode == userCode);
        if (authorization is null) return Results.Text("Unknown code.", statusCode: 404);
        authorization.Approved = !deny;
        return Results.Text(deny ? $"Denied the sign-in with code {userCode}." : $"Approved the sign-in with code {userCode}.");
    }
});

api.MapPost("/device-authorizations/poll", (PollRequest body) =>
{
    lock (gate)
    {
        var authorization = authorizations.Find(a => a.AuthorizationId == body.AuthorizationId && a.DeviceCode == body.DeviceCode);
        if (authorization is null) return Results.Json(new { Status = "not_found" }, statusCode: 404);
        var now = DateTimeOffset.UtcNow;
        var sincePrevious = now - authorization.PolledAt;
        authorization.PolledAt = now;
        if (authorization.Claimed) return Results.Json(new { Status = "claimed" }, statusCode: 409);
        if (authorization.Approved == false) return Results.Json(new { Status = "denied" }, statusCode: 403);
        if (now >= authorization.ExpiresAt) return Results.Json(new { Status = "expired" }, statusCode: 410);
        if (sincePrevious < interval) return Results.Json(new { Status = "slow_down", Interval = interval.TotalSeconds }, statusCode: 429);
        if (authorization.Approved != true)
        {
            return Results.Json(new { Status = "pending", Interval = interval.TotalSeconds, ExpiresIn = (int)(authorization.ExpiresAt - now).TotalSeconds }, statusCode: 202);
        }
        authorization.Claimed = true;
        var apiKey = RandomText();
        apiKeys.Add(apiKey);
        return Results.Json(new { Status = "authorized", ApiKey = apiKey });
    }
});

api.MapPost("/device/revoke", (HttpRequest request) =>
{
    lock (gate) return apiKeys.Remove(BearerKey(request)) ? Results.NoContent() : Results.Unauthorized();
});

api.MapGet("/users/current/statusbar/today", (HttpRequest request) =>
{
    lock (gate) if (!apiKeys.Contains(BearerKey(request))) return Results.Unauthorized();
    return Results.Json(new { Data = new { GrandTotal = new { Text = DurationText(todaySeconds), TotalSeconds = todaySeconds } } });
});

app.Run();

static string RandomText() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));

static string BearerKey(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : "";
}

// 5400 gives "1 hr 30 mins", 60 gives "1 min", 0 gives "0 mins".
static string DurationText(int seconds)
{
    var (hours, minutes) = (seconds / 3600, seconds % 3600 / 60);
    var parts = new List<string>();
    if (hours > 0) parts.Add(hours + (hours == 1 ? " hr" : " hrs"));
    if (minutes > 0 || hours == 0) parts.Add(minutes + (minutes == 1 ? " min" : " mins"));
    return string.Join(' ', parts);
}

record StartRequest(Guid? DeviceId, string? DeviceName);

record PollRequest(Guid AuthorizationId, string? DeviceCode);

sealed record Authorization(Guid AuthorizationId, string DeviceCode, string UserCode, DateTimeOffset ExpiresAt)
{
    public bool? Approved { get; set; }
    public bool Claimed { get; set; }
    public DateTimeOffset PolledAt { get; set; } = DateTimeOffset.MinValue;
}

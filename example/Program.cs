// Does a caller's part against a WeldeBex server: migration, api_url, sign-in, Today, tray state, revoke.
//   dotnet run --project example -- http://127.0.0.1:5080/api/weldebex/v1 <folder>
using System.Reflection;
using System.Text.Json;
using WeldeBex.Windows.Core;
using WeldeBex.WindowsApp.Core;

// Needs exactly the server URL and the folder that holds tracker.cfg and status.json; any other
// count exits with code 2.
if (args.Length != 2)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- <server url> <folder>");
    return 2;
}
try
{
    // NormalizeServerUrl throws ArgumentException for a relative or non-http address, and the
    // catch below turns that into exit code 1.
    var settings = AppSettings.Default with { ServerUrl = AppSettingsStore.NormalizeServerUrl(args[0]) };
    var configPath = Path.Combine(args[1], "tracker.cfg");
    var store = new MemoryCredentialStore();
    // Migration runs before api_url is written, so an api_key still in tracker.cfg is moved into
    // the store first and can make the sign-in below unnecessary.
    var migration = await new LegacyTrackerMigration(configPath, store, new NoOwnedTasks()).RunAsync(CancellationToken.None);
    Console.WriteLine($"Migration: {migration}");
    new TrackerConfigFile(configPath).SetApiUrl(settings.ServerUrl);
    Console.WriteLine($"Wrote api_url to {configPath}");

    var server = new Uri(settings.ServerUrl);
    using var httpClient = new HttpClient();
    var authorizationClient = new DeviceAuthorizationClient(httpClient);
    // Sign-in runs only when migration left no key in the store.
    if (store.Read() is null)
    {
        // With no assembly version, "0.0.0" is sent as the client version.
        var version = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "0.0.0";
        var session = await authorizationClient.StartAsync(server, Guid.NewGuid(), Environment.MachineName, version, CancellationToken.None);
        Console.WriteLine($"Sign in with code {session.UserCode}: open {session.VerificationUriComplete}");
        DeviceAuthorizationPollResult result;
        // Pending and SlowDown carry the wait before the next poll; every other result is final
        // and ends the loop.
        while (true)
        {
            result = await authorizationClient.PollAsync(server, session, CancellationToken.None);
            TimeSpan? wait = result switch
            {
                DeviceAuthorizationPollResult.Pending pending => pending.Interval,
                DeviceAuthorizationPollResult.SlowDown slowDown => slowDown.Interval,
                _ => null
            };
            if (wait is null) break;
            await Task.Delay(wait.Value);
        }
        Console.WriteLine($"Sign-in: {result.GetType().Name}");
        // Only Authorized goes on; Denied, Expired or Claimed exit with code 1 after the result's
        // type name is printed.
        if (result is not DeviceAuthorizationPollResult.Authorized authorized) return 1;
        store.Save(authorized.ApiKey);
    }
    // By here either migration or sign-in has saved a key, hence the null-forgiving read.
    var apiKey = store.Read()!;

    var today = await new TodaySummaryClient(httpClient).FetchAsync(server, apiKey, CancellationToken.None);
    Console.WriteLine($"Today: {today.Text}");

    var statusPath = Path.Combine(args[1], "status.json");
    // The helper counts as running when status.json exists; without that file the status stays
    // null.
    var helperRunning = File.Exists(statusPath);
    var status = helperRunning ? JsonSerializer.Deserialize<TrackerStatus>(File.ReadAllText(statusPath)) : null;
    // hasCredential is true because a key was just read; connecting and crash-lock are fixed to
    // false in this example.
    var state = ConnectionStatePresentation.Resolve(hasCredential: true, isConnecting: false, helperRunning, crashLocked: false, status);
    Console.WriteLine($"Tray: {ConnectionStatePresentation.Tooltip(state)}");
    // A null status or a missing upload time prints "Never".
    Console.WriteLine($"Last upload: {RelativeTimeFormatter.Format(status?.LastSuccessfulUploadAt, DateTimeOffset.Now)}");

    // The key is revoked on the server before the local copy is dropped.
    await authorizationClient.RevokeAsync(server, apiKey, CancellationToken.None);
    store.Delete();
    Console.WriteLine("Revoked the key and deleted it from the store.");
    return 0;
}
catch (Exception error) when (error is DeviceAuthorizationException or HttpRequestException or InvalidDataException or ArgumentException)
{
    // Only the four filtered exception types reach this point; any other exception escapes the
    // program.
    Console.Error.WriteLine($"Error: {error.Message}");
    return 1;
}

/// <summary>
/// Keeps the key in memory; the real app hands in its own Windows credential store.
/// </summary>
sealed class MemoryCredentialStore : ICredentialStore
{
    /// <summary>
    /// Held only in memory, so each run starts with an empty store.
    /// </summary>
    private string? apiKey;

    public string? Read() => apiKey;

    public void Save(string apiKey) => this.apiKey = apiKey;

    public void Delete() => apiKey = null;
}

/// <summary>
/// Owns no scheduled tasks here; the real app removes its own.
/// </summary>
sealed class NoOwnedTasks : ILegacyTaskController
{
    /// <summary>
    /// Completes at once, so migration's task-removal step has nothing to do here.
    /// </summary>
    public Task RemoveOwnedTasksAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}

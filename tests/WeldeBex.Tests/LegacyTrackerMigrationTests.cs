/*
 * Tests the migration that moves a top-level api_key from tracker.cfg into the credential store,
 * strips it from the file, and asks the task controller to remove its owned tasks. It also tests
 * the config helpers that find and remove that key. Each test gets its own temporary folder, which
 * Dispose deletes.
 */
using WeldeBex.Windows.Core;

namespace WeldeBex.Tests;

public sealed class LegacyTrackerMigrationTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly MemoryStore store = new();
    private readonly RecordingTasks tasks = new();
    private string ConfigPath => Path.Combine(folder, "tracker.cfg");

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public async Task RunAsyncImportsTheKeyAndStripsItFromTheFile()
    {
        File.WriteAllText(ConfigPath, "api_url = \"u\"\napi_key = \"secret\"\n[proxy]\napi_key = \"other\"\n");

        var result = await new LegacyTrackerMigration(ConfigPath, store, tasks).RunAsync(CancellationToken.None);

        // Across these three tests, the first flag is true only when the key was imported, the
        // second when the file lost its key, and the third when tasks were removed.
        Assert.Equal(new LegacyMigrationResult(true, true, true), result);
        Assert.Equal("secret", store.Read());
        // Only the top-level api_key line goes; the one under [proxy] stays.
        Assert.Equal("api_url = \"u\"\n[proxy]\napi_key = \"other\"\n", File.ReadAllText(ConfigPath));
        Assert.True(tasks.Removed);
    }

    [Fact]
    public async Task RunAsyncNeverOverwritesAStoredCredential()
    {
        store.Save("stored");
        File.WriteAllText(ConfigPath, "log = true\napi_key = \"secret\"\n");

        var result = await new LegacyTrackerMigration(ConfigPath, store, tasks).RunAsync(CancellationToken.None);

        Assert.Equal(new LegacyMigrationResult(false, true, true), result);
        Assert.Equal("stored", store.Read());
        // The key is still stripped from the file, although the stored credential wins.
        Assert.Equal("log = true\n", File.ReadAllText(ConfigPath));
    }

    [Fact]
    public async Task RunAsyncWithoutAFileStillRemovesTheOwnedTasks()
    {
        var result = await new LegacyTrackerMigration(ConfigPath, store, tasks).RunAsync(CancellationToken.None);

        Assert.Equal(new LegacyMigrationResult(false, false, true), result);
        Assert.Null(store.Read());
        Assert.True(tasks.Removed);
        Assert.False(File.Exists(ConfigPath));
    }

    [Theory]
    [InlineData("log = true\napi_key = \"a\\\"b\\\\c\"", "a\"b\\c")]
    [InlineData("api_key = 'single'", "single")]
    [InlineData("api_key = unquoted", null)]
    [InlineData("api_key = \"", null)]
    [InlineData("api_keys = \"other\"", null)]
    [InlineData("[proxy]\napi_key = \"in-section\"", null)]
    public void ReadTopLevelApiKeyFollowsTheQuotingAndSectionRules(string contents, string? expected) =>
        Assert.Equal(expected, LegacyTrackerConfig.ReadTopLevelApiKey(contents));

    [Theory]
    [InlineData("api_keys = 1\r\napi_key = \"k\"\r\napi_key = \"again\"\r\n", "api_keys = 1\r\napi_key = \"again\"\r\n")]
    [InlineData("[proxy]\napi_key = \"k\"", "[proxy]\napi_key = \"k\"")]
    public void RemoveTopLevelApiKeyRemovesOnlyTheFirstTopLevelKeyAndKeepsLineEndings(string contents, string expected) =>
        Assert.Equal(expected, LegacyTrackerConfig.RemoveTopLevelApiKey(contents));

    private sealed class MemoryStore : ICredentialStore
    {
        private string? apiKey;
        public string? Read() => apiKey;
        public void Save(string apiKey) => this.apiKey = apiKey;
        public void Delete() => apiKey = null;
    }

    private sealed class RecordingTasks : ILegacyTaskController
    {
        public bool Removed { get; private set; }

        public Task RemoveOwnedTasksAsync(CancellationToken cancellationToken)
        {
            Removed = true;
            return Task.CompletedTask;
        }
    }
}

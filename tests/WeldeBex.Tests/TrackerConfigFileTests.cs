/*
 * Tests TrackerConfigFile.SetApiUrl, which normalizes the address, then rewrites or inserts the
 * top-level api_url line of tracker.cfg.
 */
using WeldeBex.WindowsApp.Core;

namespace WeldeBex.Tests;

public sealed class TrackerConfigFileTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private string ConfigPath => Path.Combine(folder, "tracker.cfg");

    public void Dispose() => Directory.Delete(folder, true);

    [Fact]
    public void SetApiUrlReplacesOnlyTheFirstApiUrlLineWithTheNormalizedUrl()
    {
        // Leading spaces on the old line don't stop the match, and the duplicate after it is left
        // alone.
        File.WriteAllLines(ConfigPath, ["log = true", "  api_url = \"old\"", "api_url = \"duplicate\""]);

        new TrackerConfigFile(ConfigPath).SetApiUrl("  https://weldebex.test/api/v1//  ");

        Assert.Equal(["log = true", "api_url = \"https://weldebex.test/api/v1\"", "api_url = \"duplicate\""], File.ReadAllLines(ConfigPath));
    }

    [Fact]
    public void SetApiUrlPutsTheLineFirstAndEscapesQuotesAndBackslashes()
    {
        // An api_url under [proxy] doesn't count, so a new line goes at the very top, with its
        // quote and backslash escaped.
        File.WriteAllLines(ConfigPath, ["log = true", "[proxy]", "api_url = \"proxy\""]);

        new TrackerConfigFile(ConfigPath).SetApiUrl("http://weldebex.test/a\"b\\c");

        Assert.Equal(["api_url = \"http://weldebex.test/a\\\"b\\\\c\"", "log = true", "[proxy]", "api_url = \"proxy\""], File.ReadAllLines(ConfigPath));
    }

    [Theory]
    [InlineData("ftp://weldebex.test")]
    [InlineData("weldebex.test/api")]
    [InlineData("/api/weldebex/v1")]
    [InlineData("  ")]
    public void SetApiUrlRejectsABadAddressAndLeavesTheFileAsItWas(string serverUrl)
    {
        File.WriteAllText(ConfigPath, "api_url = \"old\"\n");

        Assert.Throws<ArgumentException>(() => new TrackerConfigFile(ConfigPath).SetApiUrl(serverUrl));

        Assert.Equal("api_url = \"old\"\n", File.ReadAllText(ConfigPath));
    }
}

/*
 * Immutable pair of server URL and launch-at-login flag, with a default.
 */
namespace WeldeBex.WindowsApp.Core;

public sealed record AppSettings(string ServerUrl, bool LaunchAtLogin)
{
    /// <summary>
    /// Initialized once, so every read returns the same instance.
    /// </summary>
    public static AppSettings Default { get; } = new("https://api.example/api/weldebex/v1", true);
}

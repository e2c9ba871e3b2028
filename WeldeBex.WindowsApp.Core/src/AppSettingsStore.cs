namespace WeldeBex.WindowsApp.Core;

public static class AppSettingsStore
{
    /// <summary>
    /// Drops surrounding whitespace and trailing slashes; anything but an absolute http or https
    /// address throws, so it never reaches the tracker's config.
    /// </summary>
    public static string NormalizeServerUrl(string serverUrl)
    {
        var trimmed = serverUrl.Trim().TrimEnd('/');
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) || uri.Scheme is not ("https" or "http"))
        {
            throw new ArgumentException("The WeldeBex server address must be an absolute http or https URL.", nameof(serverUrl));
        }
        return trimmed;
    }
}

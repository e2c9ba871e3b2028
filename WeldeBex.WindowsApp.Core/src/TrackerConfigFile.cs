using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace WeldeBex.WindowsApp.Core;

/// <summary>
/// Минимальная безопасная синхронизация единственного ключа конфигурации трекера.
/// Файл читается, изменяется в памяти и заменяется целиком.
/// </summary>
public sealed partial class TrackerConfigFile(string path)
{
    public void SetApiUrl(string serverUrl)
    {
        var normalized = AppSettingsStore.NormalizeServerUrl(serverUrl);
        var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : [];
        var replacement = "api_url = \"" + Escape(normalized) + "\"";
        var replaced = false;
        for (var i = 0; i < lines.Count; i++)
        {
            // Only the first matching line before the first section header is replaced; later duplicates stay.
            if (lines[i].TrimStart().StartsWith('[')) break;
            if (!TopLevelApiUrl().IsMatch(lines[i])) continue;
            lines[i] = replacement;
            replaced = true;
            break;
        }
        // With no top-level match, the line goes first.
        if (!replaced) lines.Insert(0, replacement);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // Written to a per-process temp file, then moved over the target whole.
        var temp = path + ".tmp-" + Environment.ProcessId;
        File.WriteAllText(temp, string.Join(Environment.NewLine, lines) + Environment.NewLine, new UTF8Encoding(false));
        File.Move(temp, path, true);
    }
    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so quote escapes aren't doubled again.
    /// </summary>
    private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    [GeneratedRegex("^\\s*api_url\\s*=")] private static partial Regex TopLevelApiUrl();
}

/*
 * Moves a plaintext API key out of a legacy tracker config file into the credential store, has the
 * task controller remove its owned tasks, then strips the key line from the config. RunAsync saves
 * into the store only when the store is empty, and it reads the saved value back before it changes
 * anything else. LegacyTrackerConfig does the line-based reading and editing of the config text.
 * WriteAtomicAsync writes the result to a temporary file and renames it over the config.
 */
using System.IO;

namespace WeldeBex.Windows.Core;

public sealed class LegacyTrackerMigration
{
    private readonly string configPath;
    private readonly ICredentialStore credentialStore;
    private readonly ILegacyTaskController taskController;

    public LegacyTrackerMigration(
        string configPath,
        ICredentialStore credentialStore,
        ILegacyTaskController taskController)
    {
        this.configPath = configPath;
        this.credentialStore = credentialStore;
        this.taskController = taskController;
    }

    public async Task<LegacyMigrationResult> RunAsync(CancellationToken cancellationToken)
    {
        // A missing file gives null text, so nothing is imported or rewritten, but the owned tasks
        // are still removed.
        var configText = File.Exists(configPath) ? await File.ReadAllTextAsync(configPath, cancellationToken) : null;
        var configCredential = configText is null ? null : LegacyTrackerConfig.ReadTopLevelApiKey(configText);
        var importedCredential = false;
        // An existing stored credential is never overwritten; in that case the config key is only
        // stripped from the file.
        if (!string.IsNullOrWhiteSpace(configCredential) && credentialStore.Read() is null)
        {
            credentialStore.Save(configCredential);
            // Reading back before the file is edited means a failed save throws here while the key
            // is still in the config, so a later run can try again.
            if (credentialStore.Read() != configCredential)
            {
                throw new InvalidDataException("Windows could not verify the imported WeldeBex credential.");
            }
            importedCredential = true;
        }

        // Runs whether or not a key was found; if it throws or is cancelled, the config file stays
        // untouched.
        await taskController.RemoveOwnedTasksAsync(cancellationToken);
        var removedCredential = false;
        // The key is removed from the file even when the store already held a different
        // credential.
        if (configText is not null && !string.IsNullOrWhiteSpace(configCredential))
        {
            var cleanedConfigText = LegacyTrackerConfig.RemoveTopLevelApiKey(configText);
            await WriteAtomicAsync(configPath, cleanedConfigText, cancellationToken);
            removedCredential = true;
        }
        return new LegacyMigrationResult(importedCredential, removedCredential, RemovedOwnedTasks: true);
    }

    /// <summary>
    /// Writes to a sibling file named after the process id, then moves it over the target, so the
    /// config is replaced by one rename rather than written in place.
    /// </summary>
    private static async Task WriteAtomicAsync(string path, string contents, CancellationToken cancellationToken)
    {
        // GetDirectoryName returns null for a root path, which is reported as an invalid config
        // path.
        Directory.CreateDirectory(Path.GetDirectoryName(path) ??
            throw new InvalidDataException("The WeldeBex config path is invalid."));
        var temporaryPath = path + ".tmp-" + Environment.ProcessId;
        await File.WriteAllTextAsync(temporaryPath, contents, cancellationToken);
        File.Move(temporaryPath, path, overwrite: true);
    }
}

public static class LegacyTrackerConfig
{
    /// <summary>
    /// Only keys above the first '[' line count, and the first api_key line found decides the
    /// result. For example, api_key = "a\"b" yields a"b, api_key = 'x' yields x, and an unquoted
    /// value yields null.
    /// </summary>
    public static string? ReadTopLevelApiKey(string contents)
    {
        foreach (var original in SplitLines(contents))
        {
            var line = original.Trim();
            if (line.StartsWith('['))
            {
                return null;
            }

            var separator = line.IndexOf('=');
            if (separator < 0 || line[..separator].Trim() != "api_key")
            {
                continue;
            }

            var value = line[(separator + 1)..].Trim();
            // A value shorter than two characters cannot hold both quotes.
            if (value.Length < 2)
            {
                return null;
            }
            if (value[0] == '"' && value[^1] == '"')
            {
                return value[1..^1].Replace(@"\""", "\"", StringComparison.Ordinal)
                    .Replace(@"\\", @"\", StringComparison.Ordinal);
            }
            return value[0] == '\'' && value[^1] == '\'' ? value[1..^1] : null;
        }

        return null;
    }

    public static string RemoveTopLevelApiKey(string contents)
    {
        // The output keeps CRLF if any CRLF appears in the input.
        var newline = contents.Contains("\r\n", StringComparison.Ordinal) ? "\r\n" : "\n";
        var lines = SplitLines(contents).ToList();
        var topLevel = true;
        for (var index = 0; index < lines.Count; index += 1)
        {
            var line = lines[index].Trim();
            if (line.StartsWith('['))
            {
                topLevel = false;
            }
            // The prefix test is a quick filter; the exact name is confirmed after splitting on
            // '=', so a name like api_keys is skipped.
            if (!topLevel || !line.StartsWith("api_key", StringComparison.Ordinal))
            {
                continue;
            }
            var separator = line.IndexOf('=');
            if (separator < 0 || line[..separator].Trim() != "api_key")
            {
                continue;
            }
            // Only the first top-level match is removed.
            lines.RemoveAt(index);
            break;
        }
        var cleaned = string.Join(newline, lines);
        // For example, "api_key='x'\n" splits into the key line and an empty string; removing the
        // key joins to "", so the trailing newline is added back.
        return contents.EndsWith(newline, StringComparison.Ordinal) && !cleaned.EndsWith(newline, StringComparison.Ordinal)
            ? cleaned + newline
            : cleaned;
    }

    private static IEnumerable<string> SplitLines(string contents) =>
        contents.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n');
}

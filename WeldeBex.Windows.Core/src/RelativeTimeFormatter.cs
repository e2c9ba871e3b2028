/*
 * Formats an optional timestamp as a local date and time followed by a rough elapsed phrase, and
 * returns "Never" for null.
 */
using System.Globalization;

namespace WeldeBex.Windows.Core;

public static class RelativeTimeFormatter
{
    public static string Format(DateTimeOffset? timestamp, DateTimeOffset now)
    {
        if (timestamp is null)
        {
            return "Never";
        }

        var absolute = timestamp.Value.ToLocalTime().ToString("d MMM yyyy 'at' HH:mm", CultureInfo.InvariantCulture);
        var elapsed = now - timestamp.Value;
        // Future timestamps read as "just now", and each band truncates its count. For example,
        // 7199 seconds gives "1 hour ago" and 7200 seconds gives "2 hours ago".
        var relative = elapsed.TotalSeconds switch
        {
            < 0 => "just now",
            < 10 => "a few seconds ago",
            < 60 => $"{Math.Max(1, (int)elapsed.TotalSeconds)} seconds ago",
            < 120 => "1 minute ago",
            < 3600 => $"{(int)elapsed.TotalMinutes} minutes ago",
            < 7200 => "1 hour ago",
            < 86400 => $"{(int)elapsed.TotalHours} hours ago",
            < 172800 => "1 day ago",
            _ => $"{(int)elapsed.TotalDays} days ago"
        };
        return absolute + " (" + relative + ")";
    }
}

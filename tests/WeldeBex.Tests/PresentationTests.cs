/*
 * Tests the tray helpers: the priority ConnectionStatePresentation.Resolve applies to its flags
 * and the tracker status, the state labels, RelativeTimeFormatter's absolute-plus-relative text,
 * and the delays of RestartBackoffPolicy.
 */
using System.Text.Json;
using WeldeBex.Windows.Core;

namespace WeldeBex.Tests;

public sealed class PresentationTests
{
    [Theory]
    [InlineData(true, true, false, true, """{"last_upload_error_kind":"unauthorized"}""", ConnectionState.Connecting)]
    [InlineData(false, false, true, false, "{}", ConnectionState.SignInRequired)]
    [InlineData(true, false, true, false, """{"last_upload_error_kind":"unauthorized","queued_heartbeats":2}""", ConnectionState.SignInRequired)]
    [InlineData(true, false, true, true, """{"queued_heartbeats":2}""", ConnectionState.ActionRequired)]
    [InlineData(true, false, false, false, "{}", ConnectionState.ActionRequired)]
    [InlineData(true, false, true, false, """{"last_upload_error_kind":"network"}""", ConnectionState.Offline)]
    [InlineData(true, false, true, false, """{"queued_heartbeats":1}""", ConnectionState.Offline)]
    [InlineData(true, false, true, false, """{"queued_activity_segments":1}""", ConnectionState.Offline)]
    [InlineData(true, false, true, false, """{"last_upload_error_kind":"server","tracker_version":"2.0"}""", ConnectionState.Tracking)]
    [InlineData(true, false, true, false, null, ConnectionState.Tracking)]
    public void ResolveGivesTheStateByPriority(bool hasCredential, bool isConnecting, bool helperRunning, bool crashLocked, string? statusJson, ConnectionState expected)
    {
        var status = statusJson is null ? null : JsonSerializer.Deserialize<TrackerStatus>(statusJson);

        Assert.Equal(expected, ConnectionStatePresentation.Resolve(hasCredential, isConnecting, helperRunning, crashLocked, status));
    }

    [Fact]
    public void TitleAndTooltipLabelTheState()
    {
        Assert.Equal("Action required", ConnectionStatePresentation.Title(ConnectionState.ActionRequired));
        Assert.Equal("WeldeBex — Offline", ConnectionStatePresentation.Tooltip(ConnectionState.Offline));
        // A value outside the enum throws instead of getting a label.
        Assert.Throws<ArgumentOutOfRangeException>(() => ConnectionStatePresentation.Title((ConnectionState)9));
    }

    [Theory]
    [InlineData(-5, "just now")]
    [InlineData(9, "a few seconds ago")]
    [InlineData(10, "10 seconds ago")]
    [InlineData(60, "1 minute ago")]
    [InlineData(119, "1 minute ago")]
    [InlineData(120, "2 minutes ago")]
    [InlineData(3600, "1 hour ago")]
    [InlineData(7200, "2 hours ago")]
    [InlineData(86399, "23 hours ago")]
    [InlineData(86400, "1 day ago")]
    [InlineData(172800, "2 days ago")]
    public void FormatGivesTheAbsoluteTimeAndTheElapsedRange(int secondsAgo, string relative)
    {
        var upload = new DateTimeOffset(2026, 3, 4, 5, 6, 0, TimeSpan.Zero);
        // The absolute part is the upload in local time with the invariant culture, so the
        // expected text matches in any time zone.
        var absolute = upload.ToLocalTime().ToString("d MMM yyyy 'at' HH:mm", System.Globalization.CultureInfo.InvariantCulture);

        Assert.Equal($"{absolute} ({relative})", RelativeTimeFormatter.Format(upload, upload.AddSeconds(secondsAgo)));
    }

    [Fact]
    public void FormatSaysNeverWithoutAnUpload() => Assert.Equal("Never", RelativeTimeFormatter.Format(null, DateTimeOffset.UtcNow));

    [Theory]
    [InlineData(1, 1)]
    [InlineData(2, 2)]
    [InlineData(3, null)]
    public void DelayAfterFailureBacksOffThenGivesUp(int failures, int? seconds) =>
        Assert.Equal(seconds is null ? null : TimeSpan.FromSeconds(seconds.Value), RestartBackoffPolicy.DelayAfterFailure(failures));

    [Fact]
    public void DelayAfterFailureRejectsACountBelowOne() =>
        Assert.Throws<ArgumentOutOfRangeException>(() => RestartBackoffPolicy.DelayAfterFailure(0));
}

/*
 * Turns a ConnectionState into a title and a tooltip string, and derives that state from
 * credential, connection, helper and tracker-status inputs. Resolve picks the state; Title and
 * Tooltip only format one, and Title throws on any value outside the five named states.
 */
using System;

namespace WeldeBex.Windows.Core;

public static class ConnectionStatePresentation
{
    public static string Title(ConnectionState state) => state switch
    {
        ConnectionState.SignInRequired => "Sign in required",
        ConnectionState.Connecting => "Connecting",
        ConnectionState.Tracking => "Tracking",
        ConnectionState.Offline => "Offline",
        ConnectionState.ActionRequired => "Action required",
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
    };

    public static string Tooltip(ConnectionState state) =>
        $"WeldeBex — {Title(state)}";

    public static ConnectionState Resolve(
        bool hasCredential,
        bool isConnecting,
        bool helperRunning,
        bool crashLocked,
        TrackerStatus? status)
    {
        // The checks run in priority order and the first match wins. Connecting hides every other
        // problem, and an "unauthorized" upload error means sign-in is required even when a
        // credential exists.
        if (isConnecting) return ConnectionState.Connecting;
        if (!hasCredential || status?.LastUploadErrorKind == "unauthorized") return ConnectionState.SignInRequired;
        if (crashLocked || !helperRunning) return ConnectionState.ActionRequired;
        // A null status counts as zero queued items, so with a credential and a running helper it
        // resolves to Tracking.
        if (status?.LastUploadErrorKind == "network" ||
            (status?.QueuedHeartbeats ?? 0) > 0 ||
            (status?.QueuedActivitySegments ?? 0) > 0) return ConnectionState.Offline;
        return ConnectionState.Tracking;
    }
}

/*
 * Pairs a text with an integer count of seconds as one immutable positional record.
 */
namespace WeldeBex.Windows.Core;

public sealed record TodaySummary(string Text, int TotalSeconds);

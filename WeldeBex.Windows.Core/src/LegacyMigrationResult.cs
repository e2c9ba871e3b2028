/*
 * Holds three independent flags for the outcome of a legacy migration: a credential import and two
 * removals.
 */
namespace WeldeBex.Windows.Core;

public sealed record LegacyMigrationResult(
    bool ImportedCredential,
    bool RemovedConfigCredential,
    bool RemovedOwnedTasks);

/*
 * Contract for one cancellable asynchronous removal of owned tasks.
 */
namespace WeldeBex.Windows.Core;

public interface ILegacyTaskController
{
    Task RemoveOwnedTasksAsync(CancellationToken cancellationToken);
}

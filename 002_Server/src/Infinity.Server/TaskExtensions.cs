using System;
using System.Threading.Tasks;

namespace Infinity.Server;

public static class TaskExtensions
{
    /// <summary>
    /// Throws TaskCanceledException on timeout, but the original task keeps running; a later
    /// failure of it goes unobserved.
    /// </summary>
    public static async Task WithTimeout(this Task task, TimeSpan timeout)
    {
        var timeoutTask = Task.Delay(timeout);
        var completedTask = await Task.WhenAny(task, timeoutTask);

        if (completedTask != timeoutTask)
        {
            // The task completed before the timeout, so await it to propagate any exceptions.
            await task;
        }
        else
        {
            // The timeout occurred.
            throw new TaskCanceledException();
        }
    }
}

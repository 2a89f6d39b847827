/*
 * Runs async delegates to completion from synchronous code. Each delegate starts on the thread
 * pool through one shared task factory, and the caller's thread blocks until the delegate
 * finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    /// <summary>
    /// Helper to call async methods synchronously.
    /// <para> ... but watch out for deadlocks</para>
    /// </summary>
    internal class AsyncHelper
    {
        private static readonly TaskFactory _taskFactory = new TaskFactory(CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default);

        public static TResult RunSync<TResult>(Func<Task<TResult>> func)
        {
            // Unwrap turns the Task<Task<T>> from StartNew into the inner task.
            // GetAwaiter().GetResult() rethrows that task's own exception instead of an
            // AggregateException.
            return _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static void RunSync(Func<Task> func)
        {
            _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}

// Stand-in of Utilizr's AsyncHelper: Begin/End pairs over tasks on their own threads.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Utilizr.Async
{
    public static class AsyncHelper
    {
        public static IAsyncResult BeginExecute(Action action, AsyncCallback callback = null, bool longRunning = true, object state = null)
        {
            return AsyncHelper<bool>.BeginExecute(() => { action(); return true; }, callback, longRunning, state);
        }

        /// <summary>Waits for the work and rethrows its exception.</summary>
        public static void EndExecute(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        /// <summary>Waits for all, then rethrows the first exception.</summary>
        public static void WaitComplete(IAsyncResult[] results)
        {
            var tasks = results.Cast<Task>().ToArray();
            try
            {
                Task.WaitAll(tasks);
            }
            catch (AggregateException ex)
            {
                throw ex.InnerExceptions.First();
            }
        }
    }

    public static class AsyncHelper<T>
    {
        public static IAsyncResult BeginExecute(Func<T> func, AsyncCallback callback = null, bool longRunning = true, object state = null)
        {
            var task = Task.Factory.StartNew(s => func(), state, CancellationToken.None,
                longRunning ? TaskCreationOptions.LongRunning : TaskCreationOptions.None, TaskScheduler.Default);
            if (callback != null)
                task.ContinueWith(t => callback(t), TaskContinuationOptions.ExecuteSynchronously);
            return task;
        }

        public static T EndExecute(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }
    }
}

using System;
using System.Threading.Tasks;

namespace EVREDOR.COM.Utils
{
    /// <summary>
    /// Runs an async method to its end from synchronous code. The task runs on the thread pool,
    /// so a caller on the UI thread cannot deadlock on its own context.
    /// </summary>
    public static class AsyncHelpers
    {
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }

        public static T RunSync<T>(Func<Task<T>> task)
        {
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}

using System;
using System.Threading;

namespace PhotoLib
{
    public static class Utilities
    {
        private const int PollMilliseconds = 100;

        /// <summary>
        /// Waits on a worker thread, not the caller's, until condition holds, then runs action on
        /// that worker thread. The caller's thread stays free, so work that the condition waits
        /// for may run on it.
        /// </summary>
        public static void WaitUntilCondition(Func<bool> condition, Action action)
        {
            new Thread(new ThreadStart(() =>
            {
                while (!condition())
                    Thread.Sleep(PollMilliseconds);
                action();
            })) { IsBackground = true }.Start();
        }
    }
}

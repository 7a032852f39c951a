// Stand-in for WinRT's Windows.System.Threading.ThreadPoolTimer: a one-shot timer on the .NET thread pool.
using System;
using System.Threading;

namespace Windows.System.Threading
{
    public delegate void TimerElapsedHandler(ThreadPoolTimer timer);

    /// <summary>
    /// Has no Delay or Period property and no CreatePeriodicTimer, unlike WinRT's ThreadPoolTimer.
    /// </summary>
    public class ThreadPoolTimer
    {
        private Timer timer;

        public static ThreadPoolTimer CreateTimer(TimerElapsedHandler handler, TimeSpan delay)
        {
            ThreadPoolTimer threadPoolTimer = new ThreadPoolTimer();
            threadPoolTimer.timer = new Timer(_ => handler(threadPoolTimer), null, delay, Timeout.InfiniteTimeSpan);
            return threadPoolTimer;
        }

        public void Cancel()
        {
            timer.Dispose();
        }
    }
}

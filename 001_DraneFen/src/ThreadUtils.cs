/*
 * Runs a delegate on a background thread, treats a timeout or an exception as failure, and repeats
 * the attempt with pauses.
 */
using System.Threading;
using Utilities;

namespace DraneFen
{
    public static class ThreadUtils
    {
        public delegate bool ThreadAction();

        public static bool RunWithTimeout(int timeout, ThreadAction runWhat)
        {
            bool rez = false;
            var th = Utilities.ThreadFactory.CreateThread(() => { try { rez = runWhat(); } catch { } });
            th.IsBackground = true;
            th.Start();
            th.Join(timeout);
            if (th.IsAlive)
            {
                th.Abort();
                return false;
            }

            return rez;
        }

        /// <summary>
        /// Sleeps after every failed attempt, the last one included: times 3, timeout 1000 and
        /// delay 500 fail after up to 4500 ms.
        /// </summary>
        public static bool Retry(int times, int timeout, int delay, ThreadAction runWhat)
        {
            for (int i = 0; i < times; ++i)
            {
                if (RunWithTimeout(timeout, runWhat)) return true;
                Thread.Sleep(delay);
                SystemOutput.WriteLine("Timed firmware operation failed - retrying");
            }

            return false;
        }
    }
}

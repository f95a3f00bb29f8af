using System.Runtime.InteropServices;

namespace Algorithms
{
    /// <summary>
    /// Windows only, through Kernel32. The start counter is static, so all callers share one start
    /// point.
    /// </summary>
    public static class HighResolutionTime
    {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long perfcount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long freq);

        private static long mStartCounter;
        private static long mFrequency;

        static HighResolutionTime()
        {
            QueryPerformanceFrequency(out mFrequency);
        }

        /// <summary>
        /// Starts the timer
        /// </summary>
        public static void Start()
        {
            QueryPerformanceCounter(out mStartCounter);
        }

        /// <summary>
        /// Gets the time in seconds since Start was last called
        /// </summary>
        /// <returns>Time in seconds since Start was last called</returns>
        public static double GetTime()
        {
            long endCounter;
            QueryPerformanceCounter(out endCounter);

            // Counter ticks are divided by ticks per second: 5,000,000 at 10,000,000 per second
            // gives 0.5 s.
            long elapsedCounter = endCounter - mStartCounter;

            //Return in seconds
            return (double)elapsedCounter / (double)mFrequency;
        }

	}
}

using System.Threading;

namespace Landmark.Infrastructure.CrossCutting.Utility.TimeDelay
{
    /// <summary>
    /// Retry pacing for calls to the application server: how often to retry and how long to wait
    /// before each retry.
    /// </summary>
    public static class TimeDelay
    {
        /// <summary>
        /// Number of retries a caller makes after the first failed attempt.
        /// </summary>
        public static int DefaultNumberofRetries
        {
            get { return 3; }
        }

        /// <summary>
        /// Milliseconds added to the wait for every attempt already made.
        /// </summary>
        private const int DelayStepMilliseconds = 500;

        /// <summary>
        /// Blocks the calling thread before retry number attemptNumber; the wait grows with the
        /// attempt number (500 ms, 1 s, 1.5 s, ...). Attempt numbers below 1 do not wait.
        /// </summary>
        public static void ProcessTimeDelay(int attemptNumber)
        {
            if (attemptNumber < 1)
            {
                return;
            }
            Thread.Sleep(attemptNumber * DelayStepMilliseconds);
        }
    }
}

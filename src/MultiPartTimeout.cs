using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Tracks monotonically decreasing timeout constant which applies to combined duration of all operations run against the object
    /// </summary>
    /// <remarks>Please note the type is NOT thread-safe</remarks>
    public class MultiPartTimeout
    {
        /// <summary>
        /// Remaining budget. It may go negative after many calls, but Next() never returns less
        /// than zero.
        /// </summary>
        private TimeSpan _Timeout;
        private DateTime _LastTimestamp;

        public MultiPartTimeout(int timeoutMilliseconds)
            : this(TimeSpan.FromMilliseconds(timeoutMilliseconds))
        {
        }

        public MultiPartTimeout(TimeSpan timeout)
        {
            _Timeout = timeout;
        }

        /// <summary>
        /// Gets timeout for the next operation of the multi part timeout operation(s)
        /// </summary>
        /// <returns>Value of TimeSpan.Zero means that timeout expired, TimeSpan.MaxValue - indefinite timeout, or a valid TimeSpan - time remaining for timeout to expire</returns>
        public TimeSpan Next()
        {
            // TimeSpan.MaxValue means indefinite. It is never decremented, so it cannot underflow.
            if (_Timeout != TimeSpan.MaxValue)
            {
                DateTime utcNow = DateTime.UtcNow;
                // The first call has no earlier timestamp and subtracts nothing, so elapsed time
                // counts from the first Next() call, not from construction.
                TimeSpan offset = (_LastTimestamp > DateTime.MinValue) ? utcNow - _LastTimestamp : TimeSpan.Zero;
                _LastTimestamp = utcNow;

                _Timeout -= offset;
                // Clamped for callers. E.g. 500 ms budget with 700 ms elapsed gives TimeSpan.Zero.
                return (_Timeout > TimeSpan.Zero) ? _Timeout : TimeSpan.Zero;
            }

            return TimeSpan.MaxValue;
        }
    }
}

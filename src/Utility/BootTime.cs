/*
 * Derives the UTC boot time as the current UTC time minus the milliseconds since boot, caches it
 * in a static field under a lock, and compares other times against it within a five-second
 * tolerance.
 */
using System;

namespace Torritix.Obviria.FrameworkCore.Utility
{
    public static class BootTime
    {
        private static readonly TimeSpan BOOT_TIME_TOLERANCE = TimeSpan.FromSeconds(5);
        private const System.UInt64 MAX_ELAPSED_TIME = 25;

        private static DateTime _BootTime = DateTime.MinValue;
        private static readonly Object _Lock = new Object();

        public static DateTime GetUtcBootTime(bool refresh = false)
        {
            lock (_Lock)
            {
                // refresh discards the cached value so that the loop measures again.
                if (refresh)
                {
                    _BootTime = DateTime.MinValue;
                }

                while (_BootTime == DateTime.MinValue)
                {
                    System.UInt64 t1 = Interop.Kernel.GetTickCount64();
                    System.DateTime dt = System.DateTime.UtcNow;
                    System.UInt64 t2 = Interop.Kernel.GetTickCount64();

                    // If there are large gaps between two ticks,
                    // the read of DateTime is off and it is taken again.
                    if ((t2 - t1) < MAX_ELAPSED_TIME)
                    {
                        // Subtracts the midpoint of the two tick readings; for example, t1 = 1000
                        // and t2 = 1010 remove 1005 ms.
                        _BootTime = dt - TimeSpan.FromMilliseconds(t1 / 2 + t2 / 2);
                    }
                }

                return _BootTime;
            }
        }

        public static bool IsBootTimeUtcEqual(DateTime comparisonTimeUtc)
        {
            DateTime bootTime = GetUtcBootTime();
            // "Equal" means within 5 s on either side of the boot time; IsBootTimeUtcLess also
            // accepts times up to 5 s after boot.
            return (comparisonTimeUtc >= bootTime - BOOT_TIME_TOLERANCE) && (comparisonTimeUtc <= bootTime + BOOT_TIME_TOLERANCE);
        }

        public static bool IsBootTimeUtcLess(DateTime comparisonTimeUtc)
        {
            DateTime bootTime = GetUtcBootTime();
            return comparisonTimeUtc <= (bootTime + BOOT_TIME_TOLERANCE);
        }
    }
}

using System.Runtime.InteropServices;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// Platform invoke declarations of kernel32.
    /// </summary>
    /// <remarks>
    /// The library is named without ".dll": Mono maps "kernel32.dll" to a few functions of its own,
    /// which do not include the ones declared here.
    /// </remarks>
    internal static class Kernel
    {
        /// <summary>
        /// Gets the number of milliseconds elapsed since the system was started.
        /// </summary>
        [DllImport("kernel32")]
        internal static extern ulong GetTickCount64();
    }
}

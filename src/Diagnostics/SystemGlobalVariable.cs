using System.IO;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    /// <summary>
    ///     Provides a mechanism to clear a session-unaware machine-wide global variable.
    /// </summary>
    /// <remarks>
    ///     Session-unaware means this variable is available throughout any user's session and console/desktop.
    /// </remarks>
    public class SystemGlobalVariable
    {
        #region Constants

        /// <summary>
        ///     The generated global variable folder guid.
        /// </summary>
        protected const string FOLDER = "F63F0B90-6FD6-49DA-BEF2-1ABB04DE1C23";

        #endregion // Constants

        #region Public
        /// <summary>
        /// Provides a mechanism to destroy a session-unaware global variable.
        /// </summary>
        public static void Clear()
        {
            // Only IOException is retried, every 50 ms with no limit. A file held open
            // indefinitely blocks the caller forever; other exceptions, such as access denied,
            // propagate.
            while (true)
            {
                try
                {
                    // The path is rebuilt on each try from the process's temp path, so it follows
                    // that process's environment.
                    string folder = Path.Combine(Path.GetTempPath(), FOLDER);
                    if (Directory.Exists(folder))
                    {
                        Directory.Delete(folder, true);
                    }
                }
                catch (IOException)
                {
                    Thread.Sleep(50);
                    continue;
                }

                break;
            }
        }

        #endregion // Public
    }
}

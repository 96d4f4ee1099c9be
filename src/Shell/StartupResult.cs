namespace Torritix.Obviria.FrameworkCore.Shell
{
    /// <summary>
    /// The outcome of <see cref="SingleInstance.Startup"/>.
    /// </summary>
    public enum StartupResult
    {
        /// <summary>
        /// This is the first instance; the application goes on starting.
        /// </summary>
        ContinueStartup,

        /// <summary>
        /// The arguments were handed to the first instance.
        /// </summary>
        FirstInstanceActivated,

        /// <summary>
        /// The first instance could not be reached.
        /// </summary>
        FailedActivateFirstInstance,
    }
}

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Reference counting of a shared resource.
    /// </summary>
    public interface IReferenceCountable
    {
        /// <summary>
        /// Adds a reference and returns the new count.
        /// </summary>
        int AddRef();

        /// <summary>
        /// Releases a reference and returns the count left.
        /// </summary>
        /// <param name="state">The state handed to the release of the resource when the last reference goes.</param>
        int Release(object state = null);
    }
}

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Provides the path handler of a host bound to <see cref="UriHandler"/>; it is the caller's to implement.
    /// </summary>
    public interface IUriPathHandlerFactory
    {
        /// <summary>
        /// Gets the path handler for the given URI scheme.
        /// </summary>
        IUriPathHandler GetUriPathHandler(string strScheme);
    }
}

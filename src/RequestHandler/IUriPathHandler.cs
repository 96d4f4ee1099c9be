namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Handles the absolute path of a URI as a method invocation request.
    /// </summary>
    public interface IUriPathHandler
    {
        /// <summary>
        /// Calls the method that the path names with the arguments that it carries.
        /// </summary>
        /// <returns>Whatever the method returns</returns>
        object Handle(string strAbsolutePath);
    }
}

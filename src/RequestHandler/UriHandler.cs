using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.RequestHandler
{
    /// <summary>
    /// Handles well-formatted method invocation requests based on URI which points to objects using a schema agnostic protocol, such as HTTP or WPF. 
    /// Please note: the abstraction does not rely on any out-of-process transport mechanism and can NOT be used to trigger an out-of-process call.
    /// Consider using UriPathHandler along with a method calling provider and dependency injection in your transport mechanism to add the support.
    /// </summary>
    public sealed class UriHandler
    {
        /// <summary>
        /// Host keys use the default case-sensitive comparer, so a binding must match objUri.Host
        /// exactly.
        /// </summary>
        private readonly Dictionary<string, IUriPathHandlerFactory> _HostNameToProviderFactoryMap = new Dictionary<string, IUriPathHandlerFactory>();

        public void AddBinding(string strHostName, IUriPathHandlerFactory objPathHandlerFactory)
        {
            // A host that is already bound throws ArgumentException. There is one factory per
            // host.
            _HostNameToProviderFactoryMap.Add(strHostName, objPathHandlerFactory);
        }

        /// <summary>
        /// Calls the method offered by the host on the specific path
        /// </summary>
        /// <remarks>
        /// Used schema-agnostic URI as follows 
        /// [PROTOCOL]://host/path
        /// where PROTOCOL can be HTTP, WPF, etc, while path is actually a method name with the list of arguments separated by '/' like below
        /// [PROTOCOL]://host/Method_Name/Argument_1/Argument_2
        /// Method_Name is required. Arguments are optional and a Method can be defined with up to 15 arguments.
        /// </remarks>
        /// <returns>Whatever the method returns</returns>
        public object Handle(Uri objUri)
        {
            // objUri must be absolute, since Host throws on a relative Uri.
            if (_HostNameToProviderFactoryMap.TryGetValue(objUri.Host, out var objPathHandlerFactory))
            {
                // The path is unescaped, so the provider gets arguments and method names as they
                // were meant.
                return objPathHandlerFactory.GetUriPathHandler(objUri.Scheme).Handle(Uri.UnescapeDataString(objUri.AbsolutePath));
            }

            throw new System.ArgumentException("Host name in '" + objUri.OriginalString + "' is not supported by 'UriHandler'");
        }        
    }
}

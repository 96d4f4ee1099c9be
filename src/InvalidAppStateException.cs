/*
 * Declares an exception for invalid application state; its three constructors only forward an
 * optional message and inner exception to Exception.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Exception that denotes invalid app state exception
    /// </summary>
    public class InvalidAppStateException : Exception
    {
        public InvalidAppStateException()
        {

        }

        public InvalidAppStateException(string message): base(message)
        {

        }

        public InvalidAppStateException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

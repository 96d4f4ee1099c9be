using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Exception returned when service is blocked due to upgrade
    /// </summary>
    public class SelfUpdateException : InvalidOperationException
    {
        /// <summary>
        /// GUID denoting service is blocked for Upgrade request 
        /// UCS Doc : Http_ResponseCodes_v5_7
        /// Section 7.6.2
        /// </summary>
        public static readonly Guid SELF_UPDATE_SERVICE_BLOCKED_GUID = new Guid("57E97098-C260-487B-B518-3BFFBF490707");

        /// <summary>
        /// The message embeds the GUID so IsExceptionServiceInit can recognize the condition from
        /// message text alone, whatever the exception type.
        /// </summary>
        public SelfUpdateException()
            : base(string.Format("Operation ID {0}. The service is blocked for ongoing SelfUpdate operation.", SELF_UPDATE_SERVICE_BLOCKED_GUID))
        {
        }

        public SelfUpdateException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Is Self Update Service Blocked Exceptiom
        /// </summary>
        public static bool IsExceptionServiceInit(Exception exc)
        {
            if (exc is SelfUpdateException)
            {
                return true;
            }

            // exc must not be null. Guid.ToString() is lowercase, and Contains is case-sensitive,
            // so only a lowercase GUID in the message matches.
            return exc.Message?.Contains(SELF_UPDATE_SERVICE_BLOCKED_GUID.ToString()) ?? false;
        }
    }
}

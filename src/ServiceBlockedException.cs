using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Exception returned when service is blocked (i.e. initialization mode)
    /// </summary>
    public class ServiceBlockedException : InvalidOperationException
    {
        /// <summary>
        /// GUID denoting service is blocked for WMIC request 
        /// UCS Doc : Http_ResponseCodes_v5_7
        /// Section 7.6.1
        /// </summary>
        public static readonly Guid SERVICE_BLOCKED_GUID = new Guid("67BCD2D0-A040-4BA2-9EAA-5FEFF9AC7B41");

        /// <summary>
        /// The message embeds the GUID so IsExceptionServiceInit can recognize it by text.
        /// </summary>
        public ServiceBlockedException()
            : base(string.Format("Operation ID {0}. The service is blocked.", SERVICE_BLOCKED_GUID))
        {
        }

        public ServiceBlockedException(string message)
            : base(message)
        {
        }

        public static bool IsExceptionServiceInit(Exception exc)
        {
            if (exc is ServiceBlockedException)
            {
                return true;
            }

            // exc must not be null. The match is case-sensitive against the lowercase GUID form.
            return exc.Message?.Contains(SERVICE_BLOCKED_GUID.ToString()) ?? false;
        }
    }
}

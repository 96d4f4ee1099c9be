using System;

namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    /// Carries the connectivity status that <see cref="ConnectivityManager.EventConnectionChanged"/> reports.
    /// </summary>
    public class ConnectionEventArg : EventArgs
    {
        public ConnectionEventArg(IConnectivityStatus objStatus)
        {
            ConnectivityStatus = objStatus;
        }

        public IConnectivityStatus ConnectivityStatus { get; }
    }
}

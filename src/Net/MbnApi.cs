using System.Linq;
using System.Net.NetworkInformation;

namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    /// Mobile broadband look-ups.
    /// </summary>
    internal static class MbnApi
    {
        /// <summary>
        /// Determines whether an operational network interface is a mobile broadband (WWAN) one.
        /// </summary>
        public static bool IsAnyWWANConnection()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up &&
                (adapter.NetworkInterfaceType == NetworkInterfaceType.Wwanpp || adapter.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2));
        }
    }
}

// Stand-in for the WinRT types Windows.Networking.Connectivity, which exist only on Windows.
// Only the members that Net/ConnectivityManager.cs uses; each throws PlatformNotSupportedException.
using System;

namespace Windows.Networking.Connectivity
{
    public enum NetworkCostType
    {
        Unrestricted = 1,
    }

    public static class NetworkInformation
    {
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            throw new PlatformNotSupportedException();
        }
    }

    public sealed class ConnectionProfile
    {
        public ConnectionCost GetConnectionCost()
        {
            throw new PlatformNotSupportedException();
        }
    }

    public sealed class ConnectionCost
    {
        public NetworkCostType NetworkCostType => throw new PlatformNotSupportedException();
    }
}

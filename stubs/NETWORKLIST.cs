// Stand-in for the network list manager's interop types (NETWORKLIST), which exist only on
// Windows. Only the members that Net/ConnectivityManager.cs uses. There is no network list manager
// here to implement them: the manager's COM class cannot be activated under Mono, so these are
// declarations only, with the interface IDs of the Windows SDK so that the connection points match.
using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    [Flags]
    public enum NLM_CONNECTIVITY
    {
        NLM_CONNECTIVITY_IPV4_INTERNET = 0x40,
        NLM_CONNECTIVITY_IPV6_INTERNET = 0x400,
    }

    [Flags]
    public enum NLM_CONNECTION_COST
    {
        NLM_CONNECTION_COST_UNRESTRICTED = 0x1,
    }

    public struct NLM_SOCKADDR
    {
        public byte[] data;
    }

    [Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B")]
    public interface NetworkListManager
    {
        NLM_CONNECTIVITY GetConnectivity();
    }

    [Guid("DCB00008-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetworkCostManager
    {
        void GetCost(out uint pCost, ref NLM_SOCKADDR pDestIPAddr);
    }

    [Guid("DCB00001-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetworkListManagerEvents
    {
        void ConnectivityChanged(NLM_CONNECTIVITY newConnectivity);
    }

    [Guid("DCB0000A-570F-4A9B-8D69-199FDBA5723B")]
    public interface INetworkConnectionCostEvents
    {
        void ConnectionCostChanged(Guid connectionId, uint newCost);

        void ConnectionDataPlanStatusChanged(Guid connectionId);
    }
}

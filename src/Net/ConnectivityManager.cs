/*
 * Reports whether the machine has internet connectivity and whether that connection is metered,
 * and raises EventConnectionChanged when either value changes. GetConnectivityStatus asks the COM
 * network list manager for IPv4 or IPv6 internet reachability, then picks a cost source by OS
 * version: MbnApi before Windows 8, the WinRT internet connection profile from Windows 10 build
 * 10240, and a per-address INetworkCostManager query in between. StartEventMonitoring registers
 * this object as a COM connection-point sink. Each connectivity or cost callback recomputes the
 * status, and NotifyIfNecessary raises the event only when the status differs from the last one
 * reported. _monitorLock guards the subscription state and _statusLock guards the last reported
 * status.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using Windows.Networking.Connectivity;
using NetworkCostType = Torritix.Obviria.FrameworkCore.Net.CostType;
using WindowsNetworkCostType = Windows.Networking.Connectivity.NetworkCostType;

namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    /// Provide functionality similar to NetworkConnectivityManager.
    /// Can subscribe/unsbscribe to event when connectivity or network cost status are changed.
    /// </summary>
    public sealed class ConnectivityManager : NETWORKLIST.INetworkListManagerEvents, NETWORKLIST.INetworkConnectionCostEvents
    {
        /// <summary>
        /// Winsock address-family values, written as the first field of the socket address that is
        /// passed to the cost manager.
        /// </summary>
        private const ushort NLM_AF_INET = 2;
        private const ushort NLM_AF_INET6 = 23;
        /// <summary>
        /// Length of the socket-address buffer; the bytes after the written fields stay zero.
        /// </summary>
        private const int NLM_SOCKADDR_DATA_SIZE = 128;
        /// <summary>
        /// Serializes StartEventMonitoring and StopEventMonitoring, so the sinks are advised at
        /// most once while monitoring is on.
        /// </summary>
        private object _monitorLock = new object();
        private object _statusLock = new object();
        private bool _isMonitoring = false;
        /// <summary>
        /// Last status passed to EventConnectionChanged, and only NotifyIfNecessary writes it.
        /// StopEventMonitoring does not clear it, so after a restart a callback fires only if the
        /// status differs from the one reported before the stop.
        /// </summary>
        private IConnectivityStatus _prevMonitoredStatus = null;
        private NETWORKLIST.NetworkListManager _nlmManager;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint _icpCost;
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint _icpConnectivity;
        /// <summary>
        /// Cookies returned by Advise. -1 means that sink was never registered, and Unadvise is
        /// attempted only for positive values.
        /// </summary>
        private int _icookieCost = -1;
        private int _icookieConnectivity = -1;

        private IConnectivityStatus PreviousConnectivityStatus
        {
            get
            {
                // Monitor locks are reentrant, so NotifyIfNecessary can use this property while it
                // already holds _statusLock.
                lock(_statusLock)
                {
                    return _prevMonitoredStatus;
                }
            }
            set
            {
                lock(_statusLock)
                {
                    _prevMonitoredStatus = value;
                }
            }
        }

        /// <summary>
        /// Raised from inside the sink callbacks while _statusLock is held, so a handler that
        /// blocks also delays every later notification.
        /// </summary>
        public event EventHandler<ConnectionEventArg> EventConnectionChanged;

        public ConnectivityManager()
        {
            // Creates the network list manager COM object from its class ID. This one instance
            // serves the connectivity query, the cost query and the event connection points.
            this._nlmManager = (NETWORKLIST.NetworkListManager)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
        }

        public void StartEventMonitoring()
        {
            // A handler must be attached before monitoring starts; otherwise an
            // ArgumentNullException is thrown and nothing is subscribed.
            if (null == this.EventConnectionChanged)
            {
                throw new ArgumentNullException("Missing EventConnectionChanged EventHandler");
            }
            lock (_monitorLock)
            {
                // Repeated calls do nothing. _isMonitoring is set only after subscription returns,
                // so a failed subscription leaves it false and a later call tries again.
                if (!this._isMonitoring)
                {
                    this.SubscribeNetworkChangedEvent();
                    this._isMonitoring = true;
                }
            }
        }

        public void StopEventMonitoring()
        {
            lock (_monitorLock)
            {
                // Calling Stop without Start does nothing; if Unadvise throws, _isMonitoring stays
                // true.
                if (this._isMonitoring)
                {
                    this.UnsubscribeNetworkChangedEvent();
                    this._isMonitoring = false;
                }
            }
        }

        /// <summary>
        /// Get current network connectivity, and whether it is metered connection.
        /// </summary>
        /// <returns>IConnectivityStatus</returns>
        public IConnectivityStatus GetConnectivityStatus(Action<string> logger = null)
        {
            // Both values start as Unknown and are returned as they stand when no internet flag is
            // set or an exception cuts the work short. For example, the result is Connected with
            // Unknown cost when the cost lookup throws.
            Connectivity connectionStatus = Connectivity.Unknown;
            NetworkCostType cost = NetworkCostType.Unknown;

            try
            {
                // The status is Connected only when the IPv4 or IPv6 internet flag is set; any
                // other connectivity flags alone count as no connectivity.
                if ((_nlmManager.GetConnectivity() & (NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET | NETWORKLIST.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET)) == 0)
                {
                    Trace.WriteLine("No network connectivity.");
                    if (logger != null)
                        logger("No network connectivity.");
                }
                else
                {
                    connectionStatus = Connectivity.Connected;

                    if (!IsSystemWin8OrAbove())
                    {
                        // Before Windows 8 the connection counts as metered exactly when
                        // MbnApi.IsAnyWWANConnection reports true.
                        cost = MbnApi.IsAnyWWANConnection() ? NetworkCostType.Metered : NetworkCostType.NotMetered;
                    }
                    else
                    {

                        if (logger != null)
                            logger(string.Format("IsSystemWin8OrAbove: true"));

                        // From Windows 10 build 10240 the WinRT internet connection profile
                        // decides; on earlier Windows 8 and later builds each active adapter is
                        // queried instead.
                        if (IsSystemWin10Build10240OrAbove())
                        {
                            if (logger != null)
                                logger(string.Format("IsSystemWin10Build10240OrAbove: true"));

                            cost = IsMeteredConnectionForWin10AndAbove(logger) ? NetworkCostType.Metered : NetworkCostType.NotMetered;

                            if (logger != null)
                                logger(string.Format("IsMeteredConnectionForWin10AndAbove: {0}", cost));
                        }
                        else
                        {
                            if (logger != null)
                                logger(string.Format("IsSystemWin10Build10240OrAbove: false"));

                            // Only adapters that are up and are neither loopback nor tunnel are
                            // queried.
                            IEnumerable<NetworkInterface> adapters = NetworkInterface.GetAllNetworkInterfaces()
                                .Where(adapter =>
                                    adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                    adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                                    adapter.OperationalStatus == OperationalStatus.Up);

                            // With no such adapter, or none that has an address, cost stays
                            // Unknown while the status is Connected.
                            if (adapters != null && adapters.Count() > 0)
                            {
                                foreach (var adapter in adapters)
                                {
                                    // Only the first IPv4 or IPv6 unicast address of each adapter
                                    // identifies it to the cost manager.
                                    IPAddress ipaddr = adapter.GetIPProperties().UnicastAddresses.Select(ip => ip.Address)
                                        .FirstOrDefault(address => address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ||
                                                address.AddressFamily == AddressFamily.InterNetworkV6);
                                    if (ipaddr == null)
                                    {
                                        Trace.WriteLine("Cannot find any IPv4/IPv6 address on interface " + adapter.Id);
                                        if (logger != null)
                                            logger("Cannot find any IPv4/IPv6 address on interface " + adapter.Id);
                                        continue;
                                    }

                                    // Each adapter overwrites cost, so the result is Metered if
                                    // any queried adapter is metered, and NotMetered otherwise
                                    // once at least one adapter was checked.
                                    cost = IsMeteredConnection(ipaddr, logger) ? NetworkCostType.Metered : NetworkCostType.NotMetered;

                                    if (cost == NetworkCostType.Metered)
                                    {
                                        if (logger != null)
                                            logger(string.Format("Found metered connection on interface {0} and ip {1}", adapter.Id, ipaddr));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, including those that IsMeteredConnection rethrows, are only traced;
                // the caller still receives a status object.
                Trace.WriteLine(ex);
            }
            return new ConnectivityStatus(cost, connectionStatus);
        }

        #region INetworkConnectionCostEvents
        /// <summary>
        /// COM sink callback for cost changes. Its arguments are ignored because the whole status
        /// is recomputed, and exceptions are traced and then rethrown to the COM caller.
        /// </summary>
        public void ConnectionCostChanged(Guid connectionId, uint newCost)
        {
            try
            {
                this.NotifyIfNecessary();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Data plan changes raise no notification.
        /// </summary>
        public void ConnectionDataPlanStatusChanged(Guid connectionId)
        {
        }
        #endregion

        #region INetworkListManagerEvents
        /// <summary>
        /// Sink callback for connectivity changes. As with cost changes, the reported flags are
        /// only traced and the full status is recomputed.
        /// </summary>
        public void ConnectivityChanged(NETWORKLIST.NLM_CONNECTIVITY newConnectivity)
        {
            Trace.WriteLine("Current connectivity is changed to " + newConnectivity + ".");
            try
            {
                this.NotifyIfNecessary();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Check operating system version information of PC.
        /// </summary>
        /// <returns>
        /// It will return true when version information larger than 6.2
        /// Oparating System		Version	number	Compatibility
        /// Windows 8.1                6.3     Compatible
        /// Windows Server 2012 R2     6.3     Compatible
        /// Windows 8                  6.2     Compatible
        /// Windows Server 2012        6.2     Compatible
        /// Windows 7                  6.1     Not Compatible
        /// Windows Server 2008 R2     6.1     Not Compatible
        /// Windows Server 2008        6.0     Not Compatible
        /// Windows Vista              6.0     Not Compatible
        /// Windows Server 2003 R2     5.2     Not Compatible
        /// Windows Server 2003        5.2     Not Compatible
        /// Windows XP 64-Bit Edition  5.2     Not Compatible
        /// Windows XP                 5.1     Not Compatible
        /// Windows 2000               5.0     Not Compatible
        /// </returns>
        private bool IsSystemWin8OrAbove()
        {
            // Reads only Environment.OSVersion, unlike the build check below, which prefers the
            // WMI version. For example, 6.1 gives false, while 6.2 and 10.0 give true.
            return Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2);
        }

        private bool IsSystemWin10Build10240OrAbove()
        {
            int major = Environment.OSVersion.Version.Major;
            int minor = Environment.OSVersion.Version.Minor;
            int build = Environment.OSVersion.Version.Build;

            Version version = null;

            // When the WMI version string parses, it replaces the Environment values. The empty
            // string returned on a WMI failure fails TryParse, so the Environment values are kept.
            if (Version.TryParse(GetOperatingSystemVersionFromWmi(), out version))
            {
                major = version.Major;
                minor = version.Minor;
                build = version.Build;
            }

            // For example, 10.0.19045 gives true, 10.0.10239 gives false, and any major version
            // above 10 gives true whatever the build.
            return major > 10 || (major == 10 && minor >= 0 && build >= 10240);
        }

        private bool IsMeteredConnectionForWin10AndAbove(Action<string> logger)
        {
            try
            {
                // A null profile or any exception yields false, so the caller reports NotMetered.
                ConnectionProfile profile = NetworkInformation.GetInternetConnectionProfile();

                if (profile != null)
                {
                    ConnectionCost cost = profile.GetConnectionCost();

                    if (logger != null)
                        logger("Network Cost of the active connection is " + cost.NetworkCostType);

                    // Every WinRT cost type other than Unrestricted counts as metered, including
                    // Unknown, Fixed and Variable.
                    return cost.NetworkCostType != WindowsNetworkCostType.Unrestricted;
                }
            }
            catch (Exception ex)
            {
                if (logger != null)
                    logger("An error occurred: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Subscribe to network change event.
        /// </summary>
        /// <exception cref="System.ArgumentNullException"> Throws when INetworkListManager return null.</exception>
        private void SubscribeNetworkChangedEvent()
        {
            // Sinks are registered through the manager's connection points, so the manager must
            // expose IConnectionPointContainer.
            var icpc = this._nlmManager as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;

            if (null == icpc)
            {
                throw new ArgumentNullException();
            }

            try
            {
                var guidEvents = typeof(NETWORKLIST.INetworkListManagerEvents).GUID;
                icpc.FindConnectionPoint(ref guidEvents, out this._icpConnectivity);
                // Advise registers this object as the sink and returns the cookie that
                // UnsubscribeNetworkChangedEvent needs.
                this._icpConnectivity.Advise(this, out this._icookieConnectivity);

                // Cost events are subscribed only on Windows 8 and later, and
                // UnsubscribeNetworkChangedEvent repeats the same version check before Unadvise.
                if (this.IsSystemWin8OrAbove())
                {
                    var guidCostEvents = typeof(NETWORKLIST.INetworkConnectionCostEvents).GUID;
                    icpc.FindConnectionPoint(ref guidCostEvents, out this._icpCost);
                    this._icpCost.Advise(this, out this._icookieCost);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }


        /// <summary>
        /// Unsubscribe to network change event.
        /// </summary>
        private void UnsubscribeNetworkChangedEvent()
        {
            try
            {
                // Cookies keep their values after Unadvise; the next subscription overwrites them.
                if (this._icookieConnectivity > 0)
                {
                    this._icpConnectivity.Unadvise(this._icookieConnectivity);
                }
                if (this.IsSystemWin8OrAbove() && this._icookieCost > 0)
                {
                    this._icpCost.Unadvise(this._icookieCost);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }

        private static NETWORKLIST.NLM_SOCKADDR ConvertIPAddressToNLMSockAddr(IPAddress address)
        {
            // Only IPv4 and IPv6 can be encoded; any other address family throws before the buffer
            // is built.
            if (address.AddressFamily != AddressFamily.InterNetwork && address.AddressFamily != AddressFamily.InterNetworkV6)
            {
                throw new System.NotImplementedException("Not support address family other then IPv4 and IPv6.");
            }

            // BinaryWriter writes little-endian integers through a MemoryStream that wraps the
            // zeroed 128-byte array, so every write lands directly in sockAddr.data.
            var sockAddr = new NETWORKLIST.NLM_SOCKADDR { data = new byte[NLM_SOCKADDR_DATA_SIZE] };
            using (var writer = new BinaryWriter(new MemoryStream(sockAddr.data)))
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    // IPv4 layout is the family, a zero port, then the four address bytes in
                    // network order, filling 8 bytes.
                    writer.Write(NLM_AF_INET);  //address family   (uint16 -> ushort)
                    writer.Write((ushort)0);    //port number      (uint16 -> ushort)
                    writer.Write(address.GetAddressBytes());    //IPv4 address  (uint8[4] -> byte[])
                }
                else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // IPv6 layout is the family, a zero port, zero flow information, the 16
                    // address bytes and an 8-byte scope ID, filling 32 bytes.
                    writer.Write(NLM_AF_INET6);     //address family        (uint16 -> ushort)
                    writer.Write((ushort)0);        //port number           (uint16 -> ushort)
                    writer.Write((uint)0);          //flow information      (uint32 -> uint)
                    writer.Write(address.GetAddressBytes());    //IPv6 address  (uint8[16] -> byte[])
                    writer.Write((ulong)address.ScopeId);       //scope ID      (uint64 -> ulong)
                }
            }
            return sockAddr;
        }


        private bool IsMeteredConnection(IPAddress ipaddr, Action<string> logger = null)
        {
            bool metered = false;

            try
            {
                var sockAddr = ConvertIPAddressToNLMSockAddr(ipaddr);
                // If the manager does not expose INetworkCostManager, the method returns false.
                var costManager = this._nlmManager as NETWORKLIST.INetworkCostManager;
                if (costManager != null)
                {
                    UInt32 cost = 0;
                    costManager.GetCost(out cost, ref sockAddr);

                    if (logger != null)
                    {
                        logger(string.Format("CostManager getCost: {0}", cost));
                    }

                    // Metered means the cost flags lack the unrestricted bit; a cost that carries
                    // that bit along with other bits still counts as not metered.
                    if (!((NETWORKLIST.NLM_CONNECTION_COST)cost).HasFlag(NETWORKLIST.NLM_CONNECTION_COST.NLM_CONNECTION_COST_UNRESTRICTED))
                    {
                        if (logger != null)
                        {
                            logger(string.Format("Found that the network is not unrestricted i.e. {0}", NETWORKLIST.NLM_CONNECTION_COST.NLM_CONNECTION_COST_UNRESTRICTED));
                        }
                        return true;
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // Only this error code is tolerated: it is traced with the message below and the
                // method returns false. Other COM errors and all other exceptions propagate to
                // GetConnectivityStatus.
                if (ex.ErrorCode == unchecked((int)0x80070490))
                {
                    Trace.WriteLine("There is no available interface matching the specified interface ID.");
                }
                else
                {
                    Trace.WriteLine(ex);
                    throw;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
            return metered;
        }

        private void NotifyIfNecessary()
        {
            // The status is computed before taking the lock, so slow cost queries do not hold
            // _statusLock.
            IConnectivityStatus currentConnectivityStatus = this.GetConnectivityStatus();

            // The first notification always fires because there is no previous status yet; after
            // that only a change in cost or connection status raises the event. The check and the
            // update run under one lock, so two event threads cannot both report one change.
            lock (_statusLock)
            {
                bool isChanged = this.PreviousConnectivityStatus == null ||
                    currentConnectivityStatus.Cost != this.PreviousConnectivityStatus.Cost
                    || currentConnectivityStatus.ConnectionStatus != this.PreviousConnectivityStatus.ConnectionStatus;
                if (isChanged)
                {
                    this.PreviousConnectivityStatus = currentConnectivityStatus;
                    this.EventConnectionChanged?.Invoke(this, new ConnectionEventArg(currentConnectivityStatus));
                }
            }
        }

        private static string GetOperatingSystemVersionFromWmi()
        {
            try
            {
                // Reads Version from the WMI operating system wrapper; a null value, an empty
                // value and any exception all give an empty string.
                var wmiOperatingSystem = new Torritix.Obviria.FrameworkCore.WMI.OperatingSystem();
                string osVersion = wmiOperatingSystem.Version;
                return string.IsNullOrEmpty(osVersion) ? string.Empty : osVersion;
            }
            catch (Exception)
            {
                // Ignore the exception while fetching the details from WMI class.
            }

            return string.Empty;
        }
    }

    public class ConnectivityStatus : IConnectivityStatus
    {
        public NetworkCostType Cost { get; private set; }

        public Connectivity ConnectionStatus { get; private set; }

        /// <summary>
        /// Immutable snapshot: the private setters are assigned only here.
        /// </summary>
        public ConnectivityStatus(NetworkCostType cost, Connectivity status)
        {
            this.ConnectionStatus = status;
            this.Cost = cost;
        }
    }
}

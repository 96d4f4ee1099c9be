namespace Torritix.Obviria.FrameworkCore.Net
{
    /// <summary>
    /// Whether the network connection is charged by use.
    /// </summary>
    public enum CostType
    {
        Unknown,
        Metered,
        NotMetered,
    }

    /// <summary>
    /// Whether there is internet connectivity.
    /// </summary>
    public enum Connectivity
    {
        Unknown,
        Connected,
    }

    /// <summary>
    /// The network connectivity and its cost, as <see cref="ConnectivityManager"/> reports them.
    /// </summary>
    public interface IConnectivityStatus
    {
        CostType Cost { get; }

        Connectivity ConnectionStatus { get; }
    }
}

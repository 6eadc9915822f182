/*
 * Exposes a live network-availability flag and raises ConnectivityChanged, with no arguments,
 * whenever the OS reports an availability or address change, so subscribers re-read IsConnected.
 */
using System.Net.NetworkInformation;

namespace Brivirel.Business.COD;

public interface IConnectivityService
{
    bool IsConnected { get; }

    event EventHandler ConnectivityChanged;
}

public sealed class ConnectivityService : IConnectivityService
{
    public ConnectivityService()
    {
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
    }

    /// <summary>
    /// Evaluated on every read rather than cached, so it reflects the state at call time.
    /// </summary>
    public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

    public event EventHandler ConnectivityChanged;

    private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) =>
        ConnectivityChanged?.Invoke(this, EventArgs.Empty);

    private void OnNetworkAddressChanged(object sender, EventArgs e) =>
        ConnectivityChanged?.Invoke(this, EventArgs.Empty);
}

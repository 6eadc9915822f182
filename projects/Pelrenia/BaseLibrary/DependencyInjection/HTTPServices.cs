using System.Diagnostics;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace BaseLibrary.DependencyInjection;

/// <inheritdoc cref="IHTTPServices"/>
public class HTTPServices : IHTTPServices
{
    /// <summary>
    /// The host the feedback and telemetry go to (VMMainBootstrappers' IngestionEndpoint), resolved like every
    /// outside address the program calls (<see cref="HostAddress"/>), so the Brivirel.Hosts setting points the probe too.
    /// </summary>
    private static string ProbeHost => new Uri(HostAddress.Resolve("https://brazilsouth-1.in.applicationinsights.azure.com/")).Host;

    /// <summary>A network is up and the probe host's name resolves.</summary>
    public bool IsConnectedToInternet()
    {
        if (!NetworkInterface.GetIsNetworkAvailable())
            return false;
        try
        {
            return System.Net.Dns.GetHostAddresses(ProbeHost).Length > 0;
        }
        catch (System.Exception ex) when (ex is SocketException or ArgumentException)
        {
            return false;
        }
    }

    public bool IsConnectedToInternetPing()
    {
        try
        {
            using var ping = new Ping();
            return ping.Send(ProbeHost, 3000).Status == IPStatus.Success;
        }
        catch (System.Exception ex) when (ex is PingException or InvalidOperationException or SocketException)
        {
            return false;
        }
    }

    public bool IsValidEmail(string email)
        => !string.IsNullOrWhiteSpace(email) && MailAddress.TryCreate(email.Trim(), out MailAddress? address) && address.Address == email.Trim() && address.Host.Contains('.');

    /// <summary>Opens the address in the system's default browser; an outside host goes through <see cref="HostAddress"/>.</summary>
    public void OpenUrlDefaultBrowse(string url)
    {
        url = HostAddress.Resolve(url);
        if (OperatingSystem.IsWindows())
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        else
            Process.Start(OperatingSystem.IsMacOS() ? "open" : "xdg-open", url);
    }
}

using BaseLibrary;
using BaseLibrary.DependencyInjection;

namespace Brivirel.Tests.BaseLibrary;

/// <summary>The connectivity probe asks a host the program calls, where the Brivirel.Hosts setting sends it.</summary>
public sealed class ConnectivityTests
{
    [Fact]
    public void The_probe_reaches_the_machine_the_hosts_setting_names()
    {
        object? before = AppContext.GetData(HostAddress.Setting);
        // A port nothing answers on: only the name is probed.
        AppContext.SetData(HostAddress.Setting, "http://127.0.0.1:9/");
        try
        {
            Assert.True(new HTTPServices().IsConnectedToInternet());
        }
        finally
        {
            AppContext.SetData(HostAddress.Setting, before);
        }
    }
}

namespace BaseLibrary;

/// <summary>
/// Where the program reaches an outside host. The runtime setting <c>Brivirel.Hosts</c> (a base address such as
/// <c>http://127.0.0.1:5071/</c>, in the program's runtimeconfig.json) sends each fixed outside address to that
/// machine with its path kept; without the setting, and for addresses already on this machine, the address stands.
/// </summary>
public static class HostAddress
{
    public const string Setting = "Brivirel.Hosts";

    public static string Resolve(string address)
    {
        if (AppContext.GetData(Setting) is not string { Length: > 0 } local
            || !Uri.TryCreate(address, UriKind.Absolute, out Uri? fixedUri)
            || fixedUri.IsFile || fixedUri.IsLoopback)
            return address;
        return new Uri(new Uri(local), fixedUri.PathAndQuery).AbsoluteUri;
    }
}

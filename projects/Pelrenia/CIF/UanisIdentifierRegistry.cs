namespace Pelrenia.CIF;

/// <summary>The identifiers given to the Uanis parameters of one Cell text, each handed out once.</summary>
public sealed class UanisIdentifierRegistry
{
    private readonly HashSet<string> used = new(StringComparer.Ordinal);

    /// <summary>The identifier itself when it is free, else the first of identifier_0, identifier_1, ... that is.</summary>
    public string Reserve(string identifier)
    {
        string candidate = identifier;
        for (int n = 0; !used.Add(candidate); n++) candidate = identifier + "_" + n.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return candidate;
    }
}

namespace Pelrenia;

/// <summary>What the engine reports while it works: the text it writes to the terminal.</summary>
public class PelreniaProgressArgument
{
    public string Terminal { get; set; } = string.Empty;
}

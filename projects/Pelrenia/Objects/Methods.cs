namespace Pelrenia.Objects;

/// <summary>Helpers on a Pelrenia text.</summary>
public static class Methods
{
    /// <summary>The lines of a text, without their line ends (CR LF, LF or CR).</summary>
    public static List<string> GetLineList(string text) => [.. (text ?? string.Empty).Split(["\r\n", "\n", "\r"], StringSplitOptions.None)];
}

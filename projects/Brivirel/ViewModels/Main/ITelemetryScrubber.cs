using System.Text.RegularExpressions;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// Takes what identifies the person out of exception text before it leaves the machine or reaches the clipboard.
/// </summary>
public interface ITelemetryScrubber
{
    string? Scrub(string? text);
}

/// <summary>
/// Replaces the user's home folder, user name and e-mail addresses in exception messages and stacks.
/// </summary>
public sealed partial class TelemetryExportScrubber : ITelemetryScrubber
{
    private readonly string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
    private readonly string user = Environment.UserName;

    public string? Scrub(string? text)
    {
        if (string.IsNullOrEmpty(text))
            return text;
        if (home.Length > 1)
            text = text.Replace(home, "~", StringComparison.OrdinalIgnoreCase);
        text = Email().Replace(text, "<email>");
        if (user.Length > 1)
            text = Regex.Replace(text, @"\b" + Regex.Escape(user) + @"\b", "<user>", RegexOptions.IgnoreCase);
        return text;
    }

    [GeneratedRegex(@"[\w.+-]+@[\w-]+(\.[\w-]+)+")]
    private static partial Regex Email();
}

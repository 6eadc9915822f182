using System.Text;

namespace Pelrenia.Workspace;

/// <summary>
/// The real <c>Properties.xml</c> read/write access: reads return the text and <c>null</c> for a missing or unreadable file; writes go to a sibling temporary file first and then move it over, so readers never see a half-written file.
/// </summary>
public sealed class PropertiesFile : IPropertiesFile
{
    /// <summary>
    /// The encoding writes a byte order mark at the start of every file.
    /// </summary>
    private static readonly UTF8Encoding Utf8WithBom = new(true);

    /// <summary>The suffix of the sibling file writes go through first.</summary>
    internal const string TemporarySuffix = ".agent-new";

    /// <summary>How many times the replacement is attempted before its failure is let through.</summary>
    internal const int MoveAttempts = 10;

    /// <summary>The pause between replacement attempts.</summary>
    internal const int MoveRetryDelayMilliseconds = 50;

    /// <inheritdoc />
    public string? ReadText(string path)
    {
        try
        {
            // A missing file returns null; a read that fails between the check and the read also
            // returns null.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public void WriteText(string path, string text)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(text);
        var temporary = path + TemporarySuffix;
        // The full text goes to the sibling first, so a failure here leaves the existing file
        // untouched.
        File.WriteAllText(temporary, text, Utf8WithBom);
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                // The move replaces the target in one step; a file briefly held open by another
                // process makes it fail, hence the retries.
                File.Move(temporary, path, overwrite: true);
                return;
            }
            catch (Exception ex) when ((ex is IOException or UnauthorizedAccessException) && attempt < MoveAttempts)
            {
                Thread.Sleep(MoveRetryDelayMilliseconds);
            }
            catch
            {
                // The leftover temporary file is removed before the failure is rethrown.
                TryDelete(temporary);
                throw;
            }
        }
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); }
        // Best effort only: the real failure is already on its way out.
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}

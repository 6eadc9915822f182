using System.Text;

namespace BaseLibrary;

/// <summary>
/// File-name and text-file helpers; <see cref="FileServicesName"/> and
/// <see cref="FileServicesText"/> serve the same rules through <see cref="IFileServices"/>.
/// </summary>
public static class FileMethods
{
    private static readonly char[] Forbidden = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).Distinct().ToArray();

    /// <summary>
    /// Removes the characters a file name cannot carry; strict also removes every character that is
    /// not an ASCII letter, digit, space, '-', '_' or '.'.
    /// </summary>
    public static string CutCharacterFileForbiden(string name, bool strict = false)
    {
        var text = new StringBuilder(name.Length);
        foreach (char c in name)
            if (!Forbidden.Contains(c) && !char.IsControl(c) && (!strict || char.IsAsciiLetterOrDigit(c) || c is ' ' or '-' or '_' or '.'))
                text.Append(c);
        return text.ToString();
    }

    /// <summary>
    /// The path itself when no file or folder has it, else the first free "name (n).ext" (or, with a
    /// separator character, "name{separator}n.ext"), n counting from 1.
    /// </summary>
    public static string FileNameAvailable(string filePath, char? separator = null)
    {
        if (!System.IO.File.Exists(filePath) && !System.IO.Directory.Exists(filePath))
            return filePath;
        string folder = Path.GetDirectoryName(filePath) ?? string.Empty;
        string name = Path.GetFileNameWithoutExtension(filePath);
        string extension = Path.GetExtension(filePath);
        for (int n = 1; ; n++)
        {
            string candidate = Path.Combine(folder, (separator is { } c ? name + c + n : name + " (" + n + ")") + extension);
            if (!System.IO.File.Exists(candidate) && !System.IO.Directory.Exists(candidate))
                return candidate;
        }
    }

    /// <summary>
    /// The path with its file name (not the extension) cut so that the whole path has at most
    /// <paramref name="maxLength"/> characters; the name keeps at least one character.
    /// </summary>
    public static string FitFileNameLength(string filePath, int maxLength)
    {
        int excess = filePath.Length - maxLength;
        if (excess <= 0)
            return filePath;
        string name = Path.GetFileNameWithoutExtension(filePath);
        return Path.Combine(Path.GetDirectoryName(filePath) ?? string.Empty,
            name[..System.Math.Max(1, name.Length - excess)].TrimEnd() + Path.GetExtension(filePath));
    }

    /// <summary>True when the path names an existing folder.</summary>
    public static bool IsDirectoryPathValid(string path) => !string.IsNullOrWhiteSpace(path) && System.IO.Directory.Exists(path);

    /// <summary>True when the path names an existing file.</summary>
    public static bool IsFilePathValid(string path) => !string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path);

    /// <summary>The whole text of the file, or null when the file does not exist.</summary>
    public static string? ReadTXT(string path) => System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : null;

    /// <summary>Writes the text (UTF-8) over the file; false when it could not be written.</summary>
    public static bool WriteTXT(string path, ref string text)
    {
        try
        {
            System.IO.File.WriteAllText(path, text, new UTF8Encoding(false));
            return true;
        }
        catch (System.Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}

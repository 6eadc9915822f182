namespace BaseLibrary;

/// <summary>
/// Reads and writes one text file, keeping a ".bak" copy of the previous content while writing.
/// Errors are kept in <see cref="eRead"/> and <see cref="eWrite"/> instead of thrown.
/// </summary>
public interface IFileTXTIO
{
    /// <summary>Sets the file and reads it into <see cref="TextFile"/>, checking <see cref="ViolatedRule"/>.</summary>
    void SetPathFile(string path);
    string GetPathFile();
    /// <summary>The text read by <see cref="SetPathFile"/>.</summary>
    string? TextFile { get; }
    /// <summary>The rule the file breaks, or null when it is sound.</summary>
    string? ViolatedRule { get; }
    /// <summary>Reads the file into <see cref="TextResult"/>; false with <see cref="eRead"/> set on failure.</summary>
    bool ReadTXT();
    string? TextResult { get; }
    System.Exception? eRead { get; }
    /// <summary>Writes the text; false with <see cref="eWrite"/> set on failure.</summary>
    bool WriteTXT(string text);
    System.Exception? eWrite { get; }
    /// <summary>Whether the ".bak" copy stays after a successful write.</summary>
    void SetStayBak(bool stayBak);
    /// <summary>Replaces the file with an empty one.</summary>
    (bool HasError, string? Error) CreateEmptyFile(bool stayBak);
    /// <summary>Ends the work on the file and forgets it.</summary>
    void Closing();
}

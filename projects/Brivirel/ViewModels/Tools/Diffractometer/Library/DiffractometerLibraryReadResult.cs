using System.Text.Json;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>The outcome of reading the diffractometer library file.
/// Either <see cref="Entry"/> is present, or <see cref="Error"/>
/// explains why the setup cannot be read.</summary>
/// <param name="Entry">The parsed setup, or <see langword="null"/>.</param>
/// <param name="Error">The failure, or <see langword="null"/>.</param>
public sealed record DiffractometerLibraryReadResult(
    SavedDiffractometer? Entry,
    string? Error)
{
    /// <summary>Whether a setup was read.</summary>
    public bool IsSuccess => Entry is not null;

    /// <summary>A result that carries only a failure.</summary>
    internal static DiffractometerLibraryReadResult Fail(string error) => new(null, error);

    /// <summary>Describes a JSON failure, with its one-based line when known.</summary>
    internal static string Describe(JsonException exception) =>
        exception.LineNumber is long line
            ? $"invalid JSON at line {line + 1}"
            : "invalid JSON";
}

// Stands in for the TextMate.Models library: a TextMateSharp registry that also knows the Pelrenia
// input language (.sin files), and the list of editor themes whose index the settings store.
// Everything else is handed on to TextMateSharp.Grammars.
using TextMateSharp.Internal.Grammars.Reader;
using TextMateSharp.Internal.Types;
using TextMateSharp.Registry;
using TextMateSharp.Themes;
using Grammars = TextMateSharp.Grammars;

namespace TextMate.Models;

/// <summary>Editor themes; the settings keep the index, so the order stays as it is.</summary>
public enum ThemeName
{
    Abbys, Dark, DarkPlus, DimmedMonokai, KimbieDark, Light, LightPlus, Monokai, QuietLight, Red,
    SolarizedDark, SolarizedLight, TomorrowNightBlue, HighContrastLight, HighContrastDark
}

public sealed record Language(string Id);

public class RegistryOptions(ThemeName theme) : IRegistryOptions
{
    private const string PelreniaId = "pelrenia", PelreniaScope = "source.pelrenia", PelreniaExtension = ".sin";

    private readonly Grammars.RegistryOptions grammars = new(Convert(theme));

    public IRawTheme LoadTheme(ThemeName name) => grammars.LoadTheme(Convert(name));

    /// <summary>Null when no language has that extension.</summary>
    public Language? GetLanguageByExtension(string extension) =>
        string.Equals(extension, PelreniaExtension, StringComparison.OrdinalIgnoreCase) ? new Language(PelreniaId)
        : grammars.GetLanguageByExtension(extension) is { } language ? new Language(language.Id) : null;

    public string GetScopeByLanguageId(string languageId) =>
        languageId == PelreniaId ? PelreniaScope : grammars.GetScopeByLanguageId(languageId);

    public IRawGrammar GetGrammar(string scopeName)
    {
        if (scopeName != PelreniaScope)
            return grammars.GetGrammar(scopeName);
        using Stream stream = typeof(RegistryOptions).Assembly.GetManifestResourceStream("TextMate.Models.pelrenia.tmLanguage.json")!;
        using StreamReader reader = new(stream);
        return GrammarReader.ReadGrammarSync(reader);
    }

    public IRawTheme GetTheme(string scopeName) => grammars.GetTheme(scopeName);

    public ICollection<string> GetInjections(string scopeName) => grammars.GetInjections(scopeName);

    public IRawTheme GetDefaultTheme() => grammars.GetDefaultTheme();

    // The names are TextMateSharp's own; its enum holds them in another order.
    private static Grammars.ThemeName Convert(ThemeName name) => Enum.Parse<Grammars.ThemeName>(name.ToString());
}

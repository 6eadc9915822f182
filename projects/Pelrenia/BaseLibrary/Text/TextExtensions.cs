using System.Text;
using System.Text.RegularExpressions;

namespace BaseLibrary.Text;

public static partial class TextExtensions
{
    public static bool IsNullOrWhiteSpace(this string? text) => string.IsNullOrWhiteSpace(text);

    public static bool IsNotNullOrWhiteSpace(this string? text) => !string.IsNullOrWhiteSpace(text);

    /// <summary>The first character in upper case, the rest unchanged: "quartz low" gives "Quartz low".</summary>
    public static string FirstLetterToUpper(this string text)
        => string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>The first character in upper case and the rest in lower case: "FE3+" gives "Fe3+".</summary>
    public static string FirstLetterToUpperStric(this string text)
        => string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text[1..].ToLowerInvariant();

    /// <summary>A space before each capital that follows a small letter or digit: "latticeParamA" gives "lattice Param A".</summary>
    public static string CamelCaseWithSpace(this string text) => CamelCaseBoundary().Replace(text, " ");

    /// <summary>Number words as digits: "Two Theta" gives "2 Theta".</summary>
    public static string TextToNumberBetweenSpaces(this string text)
        => Words().Replace(text, m => Array.IndexOf(NumberWords, m.Value.ToLowerInvariant()) is int n and >= 0 ? n.ToString() : m.Value);

    /// <summary>
    /// Greek letter names as letters, small unless the name is written in capitals: "2 Theta" gives
    /// "2 θ", "DELTA" gives "Δ".
    /// </summary>
    public static string TextToGreekBetweenSpaces(this string text)
        => Words().Replace(text, m =>
        {
            int i = Array.IndexOf(GreekNames, m.Value.ToLowerInvariant());
            if (i < 0)
                return m.Value;
            bool capitals = m.Value.Length > 1 && m.Value.All(char.IsUpper);
            return (capitals ? GreekCapitals[i] : GreekSmall[i]).ToString();
        });

    /// <summary>No space between a digit and a following Greek letter: "2 θ" gives "2θ".</summary>
    public static string RemoveSpaceBetweenNumberGreek(this string text) => NumberSpaceGreek().Replace(text, "$1$2");

    /// <summary>
    /// The words joined without white space, each starting in capitals, keeping only letters, digits
    /// and '_': "quartz low-T" gives "QuartzLowT".
    /// </summary>
    public static string TextWithWhiteSpaceToCamelCaseStrict(this string text)
    {
        var result = new StringBuilder(text.Length);
        foreach (string word in Regex.Split(text, @"[^\p{L}\p{Nd}_]+"))
            if (word.Length > 0)
                result.Append(word.FirstLetterToUpper());
        return result.ToString();
    }

    /// <summary>Every line break ("\r\n", "\n" or "\r") as the line break of this system.</summary>
    public static string VerifyAndCorrectEndLineOS(string text) => LineBreak().Replace(text, Environment.NewLine);

    /// <summary>
    /// Splits a numbered name into its stem and the suffix format it uses, so that
    /// <see cref="CombineNameAndSufix"/> can number it again: "Quartz (2)" gives ("Quartz", " ({0})");
    /// with a mark character c, "QuartzC2" gives ("Quartz", "C{0}").
    /// </summary>
    public static (string Name, string Sufix) GetNameAndSufixAvailable(this string name, char? mark)
    {
        string sufix = mark is { } c ? c + "{0}" : " ({0})";
        Match match = (mark is { } m ? new Regex(Regex.Escape(m.ToString()) + @"\d+$") : NumberedSuffix()).Match(name);
        return (match.Success && match.Index > 0 ? name[..match.Index] : name, sufix);
    }

    /// <summary>The name with the suffix format filled by the number: ("Quartz", " ({0})", 3) gives "Quartz (3)".</summary>
    public static string CombineNameAndSufix(string name, string sufix, int number) => name + string.Format(sufix, number);

    private static readonly string[] NumberWords = ["zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve"];
    private static readonly string[] GreekNames = ["alpha", "beta", "gamma", "delta", "epsilon", "zeta", "eta", "theta", "iota", "kappa", "lambda", "mu", "nu", "xi", "omicron", "pi", "rho", "sigma", "tau", "upsilon", "phi", "chi", "psi", "omega"];
    private const string GreekSmall = "αβγδεζηθικλμνξοπρστυφχψω";
    private const string GreekCapitals = "ΑΒΓΔΕΖΗΘΙΚΛΜΝΞΟΠΡΣΤΥΦΧΨΩ";

    [GeneratedRegex(@"(?<=[\p{Ll}\d])(?=\p{Lu})")]
    private static partial Regex CamelCaseBoundary();
    [GeneratedRegex(@"\p{L}+")]
    private static partial Regex Words();
    [GeneratedRegex(@"(\d) +([\u0391-\u03A9\u03B1-\u03C9])")]
    private static partial Regex NumberSpaceGreek();
    [GeneratedRegex(@"\r\n|\n|\r")]
    private static partial Regex LineBreak();
    [GeneratedRegex(@" \(\d+\)$")]
    private static partial Regex NumberedSuffix();
}

using System.Text.RegularExpressions;

using Pelrenia.Crystallography;
using static Pelrenia.Crystallography.Symbols;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Resolves the query notation (<c>Cell "P 1 21/c 1"</c>) used where a space group is read, rather than loaded
/// from a structure. Pelrenia's catalogue resolves any of its notations, the Hall symbols included, so the symbol
/// may be written the way International Tables or a CIF writes it: a standard symbol with its wedge, or a Hall
/// symbol with spaces between the parenthesised operations.
/// </summary>
internal static partial class SpaceGroupQueryResolver
{
  /// <summary>The line that carries the symbol: <c>Cell "&lt;symbol&gt;"</c> on a line of its own.</summary>
  [GeneratedRegex(@"^Cell\s+""(?<symbol>[^""]*)""\s*$")]
  private static partial Regex QueryLine();

  /// <summary>
  /// Finds the one symbol of a query, if the text is one. The query is the text's only line once
  /// <c>//</c> comments and blank lines are left out; any other line disqualifies the text.
  /// </summary>
  public static bool TryParse(string text, out string symbol)
  {
    return TryParse(text, out symbol, out _);
  }

  /// <summary>As <see cref="TryParse(string, out string)"/>, on the 1-based line the symbol is on.</summary>
  public static bool TryParse(string text, out string symbol, out int lineNumber)
  {
    // The outs are set before any early return, so a false result still leaves an empty symbol and
    // line 0.
    symbol = string.Empty;
    lineNumber = 0;

    if (string.IsNullOrWhiteSpace(text))
      return false;

    string? line = null;
    // Splitting on '\n' alone leaves any '\r' at the line's end, and the Trim below removes it.
    string[] source = text.Split('\n');
    int s = 0;
    while (s < source.Length)
    {
      string raw = source[s];
      int slash = raw.IndexOf("//", StringComparison.Ordinal);
      // A comment cuts the line from its first "//" on, so a "//" inside the quoted symbol cuts
      // the symbol too.
      string content = (slash >= 0 ? raw[..slash] : raw).Trim();
      if (content.Length > 0)
      {
        // A second line with content disqualifies the text at once, so "Cell" plus any other
        // statement is not a query.
        if (line != null)
          return false;
        line = content;
        lineNumber = s + 1;
      }
      s = s + 1;
    }

    if (line == null)
      return false;

    Match match = QueryLine().Match(line);
    if (!match.Success)
      return false;

    // Spaces inside the quotes are trimmed here, so Cell " " yields an empty symbol and is
    // refused.
    string found = match.Groups["symbol"].Value.Trim();

    if (found.Length == 0)
      return false;

    symbol = found;

    return true;
  }

  /// <summary>
  /// Index into <see cref="SpaceGroups"/> for the group a symbol names, or -1 if the symbol is not recognized:
  /// there is no fallback, because answering a typo with another space group would present wrong results as
  /// right ones.
  /// </summary>
  public static int Resolve(string symbol)
  {
    if (string.IsNullOrWhiteSpace(symbol))
      return -1;

    SpaceGroupInfo group = SGMethods.GetSpaceGroup(symbol);
    // An ITC number of 0 is taken to mean the catalogue did not recognize the symbol; the index
    // check keeps the result usable as an index into SpaceGroups.
    if (group.ITCNumber == 0 || group.Index < 0 || group.Index >= SpaceGroups.Length)
      return -1;

    return group.Index;
  }

  /// <summary>
  /// One catalogue entry per space-group number: the first setting, in catalogue order, that carries each
  /// number, ordered by number.
  /// </summary>
  public static IReadOnlyList<SpaceGroupInfo> Types()
  {
    List<SpaceGroupInfo> list = [];
    // The first of each group is the earliest in catalogue order, since grouping keeps the source
    // order within each group.
    list.AddRange(from g in SpaceGroups
                  where g.ITCNumber != 0
                  group g by g.ITCNumber into byNumber
                  select byNumber.First() into first
                  orderby first.ITCNumber
                  select first);

    return list;
  }

  /// <summary>
  /// The query notation for the space group at <paramref name="index"/>: the first of its symbols that the
  /// catalogue resolves back to it, or <see langword="null"/> if none does.
  /// </summary>
  public static string? QuerySymbol(int index)
  {
    if (index < 0 || index >= SpaceGroups.Length)
      return null;

    SpaceGroupInfo entry = SpaceGroups[index];

    string?[] candidates = [entry.ShortHM, entry.HermannMauguin, entry.Hall];
    int c = 0;
    string? result = null;
    // A symbol only counts if it resolves back to this same index, because a short symbol shared
    // by several settings would resolve to another one.
    while (c < candidates.Length && result is null)
    {
      string? candidate = candidates[c];
      c = c + 1;

      if (!string.IsNullOrWhiteSpace(candidate) && Resolve(candidate) == index)
        result = candidate;
    }

    return result;
  }

  /// <summary>
  /// The type row's symbol: the short Hermann-Mauguin symbol with the origin choice cut off.
  /// </summary>
  public static string TypeSymbol(SpaceGroupInfo info)
  {
    string symbol = info.ShortHM ?? string.Empty;
    int colon = symbol.IndexOf(':', StringComparison.Ordinal);

    // For example "P 4/n:2" becomes "P 4/n"; a symbol without a colon is returned whole.
    return colon < 0 ? symbol : symbol[..colon];
  }

  /// <summary>What the user reads when the symbol of a query is unknown.</summary>
  public static string UnknownSymbolMessage(string symbol)
  {
    return string.Concat("The space group symbol '", symbol,
                         "' was not recognized: it is not one of the space group settings Brivirel knows. ",
                         "Write it as in International Tables, for example Cell \"F m -3 m\".");
  }
}

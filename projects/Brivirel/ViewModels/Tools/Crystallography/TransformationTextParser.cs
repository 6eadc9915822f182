using System.Globalization;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Reads the <c>P; p</c> line under the transformation grid: the new basis as the columns of
/// <c>P = (h, k, l)</c>, i.e. one triple per new axis in the old coordinates, comma separated, then
/// <c>;</c> and the new origin. Components are integer/integer fractions (<c>0, -1, 0; 0,0,1/2</c>) or
/// decimals (<c>0, 0, 0; 0, 0, 0.25</c>); a text missing its <c>; origin</c> part means the null shift.
/// </summary>
internal static class TransformationTextParser
{
  /// <summary>
  /// Parses the text; <c>false</c> if it is not three vectors and an optional three-number origin in
  /// that order.
  /// </summary>
  public static bool TryParse(string? text, out double[,] p, out double[] origin)
  {
    p = new double[3, 3];
    origin = new double[3];

    if (string.IsNullOrWhiteSpace(text))
      return false;

    // Splitting the text into at most two parts keeps a second ';' from being read as part of the
    // origin.
    string[] parts = text.Split(';');
    if (parts.Length > 2)
      return false;

    // Each comma-separated part is a column of P: a new axis in old coordinates.
    string[] columns = parts[0].Split(',');
    if (columns.Length != 3)
      return false;

    int t = 0;
    while (t < 3)
    {
      if (!TryVector(columns[t], out double[] v))
        return false;

      int component = 0;
      while (component < 3)
      {
        // The parsed vector goes down column t, so P[i, t] is component i of new axis t.
        p[component, t] = v[component];
        component = component + 1;
      }

      t = t + 1;
    }

    if (parts.Length == 2)
    {
      string[] shift = parts[1].Split(',');
      if (shift.Length != 3)
        return false;

      int component = 0;
      while (component < 3)
      {
        if (!TryNumber(shift[component].Trim(), out origin[component]))
          return false;

        component = component + 1;
      }
    }

    return true;
  }

  /// <summary>
  /// Reads one vector into its components in old coordinates: signed, summed terms, each an axis letter with
  /// an optional <c>&lt;number&gt;*</c> before it and an optional <c>/&lt;number&gt;</c> after it
  /// (<c>1/2*a + -b</c> and <c>a + -b</c> equally). Matching letters are summed, so <c>b + b</c> and
  /// <c>2*b</c> are the same row.
  /// </summary>
  private static bool TryVector(string text, out double[] v)
  {
    v = new double[3];

    // Spaces are removed and the text lowercased, so "A + B" and "a+b" read the same.
    string source = text.Replace(" ", string.Empty, StringComparison.Ordinal).ToLowerInvariant();

    if (source.Length == 0)
      return false;

    int index = 0;
    bool hadTerm = false;

    while (index < source.Length)
    {
      int termStart = index;
      // A leading sign belongs to its term; the scan then runs to the next sign. Because of this,
      // a sign inside a number such as "1e-3*a" splits the term and fails to parse.
      if (source[index] is '+' or '-')
        index = index + 1;

      while (index < source.Length && source[index] is not ('+' or '-'))
        index = index + 1;

      if (!TryTerm(source[termStart..index], out int axis, out double coefficient))
        return false;

      // For example "b + b" adds 1 twice to v[1], giving 2.
      v[axis] = v[axis] + coefficient;
      hadTerm = true;
    }

    return hadTerm;
  }

  /// <summary>
  /// One signed summand: an axis letter (implicit coefficient 1) or <c>&lt;number&gt;*&lt;axis&gt;</c>, where
  /// <c>&lt;number&gt;</c> is a decimal or <c>&lt;number&gt;/&lt;number&gt;</c>, with an optional
  /// <c>/&lt;number&gt;</c> after the axis. The axis comes back as its index, 0..2 for a, b, c.
  /// </summary>
  private static bool TryTerm(string term, out int axis, out double coefficient)
  {
    axis = -1;
    coefficient = 0;

    double sign = 1;
    if (term.StartsWith('-'))
      sign = -1;

    // TrimStart removes every leading sign, so "--a" reads as -a; only the first character decides
    // the sign.
    string body = term.TrimStart('+', '-');
    int letterAt = body.IndexOfAny(['a', 'b', 'c']);
    // Exactly one axis letter is allowed per term, so "ab" and "2" are both rejected.
    if (letterAt < 0 || body.IndexOfAny(['a', 'b', 'c'], letterAt + 1) >= 0)
      return false;

    axis = body[letterAt] - 'a';

    // For example "1/2*a" leaves "1/2" as the numerator, and TryNumber reads it as 0.5.
    string numeratorText = body[..letterAt].TrimEnd('*');
    string denominatorText = body[(letterAt + 1)..];

    double numerator = 1;
    if (numeratorText.Length > 0 && !TryNumber(numeratorText, out numerator))
      return false;

    if (denominatorText.Length > 0)
    {
      // Only "/number" may follow the letter, so "a/2" is a half and "a2" is rejected.
      if (!denominatorText.StartsWith('/') || !TryNumber(denominatorText[1..], out double divisor) || divisor == 0)
        return false;

      numerator = numerator / divisor;
    }

    coefficient = sign * numerator;
    return true;
  }

  /// <summary>A signed decimal or an integer/integer fraction, in invariant culture.</summary>
  private static bool TryNumber(string text, out double value)
  {
    value = 0;
    if (text.Length == 0)
      return false;

    int slash = text.IndexOf('/', StringComparison.Ordinal);
    if (slash < 0)
    {
      return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    // A second '/' falls inside the denominator text and makes that parse fail.
    if (!double.TryParse(text[..slash], NumberStyles.Float, CultureInfo.InvariantCulture, out double numerator) ||
           !double.TryParse(text[(slash + 1)..], NumberStyles.Float, CultureInfo.InvariantCulture, out double denominator) ||
           denominator == 0)
      return false;

    value = numerator / denominator;
    return true;
  }
}

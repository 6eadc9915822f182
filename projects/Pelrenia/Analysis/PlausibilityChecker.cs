/*
 * Shared helpers for the plausibility checks: invariant-culture formatting, reading values and
 * esds with missing or NaN turned into null, atom labels, position matching, and parsing charges
 * and element symbols from type strings.
 */
using System.Linq;
using Pelrenia.Results;
using Pelrenia.Math;

namespace Pelrenia.Analysis
{
	/// <summary>
	/// Checks a completed refinement for physically implausible results.
	/// </summary>
	public sealed partial class PlausibilityChecker : IPlausibilityChecker
	{
		/// <summary>
		/// Passed as the temperature source when CheckThermal reruns the thermal analysis.
		/// </summary>
		public const string TemperatureSourceGiven = "given to the plausibility check";

		static string Invariant(System.FormattableString text) => System.FormattableString.Invariant(text);

		/// <summary>
		/// Infinite values pass through; only missing and NaN values become null.
		/// </summary>
		static double? Value(BaseLibrary.Numbers.NumberESD number) => number.HasValue && !double.IsNaN(number.Value) ? number.Value : null;

		static double? Esd(BaseLibrary.Numbers.NumberESD number) => number.HasValue && !double.IsNaN(number.ESD) ? number.ESD : null;

		static string AtomLabel(Pelrenia.Results.ResultsAtom atom) => string.IsNullOrWhiteSpace(atom.Label) ? atom.Type ?? "atom" : atom.Label!;

		/// <summary>
		/// All three coordinates must have values and differ by less than 1e-3 each. A missing
		/// coordinate counts as a different position.
		/// </summary>
		static bool SamePosition(Pelrenia.Results.ResultsAtom a, Pelrenia.Results.ResultsAtom b)
			=> Value(a.X) is double x1 && Value(b.X) is double x2 && System.Math.Abs(x1 - x2) < 1e-3
			&& Value(a.Y) is double y1 && Value(b.Y) is double y2 && System.Math.Abs(y1 - y2) < 1e-3
			&& Value(a.Z) is double z1 && Value(b.Z) is double z2 && System.Math.Abs(z1 - z2) < 1e-3;

		// "Al3+" to 3, "O2-" to -2, "O" to 0.
		public static int Nox(string? ionType)
		{
			if (string.IsNullOrWhiteSpace(ionType))
				return 0;

			string token = ionType.Trim();
			char sign = token[token.Length - 1];
			if (sign != '+' && sign != '-')
				return 0;

			// The digits between the letters and the sign give the magnitude, or 1 when there are
			// none. "Na+" gives 1, while "Fe+3" ends in a digit and gives 0.
			string digits = new(token.SkipWhile(char.IsLetter).TakeWhile(char.IsDigit).ToArray());
			int magnitude = digits.Length == 0 ? 1 : int.Parse(digits, System.Globalization.CultureInfo.InvariantCulture);
			return sign == '+' ? magnitude : -magnitude;
		}

		// The element symbol is the leading letters of the type; an unknown symbol gives 0.
		static double CovalentRadius(string? ionType)
		{
			if (string.IsNullOrWhiteSpace(ionType))
				return 0.0;

			// Only the leading letters are kept, so "Al3+" looks up "Al", case-insensitively.
			string symbol = new(ionType.Trim().TakeWhile(char.IsLetter).ToArray());
			foreach (Pelrenia.Objects.Atoms.AtomicWeightInfo info in Pelrenia.Objects.Atoms.AtomicWeight.AtomicInfos)
				if (string.Equals(info.Symbol, symbol, System.StringComparison.OrdinalIgnoreCase))
					return Pelrenia.Objects.Atoms.AtomicWeight.GetCovalentRadius(info.AtomicNumber);

			return 0.0;
		}
	}
}

namespace Pelrenia.Telchar;

/// <summary>
/// Pure text/numeric tools for TeLCHaR's peak-net sanitizer. All functions are
/// side-effect-free; they work on the fitinscription text line by line.
/// </summary>
internal static class TelcharPeakListTools
{
	/// <summary>
	/// True when the fitinscription carries fitted <c>ReflectionXI</c> lines and no cell block
	/// (LSQ-cell fits refine the lattice from the peaks and must not be touched).
	/// </summary>
	public static bool IsProfileFitInscription(string sin)
	{
		if (string.IsNullOrEmpty(sin))
			return false;

		var hasReflections = false;

		foreach (var raw in sin.Split('\n'))
		{
			// Comments are stripped first, so a commented-out Cell or ReflectionXI line counts for
			// nothing.
			var trimmed = StripComment(raw).TrimStart();

			// A Cell line anywhere, even after reflections, marks the text as not a profile fit.
			if (trimmed.StartsWith("Cell", StringComparison.Ordinal) && IsWord(trimmed, "Cell"))
				return false;

			if (trimmed.StartsWith("ReflectionXI", StringComparison.Ordinal) && IsWord(trimmed, "ReflectionXI"))
				hasReflections = true;
		}

		return hasReflections;
	}

	/// <summary>
	/// Parse every <c>ReflectionXI</c> line: fixed 2θ (deg), intensity and
	/// optional intensity esd. <c>@</c>/<c>!</c> prefixes and <c>{…}</c> esd notation are honoured.
	/// </summary>
	public static List<ReflectionXILine> ParseReflectionXIs(string sin)
	{
		var result = new List<ReflectionXILine>();

		if (string.IsNullOrEmpty(sin))
			return result;

		var lineStart = 0;
		var index = 0;

		while (lineStart < sin.Length)
		{
			var nl = sin.IndexOf('\n', lineStart);
			var lineEnd = nl < 0 ? sin.Length : nl;
			var nextLineStart = nl < 0 ? sin.Length : nl + 1;

			var line = StripComment(sin.Substring(lineStart, lineEnd - lineStart)).Trim();

			if (line.StartsWith("ReflectionXI", StringComparison.Ordinal) && IsWord(line, "ReflectionXI"))
			{
				// Only the first two tokens, 2θ and intensity, are read. Any further tokens are
				// ignored.
				var tokens = line.Substring("ReflectionXI".Length)
					.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

				if (tokens.Length >= 2)
				{
					var (tt, _, _) = ParseValueEsd(tokens[0]);
					var (intensity, esd, refined) = ParseValueEsd(tokens[1]);

					if (!double.IsNaN(tt) && !double.IsNaN(intensity))
						result.Add(new ReflectionXILine(lineStart, nextLineStart, index, tt, intensity, esd, refined));
				}
			}

			lineStart = nextLineStart;
			// index counts every line, including blank and comment lines, from 0. LineIndex can
			// therefore be matched against problemLines.
			index++;
		}

		return result;
	}

	/// <summary>
	/// Remove the <c>ReflectionXI</c> lines (and any indented tag block hanging below each, e.g. a
	/// per-reflection <c>psVoigt</c> override) for the given lines.
	/// </summary>
	public static string RemoveLines(string sin, IReadOnlyList<ReflectionXILine> toRemove)
	{
		if (toRemove.Count == 0)
			return sin;

		// Remove bottom-up so earlier offsets stay valid.
		var byDescendingStart = toRemove.OrderByDescending(r => r.LineStart);
		var builder = new System.Text.StringBuilder(sin);

		foreach (var line in byDescendingStart)
		{
			// Block ends are measured in the original string. Removing in descending LineStart
			// order leaves every earlier offset in the builder unchanged.
			var blockEnd = FindBlockEnd(sin, line.LineStart, line.NextLineStart);
			builder.Remove(line.LineStart, blockEnd - line.LineStart);
		}

		return builder.ToString();
	}

	/// <summary>
	/// Insert <c>ReflectionXI</c> lines after the block of the last existing one, mimicking the
	/// inscription's own indentation and—when the peaks carry per-reflection <c>psVoigt</c>
	/// overrides—matching peak-tail blocks interpolated from the neighbouring peaks.
	/// </summary>
	public static string AppendReflections(string sin, IReadOnlyList<(double TwoTheta, double Intensity)> newReflections)
	{
		if (newReflections.Count == 0)
			return sin;

		var reflections = ParseReflectionXIs(sin);

		// With no existing reflection there is no anchor to copy indentation from, so the text is
		// returned unchanged.
		if (reflections.Count == 0)
			return sin;

		var anchor = reflections[^1];
		var indent = LeadingWhitespace(sin, anchor.LineStart);
		var newline = TelcharTextTools.DetectNewLine(sin);
		var pv = ParsePerReflectionFwhms(sin);
		var hasPeakTails = pv.Length > 0;
		var hasSplit = hasPeakTails && HasSplitPerReflection(sin);
		var builder = new System.Text.StringBuilder();

		// New peaks are written in ascending 2θ order, whatever order the caller supplied.
		foreach (var (tt, intensity) in newReflections.OrderBy(r => r.TwoTheta))
		{
			// "0.######" writes at most six decimals: 12.3456789 becomes "12.345679", and 5.0
			// becomes "5".
			builder.Append(indent).Append("ReflectionXI ")
				.Append(tt.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture))
				.Append(' ')
				.Append(intensity.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture))
				.Append(newline);

			if (hasPeakTails)
			{
				var fwhm = InterpolateFwhm(pv, tt);
				// The override goes one tab deeper than the peak so FindBlockEnd keeps it in the
				// peak's block. Eta is fixed at 0.5.
				builder.Append(indent).Append('\t').Append("psVoigt ")
					.Append(fwhm.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture))
					.Append(" 0.5").Append(newline);

				if (hasSplit)
					builder.Append(indent).Append("\t\t").Append("Split 0").Append(newline);
			}
		}

		// Keep the ReflectionXI block contiguous: insert after the last peak's block.
		var insertPos = FindBlockEnd(sin, anchor.LineStart, anchor.NextLineStart);
		// insertPos lies after the anchor's whole block, so its own overrides stay attached to it.
		var head = sin.Substring(0, insertPos);
		if (insertPos == sin.Length && !sin.EndsWith('\n'))
			head += newline;
		var inserted = builder.ToString();
		var tail = sin.Substring(insertPos);

		return head + inserted + tail;
	}

	/// <summary>
	/// Parse the global peak profile from a <c>psVoigt</c> tag: the seven LSQ parameters
	/// (U, V, W, Z, eta0, eta1, eta2) with their values, @/! prefixes and {…} esd notation
	/// stripped. Returns false when no tag is present or it does not carry exactly seven values.
	/// </summary>
	public static bool TryParsePsVoigt7(string sin, out double[] parameters)
	{
		parameters = [];

		if (string.IsNullOrEmpty(sin))
			return false;

		foreach (var raw in sin.Split('\n'))
		{
			var line = StripComment(raw).Trim();

			if (!line.StartsWith("psVoigt", StringComparison.Ordinal) || !IsWord(line, "psVoigt"))
				continue;

			var tokens = line.Substring("psVoigt".Length)
				.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

			// Only the first psVoigt line found is examined. A wrong value count there returns
			// false even if a later line has seven values.
			if (tokens.Length != 7)
				return false;

			var values = new double[7];

			for (var i = 0; i < 7; i++)
			{
				var (value, _, _) = ParseValueEsd(tokens[i]);

				if (double.IsNaN(value))
					return false;

				values[i] = value;
			}

			parameters = values;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Caglioti FWHM (degrees) and eta (clamped to [0, 1]) of a <see cref="TryParsePsVoigt7"/>
	/// parameter set at the given 2θ (degrees).
	/// </summary>
	public static bool TryPsVoigtFwhmEta(double[] ps7, double twoTheta, out double fwhm, out double eta)
	{
		fwhm = 0;
		eta = 0;

		if (ps7 == null || ps7.Length != 7)
			return false;

		// θ is converted to radians. At 2θ = 90: tan = 1 and 1/cos² = 2, so fwhm² = U + V + W +
		// 2Z.
		var theta = twoTheta / 2 * System.Math.PI / 180;
		var tan = System.Math.Tan(theta);
		var cos = System.Math.Cos(theta);
		var invCos2 = cos == 0 ? double.PositiveInfinity : 1 / (cos * cos);

		// FWHM = Sqrt(U tan²θ + V tanθ + W + Z/cos²θ)
		var fwhm2 = ps7[0] * tan * tan + ps7[1] * tan + ps7[2] + ps7[3] * invCos2;

		// The negated comparison also rejects NaN, for example 0 times an infinite 1/cos² when Z
		// is 0.
		if (!(fwhm2 > 0) || double.IsInfinity(fwhm2))
			return false;

		fwhm = System.Math.Sqrt(fwhm2);
		// The eta polynomial uses θ in degrees, not 2θ. At 2θ = 40, x = 20 and eta = eta0 +
		// 20·eta1 + 400·eta2 before clamping.
		var x = twoTheta / 2;
		eta = System.Math.Clamp(ps7[4] + ps7[5] * x + ps7[6] * x * x, 0, 1);
		return true;
	}

	/// <summary>
	/// True peak top of a term modeled on the global profile: the intensity times the
	/// normalised pseudo-Voigt maximum at the Caglioti FWHM / eta for the 2θ.
	/// NaN when the profile or 2θ is invalid.
	/// </summary>
	public static double ModeledPeakHeight(double[] ps7, double twoTheta, double intensity)
	{
		if (!TryPsVoigtFwhmEta(ps7, twoTheta, out var fwhm, out var eta))
			return double.NaN;

		return intensity * Pelrenia.Math.DiffractionMethods.psVoigtPeakHeight(fwhm, eta);
	}

	/// <summary>
	/// Flatten the measured data of all histograms into a σ vector of length <paramref name="n"/>:
	/// the experimental uncertainty from the histogram esd column when positive,
	/// Sqrt(max(1, y)) otherwise. Points not covered by the data keep σ = 1.
	/// </summary>
	public static double[] BuildExperimentalSigma(double[][][] y, double[][][] errors, int n)
	{
		var sigma = new double[n];
		for (var i = 0; i < n; i++)
			sigma[i] = 1;

		var k = 0;
		// Histograms are flattened in h, b, i order, and filling stops once n values are written.
		// Null histograms and rows are skipped without consuming slots.
		for (var h = 0; y != null && h < y.Length && k < n; h++)
		{
			var data = y[h];
			if (data == null)
				continue;

			var errs = errors != null && h < errors.Length ? errors[h] : null;

			for (var b = 0; b < data.Length && k < n; b++)
			{
				var row = data[b];
				if (row == null)
					continue;

				var rowErrs = errs != null && b < errs.Length ? errs[b] : null;

				for (var i = 0; i < row.Length && k < n; i++)
				{
					var e = rowErrs != null && i < rowErrs.Length ? rowErrs[i] : double.NaN;
					// NaN already fails e > 0. The fallback floors counts at 1: y = 0.25 gives σ =
					// 1, and y = 400 gives σ = 20.
					sigma[k++] = e > 0 && !double.IsNaN(e) ? e : System.Math.Sqrt(System.Math.Max(1, row[i]));
				}
			}
		}

		return sigma;
	}

	internal static int NearestIndex(double[] x, double value, int n)
	{
		// -1 signals an empty range, and callers must check for it.
		if (n <= 0)
			return -1;

		var lo = 0;
		var hi = n - 1;

		// Bring lo to the first index with x >= value.
		while (lo < hi)
		{
			var mid = (lo + hi) >> 1;
			if (x[mid] < value)
				lo = mid + 1;
			else
				hi = mid;
		}

		// The search leaves lo at the first index with x >= value, or at n - 1 when every x is
		// smaller. The left neighbour wins ties, so with x = {1, 3} and value 2 the result is 0.
		// This assumes x is sorted ascending.
		if (lo > 0 && System.Math.Abs(x[lo - 1] - value) <= System.Math.Abs(x[lo] - value))
			return lo - 1;

		return lo;
	}

	/// <summary>
	/// Select the reflections to remove: those on the problem-line list, those with
	/// non-positive stored intensity, those whose modeled peak top is on the noise floor
	/// (&lt; <paramref name="removalNSigma"/>·σ), and those whose refined intensity has a large
	/// esd (esd/|I| ≥ <paramref name="tinyEsdRatio"/>). Never removes every line.
	/// </summary>
	public static List<ReflectionXILine> SelectReflectionsToRemove(
		IReadOnlyList<ReflectionXILine> reflections,
		double[] ps7,
		double[] xWindow, double[] sigma, int n,
		IReadOnlySet<int> problemLines,
		double removalNSigma,
		double tinyEsdRatio)
	{
		var toRemove = new List<ReflectionXILine>();

		var hasProfile = ps7 != null && ps7.Length == 7;

		foreach (var r in reflections)
		{
			var checkedPeak = problemLines.Contains(r.LineIndex);
			var negative = r.Intensity <= 0;
			var unobservable = false;

			if (hasProfile && n > 0)
			{
				var k = NearestIndex(xWindow, r.TwoTheta, n);
				// The absolute intensity is used, so a negative term still gets a height to
				// compare against noise.
				var height = ModeledPeakHeight(ps7, r.TwoTheta, System.Math.Abs(r.Intensity));

				// sigma may be shorter than n, so k is bounds-checked against sigma as well.
				if (k >= 0 && k < sigma.Length && !double.IsNaN(height) && sigma[k] > 0 && height < removalNSigma * sigma[k])
					unobservable = true;
			}

			// An intensity of 10 with esd 5 gives a ratio of 0.5. Unrefined lines, lines with no
			// esd and zero intensities never count as tiny refinements.
			var tinyRefinement = r.IntensityRefined
				&& r.IntensityEsd is { } esd
				&& r.Intensity != 0
				&& esd / System.Math.Abs(r.Intensity) >= tinyEsdRatio;

			if (checkedPeak || negative || unobservable || tinyRefinement)
				toRemove.Add(r);
		}

		// If every reflection qualifies, nothing is removed at all. A partial set is never chosen
		// instead.
		if (toRemove.Count >= reflections.Count)
			toRemove.Clear();

		return toRemove;
	}

	/// <summary>
	/// Parse a BasicSyn value token: optional <c>@</c>/<c>!</c> prefix, value, optional
	/// <c>{esd}</c> (with <c>*</c> factors in the esd sub-field ignored).
	/// Returns NaN value when the token has no numeric value.
	/// </summary>
	internal static (double Value, double? Esd, bool Refined) ParseValueEsd(string token)
	{
		if (string.IsNullOrEmpty(token))
			return (double.NaN, null, false);

		var index = 0;
		var refined = false;

		// A leading '@' or '!' marks the value as refined, even when the number after it fails to
		// parse.
		if (token[0] == '@' || token[0] == '!')
		{
			refined = true;
			index = 1;
		}

		var braceStart = token.IndexOf('{', index);
		var numberPart = braceStart >= 0 ? token.Substring(index, braceStart - index) : token.Substring(index);

		// InvariantCulture makes '.' the decimal separator regardless of the machine's locale.
		if (!double.TryParse(numberPart, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var value))
			return (double.NaN, null, refined);

		double? esd = null;

		if (braceStart >= 0)
		{
			var braceEnd = token.IndexOf('}', braceStart);
			var inner = braceEnd >= 0 ? token.Substring(braceStart + 1, braceEnd - braceStart - 1) : token.Substring(braceStart + 1);

			// Keep the leading number only; drop any factor sub-field.
			var factorStart = inner.IndexOf('*');
			if (factorStart >= 0)
				inner = inner.Substring(0, factorStart);

			var normalized = new System.Text.StringBuilder();
			// Only numeric characters survive, so "{0.02*2}" becomes 0.02 and stray symbols are
			// dropped.
			foreach (var ch in inner)
				if (char.IsDigit(ch) || ch == '.' || ch == '-' || ch == '+' || ch == 'e' || ch == 'E')
					normalized.Append(ch);

			if (double.TryParse(normalized.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var esdValue))
				esd = esdValue;
		}

		return (value, esd, refined);
	}

	private static int LeadingWhitespaceCount(string sin, int from)
	{
		var count = 0;
		while (from + count < sin.Length && (sin[from + count] == ' ' || sin[from + count] == '\t'))
			count++;
		return count;
	}

	private static int FindBlockEnd(string sin, int lineStart, int nextLineStart)
	{
		var indent = LeadingWhitespaceCount(sin, lineStart);

		var pos = nextLineStart;

		while (pos < sin.Length)
		{
			var nl = sin.IndexOf('\n', pos);
			var lineEnd = nl < 0 ? sin.Length : nl;
			var under = sin.Substring(pos, lineEnd - pos);

			// A blank line, or any line indented no deeper than the peak line, ends the block.
			// Spaces and tabs each count as one column.
			if (under.TrimStart().Length == 0 || LeadingWhitespaceCount(sin, pos) <= indent)
				break;

			pos = nl < 0 ? sin.Length : nl + 1;
		}

		return pos;
	}

	/// <summary>
	/// Per-ReflectionXI-line psVoigt override FWHMs in fitinscription (2θ, FWHM) order:
	/// each tag directly following a <c>ReflectionXI</c> line at deeper indentation.
	/// </summary>
	private static (double TwoTheta, double Fwhm)[] ParsePerReflectionFwhms(string sin)
	{
		var result = new List<(double TwoTheta, double Fwhm)>();
		var pending = false;
		var pendingTt = 0.0;
		var pendingIndent = 0;

		foreach (var raw in sin.Split('\n'))
		{
			var line = StripComment(raw);
			var trimmed = line.TrimStart();
			var indent = line.Length - trimmed.Length;

			if (trimmed.StartsWith("ReflectionXI", StringComparison.Ordinal) && IsWord(trimmed, "ReflectionXI"))
			{
				var tokens = trimmed.Substring("ReflectionXI".Length)
					.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

				if (tokens.Length >= 1)
				{
					var (tt, _, _) = ParseValueEsd(tokens[0]);

					if (!double.IsNaN(tt))
					{
						pendingTt = tt;
						pendingIndent = indent;
						pending = true;
					}
				}
			}
			else if (pending && indent > pendingIndent && trimmed.StartsWith("psVoigt", StringComparison.Ordinal) && IsWord(trimmed, "psVoigt"))
			{
				var tokens = trimmed.Substring("psVoigt".Length)
					.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries);

				if (tokens.Length >= 1)
				{
					var (fwhm, _, _) = ParseValueEsd(tokens[0]);

					// Non-positive or unparsable FWHMs are skipped and leave no pair.
					if (!double.IsNaN(fwhm) && fwhm > 0)
						result.Add((pendingTt, fwhm));
				}

				// Only the first deeper psVoigt after a peak is taken for that peak.
				pending = false;
			}
			else if (pending && indent <= pendingIndent && trimmed.Length > 0)
			{
				// Blank lines keep a peak's scope open; a non-blank line at the same or shallower
				// indent closes it.
				pending = false;
			}
		}

		return result.ToArray();
	}

	/// <summary>
	/// True when the peak block carries <c>Split</c> tags nested below a per-peak
	/// <c>psVoigt</c> tag.
	/// </summary>
	private static bool HasSplitPerReflection(string sin)
	{
		var inBlock = false;
		var afterTag = false;
		var peakIndent = 0;
		var tagIndent = 0;

		foreach (var raw in sin.Split('\n'))
		{
			var line = StripComment(raw);
			var trimmed = line.TrimStart();
			var indent = line.Length - trimmed.Length;

			if (trimmed.StartsWith("ReflectionXI", StringComparison.Ordinal) && IsWord(trimmed, "ReflectionXI"))
			{
				inBlock = true;
				afterTag = false;
				peakIndent = indent;
			}
			else if (inBlock && indent > peakIndent && trimmed.StartsWith("psVoigt", StringComparison.Ordinal) && IsWord(trimmed, "psVoigt"))
			{
				afterTag = true;
				tagIndent = indent;
			}
			else if (afterTag && indent > tagIndent && trimmed.StartsWith("Split", StringComparison.Ordinal) && IsWord(trimmed, "Split"))
			{
				return true;
			}
			else if (inBlock && indent <= peakIndent && trimmed.Length > 0)
			{
				inBlock = false;
				afterTag = false;
			}
		}

		return false;
	}

	/// <summary>
	/// FWHM at a given 2θ by piecewise-linear interpolation over (2θ, FWHM) pairs; clamped
	/// outside their range.
	/// </summary>
	private static double InterpolateFwhm((double TwoTheta, double Fwhm)[] pairs, double twoTheta)
	{
		// 0.1 is a fallback width. AppendReflections only calls this with at least one pair.
		if (pairs.Length == 0)
			return 0.1;

		if (pairs.Length == 1)
			return pairs[0].Fwhm;

		var sorted = pairs.OrderBy(p => p.TwoTheta).ToArray();

		if (twoTheta <= sorted[0].TwoTheta)
			return sorted[0].Fwhm;

		if (twoTheta >= sorted[^1].TwoTheta)
			return sorted[^1].Fwhm;

		for (var i = 0; i < sorted.Length - 1; i++)
		{
			if (twoTheta >= sorted[i].TwoTheta && twoTheta <= sorted[i + 1].TwoTheta)
			{
				// With pairs (20, 0.1) and (40, 0.2), 2θ = 30 gives f = 0.5 and a FWHM of 0.15.
				var f = (twoTheta - sorted[i].TwoTheta) / (sorted[i + 1].TwoTheta - sorted[i].TwoTheta);
				return sorted[i].Fwhm + f * (sorted[i + 1].Fwhm - sorted[i].Fwhm);
			}
		}

		return sorted[^1].Fwhm;
	}

	private static string LeadingWhitespace(string sin, int lineStart)
	{
		var end = lineStart;
		while (end < sin.Length && (sin[end] == ' ' || sin[end] == '\t'))
			end++;

		return sin.Substring(lineStart, end - lineStart);
	}

	private static string StripComment(string line)
	{
		// Everything from the first "//" onward is dropped.
		var comment = line.IndexOf("//", StringComparison.Ordinal);
		return comment < 0 ? line : line.Substring(0, comment);
	}

	private static bool IsWord(string line, string word)
		=> line.Length == word.Length || line[word.Length] == ' ' || line[word.Length] == '\t';
}

/// <summary>
/// Numeric health of one TeLCHaR state (inscription + LSQ measurement), used to veto peak
/// removals whose refit degrades the fit into implausible territory (function-limit problems,
/// negative Uiso, non-positive-definite Uanis, occupancy outside [0, 1]). Counting against the
/// baseline state lets pre-existing problems pass; only new ones veto.
/// </summary>
internal sealed record TelcharStateHealth(
	bool InterpreterError,
	int FunctionLimitProblems,
	int NegativeUiso,
	int NonPositiveDefiniteUanis,
	int OccupancyOutOfRange)
{
	/// <summary>
	/// Clean state: no errors, no problems.
	/// </summary>
	public static readonly TelcharStateHealth Clean = new(false, 0, 0, 0, 0);
}

/// <summary>
/// Pure veto logic of the TeLCHaR peak-net sanitizer: do not trust a removal
/// set that makes the fit numerically implausible.
/// </summary>
internal static class TelcharPlausibilityVeto
{
	/// <summary>
	/// First veto reason found when comparing a removal state against the baseline, or null when
	/// the state is acceptable (no interpreter error and no new problems).
	/// </summary>
	public static string Veto(TelcharStateHealth baseline, TelcharStateHealth state)
	{
		ArgumentNullException.ThrowIfNull(baseline);
		ArgumentNullException.ThrowIfNull(state);

		// An interpreter error vetoes even when the baseline had one too.
		if (state.InterpreterError)
			return "interpreter error";

		// Only increases veto, so a state with fewer problems than the baseline passes. The order
		// of checks decides which reason is reported.
		if (state.FunctionLimitProblems > baseline.FunctionLimitProblems)
			return Describe("new function-limit problem", state.FunctionLimitProblems - baseline.FunctionLimitProblems);

		if (state.NegativeUiso > baseline.NegativeUiso)
			return Describe("new negative Uiso", state.NegativeUiso - baseline.NegativeUiso);

		if (state.NonPositiveDefiniteUanis > baseline.NonPositiveDefiniteUanis)
			return Describe("new non-positive-definite Uanis", state.NonPositiveDefiniteUanis - baseline.NonPositiveDefiniteUanis);

		if (state.OccupancyOutOfRange > baseline.OccupancyOutOfRange)
			return Describe("new occupancy outside [0, 1]", state.OccupancyOutOfRange - baseline.OccupancyOutOfRange);

		return null;
	}

	/// <summary>
	/// Of the candidate states (index → chi² with NaN for rejected candidates), the index with
	/// the lowest chi² whose <see cref="Veto"/> passes, or -1 when every candidate is rejected.
	/// </summary>
	public static int ChooseLowestChi2WithoutVeto(TelcharStateHealth baseline, IReadOnlyList<(double Chi2, TelcharStateHealth Health)> states)
	{
		ArgumentNullException.ThrowIfNull(states);

		var best = -1;

		for (var i = 0; i < states.Count; i++)
		{
			var (chi2, health) = states[i];

			// NaN marks a candidate already rejected. A null health makes Veto throw.
			if (double.IsNaN(chi2) || Veto(baseline, health) != null)
				continue;

			// The strict comparison keeps the earliest index among equal chi² values.
			if (best < 0 || chi2 < states[best].Chi2)
				best = i;
		}

		return best;
	}

	private static string Describe(string what, int count)
		=> count == 1 ? what : FormattableString.Invariant($"{what} ({count})");
}

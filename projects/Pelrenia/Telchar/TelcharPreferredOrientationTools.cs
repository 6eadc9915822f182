namespace Pelrenia.Telchar;

/// <summary>
/// Text tools for <c>POSphericalHarmonic</c>, the keyword that turns a
/// phase's preferred-orientation model on: finding phase blocks, inserting,
/// resizing and removing the child line, reading the required parameter count
/// from validation errors, and scoring how badly each phase is fitted.
/// </summary>
internal static class TelcharPreferredOrientationTools
{
	/// <summary>
	/// Matched case-insensitively in the script text but compared case-sensitively against an
	/// error's object class.
	/// </summary>
	private const string PoKeyword = "POSphericalHarmonic";

	/// <summary>
	/// Every phase block in the document, in document order. A phase block is
	/// a <c>Phase</c> line (<c>Phase "name" (type_number ...</c>) plus the
	/// children indented under it.
	/// </summary>
	public static List<PhaseBlock> EnumeratePhases(string sin)
	{
		var blocks = new List<PhaseBlock>();
		if (string.IsNullOrEmpty(sin)) return blocks;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		// The same separator is used to join on the way out, so the script's line endings survive
		// every edit.
		var lines = sin.Split(newLine);

		for (var i = 0; i < lines.Length; i++)
		{
			var (indent, word) = TelcharTextTools.ReadIndentAndWord(lines[i]);
			// Only the first word counts, case-insensitively, so a phase line is found however
			// deep it is indented.
			if (!word.Equals("Phase", StringComparison.OrdinalIgnoreCase)) continue;

			blocks.Add(new PhaseBlock(i, ExtractQuotedLabel(lines[i]), indent));
		}

		return blocks;
	}

	/// <summary>
	/// Returns <paramref name="sin"/> with <paramref name="childContent"/>
	/// inserted as a line directly under the <c>Phase</c> block whose line is
	/// at <paramref name="phaseLineIndex"/>. The child takes the indentation of
	/// the block's existing first child, falling back to a tab deeper than the
	/// <c>Phase</c> line. Returns <paramref name="sin"/> unchanged when the
	/// index does not name a phase.
	/// </summary>
	public static string InsertPhaseChild(string sin, int phaseLineIndex, string childContent)
	{
		if (string.IsNullOrEmpty(sin)) return sin;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (phaseLineIndex < 0 || phaseLineIndex >= lines.Length) return sin;

		var (phaseIndent, phaseWord) = TelcharTextTools.ReadIndentAndWord(lines[phaseLineIndex]);
		if (!phaseWord.Equals("Phase", StringComparison.OrdinalIgnoreCase)) return sin;

		string? childIndent = null;
		for (var i = phaseLineIndex + 1; i < lines.Length; i++)
		{
			var (indent, word) = TelcharTextTools.ReadIndentAndWord(lines[i]);
			if (word.Length == 0) continue;

			// The first non-blank line at the phase's depth or shallower means the block has no
			// children, so the tab fallback applies.
			if (indent <= phaseIndent) break;

			childIndent = TelcharTextTools.LeadingWhitespace(lines[i]);
			break;
		}

		childIndent ??= TelcharTextTools.LeadingWhitespace(lines[phaseLineIndex]) + "\t";

		// The split array cannot grow, so a list copy takes the insert; the new line becomes the
		// block's first child.
		var output = new List<string>(lines);
		output.Insert(phaseLineIndex + 1, childIndent + childContent);
		return string.Join(newLine, output);
	}

	/// <summary>
	/// True when the phase block whose line index is
	/// <paramref name="phaseLineIndex"/> already carries a
	/// <c>POSphericalHarmonic</c> child.
	/// </summary>
	public static bool HasPOSphericalHarmonic(string sin, int phaseLineIndex)
	{
		if (string.IsNullOrEmpty(sin)) return false;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (!TryGetPhaseIndent(lines, phaseLineIndex, out var phaseIndent)) return false;

		return FindPhaseChildLine(lines, phaseLineIndex, phaseIndent, PoKeyword) >= 0;
	}

	/// <summary>
	/// The 0-based line index of the <c>POSphericalHarmonic</c> child inside
	/// the phase block whose line index is <paramref name="phaseLineIndex"/>,
	/// or -1 when the block carries none.
	/// </summary>
	public static int FindPOSphericalHarmonicLine(string sin, int phaseLineIndex)
	{
		if (string.IsNullOrEmpty(sin)) return -1;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (!TryGetPhaseIndent(lines, phaseLineIndex, out var phaseIndent)) return -1;

		return FindPhaseChildLine(lines, phaseLineIndex, phaseIndent, PoKeyword);
	}

	/// <summary>
	/// Returns <paramref name="sin"/> with the <c>POSphericalHarmonic</c> child
	/// of the phase block whose line index is <paramref name="phaseLineIndex"/>
	/// re-written to carry exactly <paramref name="count"/> coefficients, each
	/// <c>0</c>. The child's indentation and trailing comment are preserved.
	/// Returns <paramref name="sin"/> unchanged when the index does not name a
	/// phase or the block carries no such child.
	/// </summary>
	public static string SetPOSphericalHarmonicParameterCount(
		string sin, int phaseLineIndex, int count)
	{
		// A count below 1 leaves the script unchanged rather than writing a bare keyword.
		if (string.IsNullOrEmpty(sin) || count < 1) return sin;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (!TryGetPhaseIndent(lines, phaseLineIndex, out var phaseIndent)) return sin;

		var childLine = FindPhaseChildLine(lines, phaseLineIndex, phaseIndent, PoKeyword);
		if (childLine < 0) return sin;

		var line = lines[childLine];
		var indent = TelcharTextTools.LeadingWhitespace(line);
		var commentIndex = line.IndexOf("//", StringComparison.Ordinal);
		// Everything between the keyword and the first "//" is dropped; the comment is re-attached
		// after one space.
		var comment = commentIndex >= 0 ? " " + line[commentIndex..].TrimStart() : string.Empty;

		var rebuilt = new System.Text.StringBuilder(indent).Append(PoKeyword);
		for (var i = 0; i < count; i++) rebuilt.Append(" 0");
		rebuilt.Append(comment);

		lines[childLine] = rebuilt.ToString();
		return string.Join(newLine, lines);
	}

	/// <summary>
	/// How many coefficient tokens the <c>POSphericalHarmonic</c> child of the
	/// phase block whose line index is <paramref name="phaseLineIndex"/> holds
	/// right now; 0 when the block carries no such child.
	/// </summary>
	public static int CountPOSphericalHarmonicParameters(string sin, int phaseLineIndex)
	{
		if (string.IsNullOrEmpty(sin)) return 0;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (!TryGetPhaseIndent(lines, phaseLineIndex, out var phaseIndent)) return 0;

		var childLine = FindPhaseChildLine(lines, phaseLineIndex, phaseIndent, PoKeyword);
		if (childLine < 0) return 0;

		var line = lines[childLine];
		var commentIndex = line.IndexOf("//", StringComparison.Ordinal);
		var body = (commentIndex >= 0 ? line[..commentIndex] : line).Trim();

		// Every token after the keyword is counted, whatever it holds; a trailing comment is cut
		// off first.
		var keywordIndex = body.IndexOf(PoKeyword, StringComparison.OrdinalIgnoreCase);
		if (keywordIndex < 0) return 0;

		return body[(keywordIndex + PoKeyword.Length)..]
			.Split([' ', '\t'], StringSplitOptions.RemoveEmptyEntries).Length;
	}

	/// <summary>
	/// Returns <paramref name="sin"/> with <paramref name="count"/> more
	/// coefficients appended to the <c>POSphericalHarmonic</c> child of the
	/// phase block whose line index is <paramref name="phaseLineIndex"/>;
	/// unchanged when the block carries no such child.
	/// </summary>
	public static string AppendPOSphericalHarmonicParameters(
		string sin, int phaseLineIndex, int count)
	{
		if (string.IsNullOrEmpty(sin) || count < 1) return sin;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (!TryGetPhaseIndent(lines, phaseLineIndex, out var phaseIndent)) return sin;

		var childLine = FindPhaseChildLine(lines, phaseLineIndex, phaseIndent, PoKeyword);
		if (childLine < 0) return sin;

		var line = lines[childLine];
		var commentIndex = line.IndexOf("//", StringComparison.Ordinal);
		// Only trailing space is trimmed, so the indentation and the existing coefficients stay as
		// they were.
		var body = (commentIndex >= 0 ? line[..commentIndex] : line).TrimEnd();
		var comment = commentIndex >= 0 ? " " + line[commentIndex..].TrimStart() : string.Empty;

		var rebuilt = new System.Text.StringBuilder(body);
		for (var i = 0; i < count; i++) rebuilt.Append(" 0");
		rebuilt.Append(comment);

		lines[childLine] = rebuilt.ToString();
		return string.Join(newLine, lines);
	}

	/// <summary>
	/// The next coefficient count to try after a simulation failed with
	/// <paramref name="errorsAfterAppend"/>. When the errors name a required
	/// count above <paramref name="currentCount"/>, that count is the next
	/// try; without such a hint the count grows by one. Returns false when the
	/// hint points at a count already tried.
	/// </summary>
	public static bool NextPoParameterCount(
		int currentCount, IReadOnlyList<Error> errorsAfterAppend, out int nextCount)
	{
		// Without a hint the count grows by one, e.g. 4 becomes 5.
		nextCount = currentCount + 1;

		if (TryGetRequiredParameterCount(errorsAfterAppend, out var required))
		{
			// A hint at or below the current count would repeat a try, so the caller is told to
			// stop.
			if (required <= currentCount) return false;

			nextCount = required;
		}

		return true;
	}

	/// <summary>
	/// Returns <paramref name="sin"/> with the <c>POSphericalHarmonic</c> child
	/// of the phase block whose line index is <paramref name="phaseLineIndex"/>
	/// removed together with the lines indented under it; the surrounding
	/// lines are left untouched.
	/// </summary>
	public static string RemovePOSphericalHarmonic(string sin, int phaseLineIndex)
	{
		if (string.IsNullOrEmpty(sin)) return sin;

		var newLine = TelcharTextTools.DetectNewLine(sin);
		var lines = sin.Split(newLine);
		if (!TryGetPhaseIndent(lines, phaseLineIndex, out var phaseIndent)) return sin;

		var childLine = FindPhaseChildLine(lines, phaseLineIndex, phaseIndent, PoKeyword);
		if (childLine < 0) return sin;

		var childIndent = TelcharTextTools.ReadIndentAndWord(lines[childLine]).Indent;

		// Walk past the child's own sub-children, stopping at the first blank
		// line, so the block is removed as one unit.
		var end = childLine + 1;
		while (end < lines.Length)
		{
			var (indent, word) = TelcharTextTools.ReadIndentAndWord(lines[end]);
			if (word.Length == 0 || indent <= childIndent) break;
			end++;
		}

		var output = new List<string>(lines);
		output.RemoveRange(childLine, end - childLine);
		return string.Join(newLine, output);
	}

	/// <summary>
	/// The minimum parameter count a <c>POSphericalHarmonic</c> child must
	/// have, or false when <paramref name="errors"/> carries no such hint. The
	/// count is read from the hint of an error with code 1132 whose object
	/// class is the keyword.
	/// </summary>
	public static bool TryGetRequiredParameterCount(IReadOnlyList<Error>? errors, out int count)
	{
		count = 0;
		if (errors == null) return false;

		foreach (var error in errors)
		{
			// Only the first matching error is used; its hint must be a boxed int of at least 1.
			if (error.Code != 1132) continue;
			if (!string.Equals(error.ObjectClass, PoKeyword, StringComparison.Ordinal)) continue;
			if (error.Hint is not int hint || hint < 1) continue;

			count = hint;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Scores, once per phase, how much intensity the model misses there. For
	/// every diffraction peak the observed-minus-calculated intensity is summed
	/// within ±<paramref name="halfWindow"/> degrees (summing the curve rather
	/// than reading its peak height keeps overlapping phases from trading
	/// credit), giving z = Σ(y-yc)/√Σyc.
	///
	/// A peak counts only when |z| reaches <paramref name="sigmaThreshold"/>
	/// and its miss relative to the modelled intensity reaches
	/// <paramref name="relativeThreshold"/>. A phase's score is the summed |z|
	/// of its counted peaks; phases without any are left out. The returned
	/// misfits are sorted worst first. Empty when fewer than three points are
	/// given.
	/// </summary>
	public static List<PhaseMisfit> ScorePhaseMisfits(
		double[][][][]? reflectionsByExperiment,
		double[] x, double[] y, double[] yc,
		double halfWindow,
		double sigmaThreshold,
		double relativeThreshold)
	{
		var misfits = new List<PhaseMisfit>();
		if (reflectionsByExperiment == null) return misfits;
		if (x == null || y == null || yc == null) return misfits;

		// The shortest of the three arrays sets the range, so unequal lengths never index past any
		// of them.
		var n = System.Math.Min(x.Length, System.Math.Min(y.Length, yc.Length));
		if (n < 3) return misfits;

		var phaseIndex = 0;
		foreach (var experiment in reflectionsByExperiment)
		{
			if (experiment == null) continue;

			for (var p = 0; p < experiment.Length; p++)
			{
				var phase = experiment[p];
				if (phase == null) continue;

				var pooled = 0.0;
				var worstPosition = double.NaN;
				var worstAbs = 0.0;
				var worstSigmaAbsolute = 0.0;
				var sawPositive = false;
				var sawNegative = false;

				foreach (var peak in phase)
				{
					if (peak == null || peak.Length == 0) continue;

					var signed = IntegratedResidual(x, y, yc, n, peak[0], halfWindow);
					// A window with no positive model intensity would divide by zero, so its peak
					// is skipped.
					if (signed.Modelled <= 0) continue;

					// Example: residual 30 over modelled 100 gives z = 30/√100 = 3 and a relative
					// miss of 0.3; both thresholds must be met.
					var signedSigma = signed.Residual / System.Math.Sqrt(signed.Modelled);
					var signedRelative = signed.Residual / signed.Modelled;
					if (System.Math.Abs(signedSigma) < sigmaThreshold) continue;
					if (System.Math.Abs(signedRelative) < relativeThreshold) continue;

					var absolute = System.Math.Abs(signedSigma);
					pooled += absolute;

					// Strictly greater, so ties keep the earlier peak. A phase is kept only when
					// some |z| is above 0, so a returned misfit always has its worst position set.
					if (absolute > worstAbs)
					{
						worstAbs = absolute;
						worstPosition = peak[0];
					}
					if (System.Math.Abs(signedRelative) > worstSigmaAbsolute)
						worstSigmaAbsolute = System.Math.Abs(signedRelative);
					// A relative miss of exactly 0 counts as negative; it can pass the filters
					// only when relativeThreshold is not positive.
					if (signedRelative > 0) sawPositive = true;
					else sawNegative = true;
				}

				// Written as a negation so that a NaN total is dropped too.
				if (!(pooled > 0)) continue;

				misfits.Add(new PhaseMisfit(
					phaseIndex + p,
					pooled,
					worstPosition,
					worstAbs,
					worstSigmaAbsolute,
					sawPositive && sawNegative));
			}

			// Phase indices run on across experiments, so the second experiment's first phase
			// follows the last phase of the first.
			phaseIndex += experiment.Length;
		}

		// Worst first; List.Sort is unstable, so equal scores come back in no fixed order.
		misfits.Sort((a, b) => b.Score.CompareTo(a.Score));
		return misfits;
	}

	private static (double Residual, double Modelled) IntegratedResidual(
		double[] x, double[] y, double[] yc, int n, double position, double halfWindow)
	{
		var lo = LowerBound(x, n, position - halfWindow);
		// Both ends use the same lower bound, so the window is half-open: with position 20 and
		// halfWindow 0.1 it takes 19.9 ≤ x < 20.1.
		var hi = LowerBound(x, n, position + halfWindow);

		var residual = 0.0;
		var modelled = 0.0;
		for (var i = lo; i < hi; i++)
		{
			residual += y[i] - yc[i];
			// Negative model points still add to the residual but not to the modelled total, which
			// keeps √Σyc real.
			if (yc[i] > 0) modelled += yc[i];
		}

		return (residual, modelled);
	}

	/// <summary>
	/// Needs x sorted ascending over its first n entries; returns n when every point lies below
	/// target.
	/// </summary>
	private static int LowerBound(double[] x, int n, double target)
	{
		int lo = 0, hi = n;
		while (lo < hi)
		{
			var mid = (lo + hi) >> 1;
			if (x[mid] < target) lo = mid + 1; else hi = mid;
		}
		return lo;
	}

	private static bool TryGetPhaseIndent(string[] lines, int phaseLineIndex, out int phaseIndent)
	{
		phaseIndent = 0;
		if (phaseLineIndex < 0 || phaseLineIndex >= lines.Length) return false;

		var (indent, word) = TelcharTextTools.ReadIndentAndWord(lines[phaseLineIndex]);
		if (!word.Equals("Phase", StringComparison.OrdinalIgnoreCase)) return false;

		phaseIndent = indent;
		return true;
	}

	/// <summary>
	/// The first line after <paramref name="phaseLineIndex"/>, indented deeper
	/// than the phase line, whose first keyword is <paramref name="keyword"/>;
	/// -1 once a line at the phase's own indentation (or a shallower one)
	/// appears, which ends the block.
	/// </summary>
	private static int FindPhaseChildLine(string[] lines, int phaseLineIndex, int phaseIndent, string keyword)
	{
		for (var i = phaseLineIndex + 1; i < lines.Length; i++)
		{
			var (indent, word) = TelcharTextTools.ReadIndentAndWord(lines[i]);
			if (word.Length == 0) continue;

			if (indent <= phaseIndent) break;

			// Any line deeper than the phase line matches, not just direct children, so a nested
			// line with the keyword can be returned.
			if (word.Equals(keyword, StringComparison.OrdinalIgnoreCase)) return i;
		}

		return -1;
	}

	/// <summary>
	/// Text between the first pair of double quotes in a <c>Phase</c> line;
	/// empty when the line has no quoted label at all.
	/// </summary>
	private static string ExtractQuotedLabel(string line)
	{
		var start = line.IndexOf('"');
		if (start < 0) return string.Empty;

		var end = line.IndexOf('"', start + 1);
		// An opening quote without a closing one yields an empty label.
		return end >= 0 ? line[(start + 1)..end] : string.Empty;
	}
}

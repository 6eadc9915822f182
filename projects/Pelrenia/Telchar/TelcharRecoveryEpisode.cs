/*
 * Records one recovery episode and renders it as text. Nudges are counted per parameter and
 * literal flag, and their first-seen order is kept. Fixed literals and untouched pairs are
 * deduplicated, while indeterminate descriptions are kept as given. Walks, the Marathon flag, the
 * end χ² and the resolved flag are set by separate calls, and Describe reads all of them at once.
 */
using System.Globalization;
using System.Text;

namespace Pelrenia.Telchar;

/// <summary>
/// What the function-limit recovery did during one Walk: which parameters it
/// nudged and how often, which it fixed as literals, which it left alone, and
/// how χ² moved.
/// </summary>
internal sealed class TelcharRecoveryEpisode
{
	/// <summary>
	/// Gives the report order. Each key enters once, on its first nudge, and Describe looks up its
	/// count in nudgeCount.
	/// </summary>
	private readonly List<(string Parameter, bool IsLiteral)> nudgeOrder = new();
	/// <summary>
	/// The same parameter nudged both as a literal and as a refinable is counted under two keys and
	/// reported as two clauses.
	/// </summary>
	private readonly Dictionary<(string Parameter, bool IsLiteral), int> nudgeCount = new();
	private readonly List<string> fixedAsLiteral = new();
	private readonly List<string> indeterminate = new();
	private readonly List<(string Parameter, string Reason)> untouched = new();
	private readonly double chi2Start;

	public TelcharRecoveryEpisode(double chi2Start) => this.chi2Start = chi2Start;

	public int Walks { get; private set; }
	public bool FinalMarathon { get; private set; }
	public double Chi2End { get; private set; } = double.NaN;
	public bool Resolved { get; private set; }

	/// <summary>
	/// Walks, the χ² values and the flags do not count as actions.
	/// </summary>
	public bool HasActions =>
		nudgeOrder.Count > 0 || fixedAsLiteral.Count > 0 || indeterminate.Count > 0 || untouched.Count > 0;

	public void AddNudge(string parameter, bool isLiteral)
	{
		var key = (parameter, isLiteral);
		// A repeat nudge only raises the count, so the parameter keeps the position of its first
		// nudge.
		if (nudgeCount.TryGetValue(key, out var count))
			nudgeCount[key] = count + 1;
		else
		{
			nudgeCount[key] = 1;
			nudgeOrder.Add(key);
		}
	}

	public void AddFixed(IEnumerable<string> parameters)
	{
		foreach (var parameter in parameters)
			if (!fixedAsLiteral.Contains(parameter)) fixedAsLiteral.Add(parameter);
	}

	public void AddIndeterminate(string description) => indeterminate.Add(description);

	public void AddUntouched(string parameter, string reason)
	{
		if (!untouched.Contains((parameter, reason))) untouched.Add((parameter, reason));
	}

	/// <summary>
	/// Adds to the running total, so several calls accumulate.
	/// </summary>
	public void AddWalks(int count) => Walks += count;

	public void SetChi2End(double chi2) => Chi2End = chi2;

	public void MarkFinalMarathon() => FinalMarathon = true;

	public void MarkResolved() => Resolved = true;

	/// <summary>
	/// The episode as one clause chain, e.g. "function-limit recovery
	/// (2 Walk(s), χ² 12.5 → 3.1): nudged a ×2, kept it refinable; left x
	/// untouched: ...; resolved".
	/// </summary>
	public string Describe()
	{
		var parts = new List<string>();

		foreach (var (parameter, isLiteral) in nudgeOrder)
		{
			var count = nudgeCount[(parameter, isLiteral)];
			// The suffix is added only for repeats, so a count of 3 gives " ×3" and a count of 1
			// gives nothing.
			var times = count > 1 ? string.Create(CultureInfo.InvariantCulture, $" ×{count}") : string.Empty;
			parts.Add(isLiteral
				? $"adjusted the literal value of {parameter}{times}"
				: $"nudged {parameter}{times}, kept it refinable");
		}

		if (fixedAsLiteral.Count > 0)
			parts.Add($"fixed as literal(s): {string.Join("; ", fixedAsLiteral)}");

		foreach (var item in indeterminate) parts.Add(item);

		foreach (var (parameter, reason) in untouched)
			parts.Add($"left {parameter} untouched: {reason}");

		var builder = new StringBuilder();
		// With 2 Walks, χ² 12.5 and 3.1, this prints "(2 Walk(s), χ² 12.5 → 3.1): ". If SetChi2End
		// was never called, the end value prints as NaN.
		builder.Append(CultureInfo.InvariantCulture,
			$"function-limit recovery ({Walks} Walk(s){(FinalMarathon ? " and a Marathon" : string.Empty)}, χ² {chi2Start:0.###} → {Chi2End:0.###}): ");
		builder.Append(string.Join("; ", parts));
		builder.Append(Resolved ? "; resolved" : "; the problem persisted");
		return builder.ToString();
	}
}

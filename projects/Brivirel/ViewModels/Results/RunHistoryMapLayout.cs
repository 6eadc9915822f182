namespace Brivirel.ViewModels.Results;

using System;
using System.Collections.Generic;
using System.Linq;
using global::Pelrenia.Runs;

/// <summary>
/// Turns the run log (<see cref="RunHistoryEntry"/> entries, in execution order) into the geometry of the run history map
/// without touching UI code. Consecutive mode-S runs on unchanged data collapse into one point unless their segment
/// is expanded; alternatives fork into their own lanes, and in the quality map the vertical axis is the log of Chi².
/// </summary>
internal static class RunHistoryMapLayout
{
	/// <summary>Builds the map for a loaded log. <paramref name="head"/> is the currently displayed data revision.</summary>
	public static RunHistoryMap Build(IReadOnlyList<RunHistoryEntry> runs, int? head, RunHistoryMapOptions? options = null)
	{
		System.ArgumentNullException.ThrowIfNull(runs);
		options ??= new RunHistoryMapOptions(RunHistoryMapMode.QualityMap, false, null);
		if (runs.Count == 0)
			return RunHistoryMap.Empty;

		// 1. log parent links (parent precedes child in execution order, so this is a forest; orphans and self-references become roots)
		Dictionary<int, RunHistoryEntry> byNumber = new();
		foreach (RunHistoryEntry r in runs)
			byNumber[r.Number] = r;
		List<RunHistoryEntry> ordered = byNumber.Values.OrderBy(r => r.Number).ToList();
		int? headRun = head is { } h && byNumber.ContainsKey(h) ? h : null;

		Dictionary<int, List<int>> runChildren = ordered.ToDictionary(r => r.Number, _ => new List<int>());
		foreach (RunHistoryEntry r in ordered)
		{
			if (LogParent(r) is { } parent)
				runChildren[parent].Add(r.Number);
		}

		// 2. collapse consecutive mode-S runs with identical data into one point; an edit summary, a pin,
		//    a warning, or the current head keeps its node.
		IReadOnlySet<int> expanded = options.ExpandedSegments ?? new HashSet<int>();
		Dictionary<int, int> pointOfRun = new();
		SortedDictionary<int, List<int>> pointRuns = new(); // first run number → the runs behind the point
		foreach (RunHistoryEntry start in ordered)
		{
			// Runs already absorbed into an earlier segment are skipped. Without this check they
			// would appear twice.
			if (pointOfRun.ContainsKey(start.Number))
				continue;
			List<int> run_numbers = [start.Number];
			if (Mergeable(start))
				for (RunHistoryEntry current = start; runChildren[current.Number].Count == 1;)
				{
					RunHistoryEntry next = byNumber[runChildren[current.Number][0]];
					if (!Mergeable(next) || !SameData(current, next))
						break;
					run_numbers.Add(next.Number);
					current = next;
				}
			// Expanded segments are keyed by their first run number. An expanded segment or a lone
			// run gives one point per run.
			if (run_numbers.Count >= 2 && !expanded.Contains(run_numbers[0])) // per-segment toggle
			{
				pointRuns[run_numbers[0]] = run_numbers; // the whole segment becomes one point
				foreach (int r in run_numbers)
					pointOfRun[r] = run_numbers[0];
			}
			else
				foreach (int r in run_numbers)
				{
					pointRuns[r] = [ r ];
					pointOfRun[r] = r;
				}
		}

		// 3. point forest (rep run of a merge group is its first member)
		Dictionary<int, List<int>> pointChildren = pointRuns.Keys.ToDictionary(k => k, _ => new List<int>());
		List<int> roots = [];
		foreach (int key in pointRuns.Keys)
		{
			if (RepParent(key) is { } parent)
				pointChildren[parent].Add(key);
			else
				roots.Add(key);
		}

		// 4. layout: the current path takes lane 0; a first child continues its parent's branch (and, off the
		//    current path, its parent's lane), every other child starts a new branch on a new lane.
		HashSet<int> currentPath = [];
		if (headRun is { } head2)
		{
			// The walk goes from the head's point up to a root. Because every parent number is
			// smaller, it always terminates.
			for (int? p = pointOfRun[head2]; p is { } pp; p = RepParent(pp))
				currentPath.Add(pp);
		}

		Dictionary<int, int> depthOf = new();
		Dictionary<int, double> usedSlots = new(); // horizontal offset taken so far along the branch
		Dictionary<int, int> branchOf = new();
		Dictionary<int, int> lane = new();
		int nextLane = currentPath.Count > 0 ? 1 : 0;
		// Keys ascend by run number and a parent always has a smaller number, so the parent's
		// depth, slots, branch and lane already exist when a child is reached.
		foreach (int key in pointRuns.Keys)
		{
			int? parent = RepParent(key);
			bool firstChild = IsRoot(key);
			depthOf[key] = parent is { } pp0 ? depthOf[pp0] + 1 : 0;
			double used = parent is { } pp1 ? usedSlots[pp1] : 0;
			List<int> siblings = parent is { } pp2 ? pointChildren[pp2] : roots;
			int index = firstChild ? 0 : siblings.IndexOf(key);
			// Width 28.8 is shared among the siblings after the first, each step capped at 12.
			// Example: 4 siblings and 0 used give min(12, 28.8/3) = 9.6, so offsets are 0, 9.6,
			// 19.2, 28.8.
			double extent = siblings.Count > 1 ? Math.Min(12.0, Math.Max(0.0, (28.8 - used)) / (siblings.Count - 1)) : 0;
			// A first child inherits its parent's offset unchanged. Later siblings add
			// index·extent, never beyond 28.8 in total.
			usedSlots[key] = firstChild ? used : Math.Min(used + index * extent, 28.8);
			branchOf[key] = parent is { } pp4 && firstChild ? branchOf[pp4] : key;
			// The current path always takes lane 0. A first child off the path stays on its
			// parent's lane. Every other point opens the next free lane, and lanes start at 1 when
			// lane 0 is reserved.
			lane[key] = currentPath.Contains(key) ? 0 :
				parent is { } pp3 && !currentPath.Contains(pp3) && firstChild
					? lane[pp3]
					: nextLane++;
		}

		// 5. geometry. In the tree mode each lane is a row. In the quality map a node's y follows log10 of
		//    its Chi²; points without a usable Chi² go on a note line above the axis, and the axis collapses
		//    onto its middle when all points share one value.
		List<double> logs = pointRuns.Keys.Where(HasChi2).Select(k => Math.Log10(Last(k).Chi2!.Value)).ToList();
		bool hasNotes = pointRuns.Keys.Any(k => !HasChi2(k));
		int laneCount = lane.Values.Max() + 1;
		double? noteY = null;
		List<RunHistoryMapTick> ticks = [];
		double top, bottom;
		Func<int, double> yOfPoint;
		if (options.Mode == RunHistoryMapMode.Tree)
		{
			top = 24;
			bottom = 24 + (laneCount * 56);
			yOfPoint = key => 24 + (lane[key] * 56) + 28;
		}
		else
		{
			top = 24 + (hasNotes ? 40 : 0);
			bottom = top + 240;
			// Points without a finite positive Chi² are drawn 20 units above the axis top, inside
			// the 40 units of extra headroom.
			if (hasNotes) noteY = top - 20; // above the axis
			double lo = logs.Count > 0 ? logs.Min() : 0, hi = logs.Count > 0 ? logs.Max() : 0;
			// Small Chi² values sit at the bottom. Example: lo=0, hi=2 puts log 1 at bottom−120.
			// When all values are equal, every point sits mid-axis.
			double yOfLog(double log) => hi > lo ? bottom - ((log - lo) / (hi - lo) * 240) : (top + bottom) / 2;
			if (logs.Count > 0)
				ticks = BuildChi2Ticks(lo, hi, yOfLog);
			// noteY is non-null here because any point lacking Chi² also sets hasNotes.
			yOfPoint = key => HasChi2(key) ? yOfLog(Math.Log10(Last(key).Chi2!.Value)) : noteY!.Value;
		}

		List<RunHistoryMapPoint> points = new(pointRuns.Count);
		Dictionary<int, RunHistoryMapPoint> pointByRep = new();
		foreach ((int key, List<int> chain) in pointRuns)
		{
			RunHistoryEntry rep = Last(key);
			int? parent = RepParent(key);
			int depth = depthOf[key];
			double x = 64 + (depth * 64) + usedSlots[key];
			double y = yOfPoint(key);
			int nodeLane = lane[key];
			int branch = branchOf[key];
			RunHistoryShape shape = chain.Count > 1 ? RunHistoryShape.SmallCircle : ShapeOf(rep.Mode);
			bool externalData = !string.Equals(rep.Origin, "gui", StringComparison.OrdinalIgnoreCase);
			bool hasNote = !string.IsNullOrWhiteSpace(rep.Pin);
			bool hasWarning = rep.Warnings.Count > 0;
			bool isHead = headRun is { } hh && chain.Contains(hh);
			RunHistoryMapPoint point = new(key, chain, parent, depth, x, y, nodeLane, branch,
				shape, externalData, hasNote, hasWarning, isHead, currentPath.Contains(key), HasChi2(key), rep);
			points.Add(point);
			pointByRep[key] = point;
		}

		// 6. links and cut ticks (a link whose data fingerprint changes gets a cut halfway)
		List<RunHistoryMapLink> links = [];
		List<RunHistoryMapCut> cuts = [];
		foreach (RunHistoryMapPoint point in points)
		{
			if (point.ParentNumber is { } parent)
			{
				RunHistoryMapPoint parentPoint = pointByRep[parent];
				string? parentFile = Fingerprint(Last(parent));
				// The link compares the parent point's last run with the child point's first run,
				// which are the two runs actually adjacent in the log.
				string? childFile = Fingerprint(First(point.Number));
				bool edited = parentFile is not null && childFile is not null && !string.Equals(parentFile, childFile, StringComparison.Ordinal);
				// An edit is flagged only when both fingerprints exist and differ. A change from
				// results to no results, or the reverse, is flagged as measured instead.
				bool measured = parentFile is null != (childFile is null); // one side has fit results, the other does not
				string? summary = First(point.Number).EditSummary;
				bool onPath = parentPoint.OnCurrentPath && point.OnCurrentPath;
				links.Add(new RunHistoryMapLink(parent, point.Number, parentPoint.X, parentPoint.Y, point.X, point.Y, point.BranchKey,
					string.IsNullOrWhiteSpace(summary) ? null : summary.Trim(), onPath, edited, measured));
				if (edited)
					cuts.Add(new RunHistoryMapCut((parentPoint.X + point.X) / 2, parent, point.Number, onPath));
			}
		}

		// 7. branch labels, stable path palette (the first branch keeps the first colour)
		List<RunHistoryMapBranch> branches = [];
		int palette = 0;
		// Only points that start their own branch get a label. The palette index follows ascending
		// run number and cycles through 8 colours.
		foreach (int key in pointRuns.Keys.Where(k => branchOf[k] == k))
		{
			RunHistoryEntry first = First(key);
			string name = !string.IsNullOrWhiteSpace(first.BranchName)
				? first.BranchName.Trim()
				: !string.IsNullOrWhiteSpace(first.EditSummary)
					? first.EditSummary.Trim()
					: LogParent(first) is { } fromRun
						? $"Branch from run {fromRun}"
						: "Main branch";
			bool onPath = points.Any(p => p.BranchKey == key && p.OnCurrentPath);
			branches.Add(new RunHistoryMapBranch(key, name, palette++ % 8, lane[key], onPath));
		}

		// 8. filter: current path only; geometry is unchanged
		double width = points.Max(p => p.X) + 48;
		double height = bottom + 32;
		if (options.CurrentPathOnly)
		{
			points = points.Where(p => p.OnCurrentPath).ToList();
			links = links.Where(l => l.OnCurrentPath).ToList();
			cuts = cuts.Where(c => c.OnCurrentPath).ToList();
			branches = branches.Where(b => b.OnCurrentPath).ToList();
		}

		return new RunHistoryMap(points, links, branches, cuts, ticks, width, height, noteY, top, bottom, laneCount);

		// helpers over the script set
		bool HasChi2(int key)
		{
			double? c = Last(key).Chi2;
			return c is { } v && double.IsFinite(v) && v > 0;
		}

		RunHistoryEntry Last(int key) => byNumber[pointRuns[key][^1]];
		RunHistoryEntry First(int key) => byNumber[pointRuns[key][0]];
		// Parents are mapped through pointOfRun, so a child of any run inside a merged segment
		// attaches to that segment's point.
		int? RepParent(int key) => LogParent(First(key)) is { } parent ? pointOfRun[parent] : null;
		// A point counts as a first child when it is the earliest entry among its siblings.
		// Siblings were added in ascending key order.
		bool IsRoot(int key) => RepParent(key) is null ? roots[0] == key : pointChildren[RepParent(key)!.Value][0] == key;

		int? LogParent(RunHistoryEntry r) =>
			r.ParentNumber is { } parent && parent < r.Number && byNumber.ContainsKey(parent) ? parent : null;

		bool Mergeable(RunHistoryEntry r) =>
			// an edit summary marks a mutation point, a pin or a warning marks a milestone
			r.Mode == 'S' && string.IsNullOrWhiteSpace(r.EditSummary) && r.Number != headRun
			&& string.IsNullOrWhiteSpace(r.Pin) && r.Warnings.Count == 0 && runChildren[r.Number].Count <= 1;
	}

	/// <summary>
	/// Point of the map a navigation button jumps to: the parent point, the child with the smallest run number,
	/// or the neighbouring point at the same depth above/below. Null when the point has no such neighbour
	/// (or is not on the map).
	/// </summary>
	public static int? Neighbor(RunHistoryMap map, int run, RunHistoryMove move)
	{
		System.ArgumentNullException.ThrowIfNull(map);
		// A run inside a collapsed segment resolves to that segment's point.
		RunHistoryMapPoint? point = map.Points.FirstOrDefault(p => p.Runs.Contains(run));
		if (point is null)
			return null;

		switch (move)
		{
			case RunHistoryMove.Parent:
				// The parent may be filtered out by the path-only view, and then no jump happens.
				return point.ParentNumber is { } parent && map.Points.Any(p => p.Number == parent) ? parent : null;
			case RunHistoryMove.FirstChild:
				return map.Points.Where(p => p.ParentNumber == point.Number).Select(p => (int?)p.Number).Min();
		}

		// Up/Down move among the points of the same depth, ordered by y; ties broken by x then number.
		List<RunHistoryMapPoint> ordered = map.Points.Where(p => p.Depth == point.Depth).OrderBy(p => p.Y).ThenBy(p => p.X).ThenBy(p => p.Number).ToList();
		int index = ordered.IndexOf(point);
		int targetIndex = move == RunHistoryMove.Up ? index - 1 : index + 1;
		return targetIndex >= 0 && targetIndex < ordered.Count ? ordered[targetIndex].Number : null;
	}

	// the shape legend, by run mode
	private static RunHistoryShape ShapeOf(char mode) => mode switch
	{
		'I' or 'S' => RunHistoryShape.SmallCircle,
		'M' => RunHistoryShape.Diamond,
		'T' => RunHistoryShape.Square,
		_ => RunHistoryShape.Circle,
	};

	// fit-result fingerprint of an entry, null when the run carries no results
	private static string? Fingerprint(RunHistoryEntry entry) => entry.Summary?.DataFingerprint is { Length: > 0 } fingerprint ? fingerprint : null;

	// same data means the same data fingerprint
	private static bool SameData(RunHistoryEntry a, RunHistoryEntry b) =>
		string.Equals(Fingerprint(a), Fingerprint(b), StringComparison.Ordinal);

	// decade bands (1,2,5)·10^k across the graph; when the range is too narrow for bands, the two ends.
	private static List<RunHistoryMapTick> BuildChi2Ticks(double lo, double hi, Func<double, double> yOfLog)
	{
		List<RunHistoryMapTick> ticks = [];
		// Example: lo=0.3, hi=1.1 lets through only 2, 5 and 10, since 1 and 20 fall outside the
		// range.
		for (int decade = (int)Math.Floor(lo); decade <= (int)Math.Ceiling(hi); decade++)
			foreach (double band in (ReadOnlySpan<double>)[1, 2, 5])
			{
				double value = band * Math.Pow(10, decade);
				double log = Math.Log10(value);
				// The 1e-9 tolerance keeps exact decade ends such as log10(100) despite rounding.
				if (log >= lo - 1e-9 && log <= hi + 1e-9)
					ticks.Add(new RunHistoryMapTick(yOfLog(log), value));
			}
		// With fewer than two bands, the ends are used instead, and only one tick appears when lo
		// equals hi.
		if (ticks.Count < 2)
		{
			ticks.Clear();
			ticks.Add(new RunHistoryMapTick(yOfLog(lo), Math.Pow(10, lo)));
			if (hi > lo)
				ticks.Add(new RunHistoryMapTick(yOfLog(hi), Math.Pow(10, hi)));
		}
		return ticks;
	}
}

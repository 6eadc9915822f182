using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ReactiveUI;
using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using BaseLibrary;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// The Reflection conditions page: the h k l a reflection occupies is allowed or
/// absent, and which report condition decides.
/// </summary>
public sealed partial class ReflectionConditionsPageViewModel : SymmetryPageViewModel
{
	/// <summary>The ceiling the reflection list opens on, in degrees two-theta.</summary>
	public const double DefaultTwoThetaMax = 90.0;

	/// <summary>How long the table is left alone between two keystrokes of the limit.</summary>
	internal static readonly TimeSpan ListDelay = TimeSpan.FromMilliseconds(600);

	private readonly ISpaceGroupExplorer explorer;
	private readonly CrystallographyEngineGate gate;
	private readonly IUIThreadServices ui;
	private readonly Subject<Exception> faults = new();

	private int checkGeneration;
	private int listGeneration;

	public ReflectionConditionsPageViewModel(ISpaceGroupExplorer? explorer, CrystallographyEngineGate gate,
		IUIThreadServices ui, System.Reactive.Concurrency.IScheduler? scheduler = null, EvroMex.ICopyTextClipboard? clipboard = null)
		: base(clipboard)
	{
		ArgumentNullException.ThrowIfNull(gate);
		ArgumentNullException.ThrowIfNull(ui);
		this.explorer = explorer;
		this.gate = gate;
		this.ui = ui;
		General = [];
		Special = [];
		Reflections = [];
		CheckText = string.Empty;
		ListText = NeedsStructureText;
		Radiations = RadiationOption.All;
		SelectedRadiation = RadiationOption.Default;
		TwoThetaMax = DefaultTwoThetaMax;
		// Listing by hand needs a structure shown (not a query) and an explorer.
		ListCommand = ReactiveCommand.CreateFromTask(() => StartList(),
			this.WhenAnyValue(x => x.HasData, x => x.IsQuery, (hasData, query) => hasData && !query && explorer is not null));
		// Each typed index marks the reflection again once a snapshot is shown.
		this.WhenAnyValue(x => x.H, x => x.K, x => x.L, (h, k, l) => (h, k, l)).Skip(1).Where(_ => HasData)
			.Subscribe(_ => StartCheck());
		// The limit and the radiation list the table again once they have been quiet for ListDelay.
		this.WhenAnyValue(x => x.TwoThetaMax, x => x.SelectedRadiation, (max, radiation) => (max, radiation)).Skip(1).Where(_ => HasData)
			.Throttle(ListDelay, scheduler ?? System.Reactive.Concurrency.Scheduler.Default)
			.Subscribe(_ => StartList());
	}

	/// <summary>Space-group-wide conditions, with their origins.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private IReadOnlyList<ConditionRow> general;

	/// <summary>Conditions valid only at a special Wyckoff position.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private IReadOnlyList<ConditionRow> special;

	/// <summary>Index h of the reflection to check.</summary>
	[Reactive]
	private int h;

	/// <summary>Index k of the reflection to check.</summary>
	[Reactive]
	private int k;

	/// <summary>Index l of the reflection to check.</summary>
	[Reactive]
	private int l;

	/// <summary>What the reflection is.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private string checkText;

	/// <summary>The mark of the checked reflection; null before the first check.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private ReflectionStatus? checkStatus;

	/// <summary>The radiation of the reflection list.</summary>
	public IReadOnlyList<RadiationOption> Radiations { get; }

	/// <summary>The radiation used to list the reflections.</summary>
	[Reactive]
	private RadiationOption selectedRadiation;

	/// <summary>Largest two-theta the list is computed to, in degrees.</summary>
	[Reactive]
	private double twoThetaMax;

	/// <summary>The reflections of the cell up to the maximum two-theta.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private IReadOnlyList<ReflectionListRow> reflections;

	/// <summary>What the list says: how many reflections, or why there is none.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private string listText;

	/// <summary>True while the engine lists the reflections of a cell.</summary>
	[Reactive(SetModifier = AccessModifier.Private)]
	private bool isListing;

	/// <summary>Click: list the reflections by hand.</summary>
	public ReactiveCommand<Unit, Unit> ListCommand { get; }

	internal Task CheckTask { get; private set; }

	internal Task ListTask { get; private set; }

	protected override void OnShow(CrystallographySymmetrySnapshot snapshot)
	{
		List<ConditionRow> general = [];
		general.AddRange(snapshot.Report.GeneralConditions.Select(c => Row("General", c)));
		General = general.AsReadOnly();

		List<ConditionRow> special = [];
		special.AddRange(snapshot.Report.Positions.SelectMany(p =>
		{
			// A site belongs to a Wyckoff position only when both letter and multiplicity match;
			// the labels are added to the scope only when at least one site sits there, e.g. "4a
			// (Fe1, Fe2)".
			List<string> labels = [.. snapshot.Sites.Where(s => s.Letter == p.Letter && s.Multiplicity == p.Multiplicity).Select(s => s.Label)];
			string scope = $"{SymmetryTable.I(p.Multiplicity)}{p.Letter}"
				+ (labels.Count > 0 ? " (" + string.Join(", ", labels) + ")" : string.Empty);
			return p.SpecialConditions.Select(c => Row(scope, c));
		}));
		Special = special.AsReadOnly();

		StartCheck();
		if (snapshot.IsQuery)
		{
			// Taking a list ticket here outdates any list still running for an earlier cell, so
			// its result cannot land on a query that has no structure.
			Interlocked.Increment(ref listGeneration);
			IsListing = false;
			Reflections = [];
			ListText = NeedsStructureText;
		}
		else
		{
			StartList();
		}
	}

	internal override string TableText() =>
		SymmetryTable.Build(
			Array.AsReadOnly<string>(["h", "k", "l", "d (Å)", "2θ (°)", "Multiplicity", "|F|²", "Mark", "Reason"]),
			Reflections.Select<ReflectionListRow, IReadOnlyList<string>>(r => Array.AsReadOnly<string>(
				[.. r.Hkl.Split(' '), r.D, r.TwoTheta, r.Multiplicity, r.F2, r.Mark, r.Reason])));

	private static ConditionRow Row(string scope, ReflectionConditionReport c) =>
		new(scope, c.ReflectionClass, c.Condition, string.Join("; ", c.Origins));

	/// <summary>
	/// Marks the reflection being typed. Each edit takes the next ticket and waits the
	/// gate with it, so a question the engine has since outdated is passed over before
	/// it costs an exploration.
	/// </summary>
	private void StartCheck()
	{
		CrystallographySymmetrySnapshot snapshot = Snapshot;
		if (snapshot is null || explorer is null)
		{
			return;
		}
		int ticket = Interlocked.Increment(ref checkGeneration);
		// The indices are copied now so the check answers the reflection typed at this moment, not
		// whatever the fields hold when the gate runs it.
		int h = H, k = K, l = L;
		CheckTask = CheckAsync(ticket, snapshot, h, k, l);
	}

	private async Task CheckAsync(int ticket, CrystallographySymmetrySnapshot snapshot, int h, int k, int l)
	{
		try
		{
			(bool ran, ReflectionCheck? check) = await gate.RunAsync(
				() => ticket == Volatile.Read(ref checkGeneration),
				() => explorer.Check(snapshot.SpaceGroupIndex, h, k, l, snapshot.Sites)).ConfigureAwait(false);
			// Not run or no answer leaves the last mark standing rather than blanking it.
			if (!ran || check is null)
			{
				return;
			}
			await ui.RunOnUIThreadAsync(() =>
			{
				// The ticket is read again on the UI thread because the user may have typed
				// another index while the engine ran; only the newest answer reaches the page.
				if (ticket != Volatile.Read(ref checkGeneration))
				{
					return;
				}
				CheckStatus = check.Status;
				// (0 0 0) is answered with its own text whatever the engine's status says.
				CheckText = h == 0 && k == 0 && l == 0
					? "(0 0 0) is the origin of reciprocal space, not a reflection."
					: check.Status == ReflectionStatus.Allowed
						? $"({h} {k} {l}): {ReflectionMarks.Text(check.Status)} by the space group and the occupied sites. "
							+ "The F² column of the list shows whether the atoms cancel it (zero by structure)."
						: $"({h} {k} {l}): {ReflectionMarks.Text(check.Status)}. {Capitalize(check.Reason)}.";
			}).ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			// Faults go to the Faults stream instead of escaping the fire-and-forget task.
			faults.OnNext(ex);
		}
	}

	/// <summary>
	/// Lists the reflections of the cell. Each request takes the next ticket, so an
	/// older request is passed over once a newer one exists.
	/// </summary>
	private Task StartList()
	{
		CrystallographySymmetrySnapshot snapshot = Snapshot;
		// A query snapshot has no cell to list, so no ticket is taken and the current list stays.
		if (snapshot is null || explorer is null || snapshot.IsQuery)
		{
			return Task.CompletedTask;
		}
		int ticket = Interlocked.Increment(ref listGeneration);
		ReflectionRange range = new()
		{
			TwoThetaMax = TwoThetaMax,
			Lambda = (SelectedRadiation ?? RadiationOption.Default).Lambda,
		};
		ListTask = ListAsync(ticket, snapshot.CellText, range);
		return ListTask;
	}

	private async Task ListAsync(int ticket, string cellText, ReflectionRange range)
	{
		ReflectionTable? table = null;
		string? failure = null;
		try
		{
			await ui.RunOnUIThreadAsync(() =>
			{
				// Set the busy flag only if this request is still the newest; otherwise a stale
				// request would show busy with nothing left to clear it.
				if (ticket == Volatile.Read(ref listGeneration))
				{
					IsListing = true;
				}
			}).ConfigureAwait(false);
			(bool ran, ReflectionTable? result) = await gate.RunAsync(
				() => ticket == Volatile.Read(ref listGeneration),
				() => explorer.ListReflections(cellText, range)).ConfigureAwait(false);
			// A gate that skipped the run means a newer request already holds the ticket and will
			// update the page itself, so nothing is shown here.
			if (!ran)
			{
				return;
			}
			table = result;
		}
		catch (Exception ex)
		{
			faults.OnNext(ex);
			// A thrown engine fault leaves table null, so ShowList shows this text in place of the
			// engine's diagnostics.
			failure = "The reflections could not be listed. The engine stopped while reading the cell. "
				+ "Check the cell text; the list is read again when the cell changes.";
		}

		await ui.RunOnUIThreadAsync(() =>
		{
			// Only the latest list request may clear IsListing and fill the table; an older
			// request that finishes late must not overwrite a newer table or stop the busy flag
			// while the newer one still runs.
			if (ticket != Volatile.Read(ref listGeneration))
			{
				return;
			}
			IsListing = false;
			ShowList(table, failure);
		}).ConfigureAwait(false);
	}

	private void ShowList(ReflectionTable? table, string? failure)
	{
		if (table is null || !table.Success)
		{
			Reflections = [];
			// When the engine reports failure without throwing, its diagnostic messages are joined
			// into the text; with a null table the join is empty.
			ListText = failure ?? "The reflections could not be listed. "
				+ string.Join(" ", table?.Diagnostics.Select(d => d.Message) ?? []) + " "
				+ "Fix the cell text; the list is read again when the cell changes.";
			return;
		}
		List<ReflectionListRow> rows = [];
		rows.AddRange(table.Rows.Select(r => new ReflectionListRow(
			$"{r.H} {r.K} {r.L}",
			SymmetryTable.F(r.D, 5),
			SymmetryTable.F(r.TwoTheta, 3),
			SymmetryTable.I(r.Multiplicity),
			SymmetryTable.F(r.F2, 2),
			r.Status,
			r.Reason)));
		Reflections = rows.AsReadOnly();

		// The counts are taken over the shown rows, so the summary always matches the table.
		int absences = Reflections.Count(r => r.IsSystematicAbsence);
		int zeros = Reflections.Count(r => r.IsZeroByStructure);
		// An empty successful list is told apart from a failure and names the two settings that
		// widen the range.
		ListText = Reflections.Count == 0
			? "No reflection up to 2θ = " + SymmetryTable.F(TwoThetaMax, 1)
				+ "°. Raise the maximum 2θ or choose a shorter wavelength."
			: $"{Count(Reflections.Count, "reflection", null)} up to d = {SymmetryTable.F(table.DMin, 4)} Å: "
				+ $"{Count(absences, "systematic absence", "systematic absences")}, {SymmetryTable.I(zeros)} zero by structure.";
	}

	/// <summary>
	/// Without a plural form "s" is appended, so 1 gives "1 reflection" and 3 gives "3
	/// reflections"; n uses group separators, e.g. "1,204".
	/// </summary>
	private static string Count(int n, string one, string? many = null) =>
		$"{n.ToString("N0", CultureInfo.InvariantCulture)} {(n == 1 ? one : many ?? one + "s")}";

	/// <summary>
	/// An empty reason is returned unchanged, since indexing its first character would throw.
	/// </summary>
	private static string Capitalize(string text) =>
		text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

	/// <inheritdoc/>
	public override IObservable<Exception> Faults =>
		base.Faults.Merge(ListCommand.ThrownExceptions).Merge(faults);
}

/*
 * Backs a properties panel for one library entry, where the user edits its title and description
 * and briefly sees a saved indicator. The constructor computes the read-only display texts once,
 * then wires three Rx pipelines. One renames the entry after throttled user title edits, one
 * copies outside title changes back into the field, and one writes throttled description changes
 * with WriteProperty. Both save paths call MarkSaved, and IsClosing flushes edits still waiting in
 * the throttles before it disposes everything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Primitives.Concurrency;
using ReactiveUI;

namespace Brivirel.ViewModels.Works;
#pragma warning disable CS8618
public partial class TilePropertiesViewModel : ViewModelBase {
	internal const int RecentWorksShown = 5;
	static internal readonly TimeSpan SavedVisibleFor = TimeSpan.FromSeconds(2);

	Action? changeTitleNotifier;
	/// <summary>
	/// Set by every user title edit before the throttle and cleared only after a rename succeeds,
	/// so IsClosing can still flush an edit the throttle has not yet delivered.
	/// </summary>
	bool isTitleChanged = false;
	/// <summary>
	/// True only while an outside title is copied into Title, so that assignment is not taken for a
	/// user edit.
	/// </summary>
	bool isUpdatingTitleUI = false;
	bool isDescriptionChanged = false;
	string? savedDescription;
	readonly CompositeDisposable _disposables = new();

	public WorkInfoBase? WorkInfoBase { get; set; }
	public ProjectInfo? Project => WorkInfoBase as ProjectInfo;
	public ExperimentInfo? Experiment => WorkInfoBase as ExperimentInfo;
	public WorkInfo? Work => WorkInfoBase as WorkInfo;
	[Reactive] public partial string Title { get; set; }
	/// <summary>
	/// ProjectInfo becomes "Project" by dropping "Info" from the runtime type name.
	/// </summary>
	public string TypeInfo => WorkInfoBase is null ? "" : WorkInfoBase.GetType().Name.Replace("Info", "");
	public string Parents { get; private set; }
	public bool IsProject { get; set; }
	public bool IsExperiment { get; set; }
	public bool IsWork { get; set; }
	public string Kind => WorkInfoBase is null ? string.Empty : LibraryEntryText.Kind(WorkInfoBase);
	public string CountText { get; } = string.Empty;
	public string ModifiedText { get; } = string.Empty;
	public string SizeText { get; } = string.Empty;
	public string StartText { get; } = string.Empty;
	public string EndText { get; } = string.Empty;
	public bool HasRecentWorks => RecentWorks.Count > 0;
	public IReadOnlyList<RecentWorkRow> RecentWorks { get; } = Array.Empty<RecentWorkRow>();
	[Reactive] public partial bool IsSaved { get; private set; }
	readonly IScheduler clock = DefaultScheduler.Instance;
	readonly SerialDisposable savedTimer = new();

	/// <summary>
	/// Fills in a sample project only; no display texts, flags or subscriptions are set up here.
	/// </summary>
	public TilePropertiesViewModel() {
		WorkInfoBase = new ProjectInfo {
			Title = "Title Desing",
			Description = "Description design",
			CountExperiments = 3,
			CountWorks = 5,
		};
	}
	public TilePropertiesViewModel(WorkInfoBase info, Action changeTitleNotifier) : this(info, changeTitleNotifier, DefaultScheduler.Instance) { }

	/// <summary>
	/// The scheduler drives both one-second throttles and the saved-indicator timer; the public
	/// constructor passes DefaultScheduler.
	/// </summary>
	internal TilePropertiesViewModel(WorkInfoBase info, Action changeTitleNotifier, IScheduler clock) {
		WorkInfoBase = info;
		savedDescription = info?.Description;
		this.changeTitleNotifier = changeTitleNotifier;
		this.clock = clock;
		_disposables.Add(savedTimer);
		// Runs before the subscriptions so Title already holds the entry's title; the Skip(1)
		// below then drops that value instead of counting it as an edit.
		WorkInfoChanged();
		if (info is not null) {
			CountText = LibraryEntryText.Count(info);
			ModifiedText = LibraryEntryText.Modified(info);
			SizeText = LibraryEntryText.Size(info.Size);
			if (info is ProjectInfo project) {
				StartText = DateText(project.Start);
				EndText = DateText(project.End);
			}
			RecentWorks = LibraryEntryText.RecentWorks(info, RecentWorksShown).Select(x => new RecentWorkRow(
				x.Title ?? string.Empty,
				LibraryEntryText.Modified(x),
				LibraryEntryText.Chi2(x)))
				.ToList();
		}

		// Marks the edit before the throttle, then after one quiet second renames the entry on the
		// main thread and notifies the owner; DistinctUntilChanged drops a settled value equal to
		// the previous one.
		_disposables.Add(this.WhenAnyValue(x => x.Title)
			.Skip(1)
			.Where(_ => WorkInfoBase is not null && !isUpdatingTitleUI)
			.Do(_ => isTitleChanged = true)
			.Throttle(TimeSpan.FromMilliseconds(1000), clock)
			.DistinctUntilChanged()
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Do(x => TitleChanged())
			.Subscribe(_ => changeTitleNotifier?.Invoke()));

		// Pushes outside title changes into the field. The guard flag stops that assignment from
		// being treated as a user edit. The field's own save, trimmed, is no outside change: a pause
		// after a typed space must not take that space out of the field.
		_disposables.Add(this.WhenAnyValue(x => x.WorkInfoBase.Title)
			.Where(x => x is null || Title is null || x != Title.Trim())
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Subscribe(x => {
				isUpdatingTitleUI = true;
				Title = x!;
				isUpdatingTitleUI = false;
				changeTitleNotifier?.Invoke();
			}));

		// Skip(1) drops the value present at subscription, so only later description changes are
		// saved, each after one quiet second.
		_disposables.Add(this.WhenAnyValue(x => x.WorkInfoBase.Description)
			.Skip(1)
			.Do(_ => isDescriptionChanged = true)
			.Throttle(TimeSpan.FromMilliseconds(1000), clock)
			.ObserveOn(RxSchedulers.MainThreadScheduler)
			.Where(_ => WorkInfoBase != null)
			.Do(_ => DescriptionChanged())
			.Subscribe(_ => { }));
	}

	void WorkInfoChanged() {
		Parents = WorkInfoBase?.Parent?.GetAllTreeParent() ?? string.Empty;
		if (WorkInfoBase is ProjectInfo) {
			IsProject = true;
			IsExperiment = false;
			IsWork = false;
		} else if (WorkInfoBase is ExperimentInfo) {
			IsProject = false;
			IsExperiment = true;
			IsWork = false;
		} else if (WorkInfoBase is WorkInfo) {
			IsProject = false;
			IsExperiment = false;
			IsWork = true;
		} else {
			IsProject = false;
			IsExperiment = false;
			IsWork = false;
		}
		if (WorkInfoBase is not null) Title = WorkInfoBase.Title;
	}
	#region Specific Events
	/// <summary>
	/// Pending edits are flushed first, while WorkInfoBase is still set, and only then are the
	/// subscriptions and timer disposed.
	/// </summary>
	public void IsClosing() {
		TitleChanged();
		DescriptionChanged();
		_disposables.Dispose();
		changeTitleNotifier = null;
		WorkInfoBase = null;
	}
	public void TitleChanged() {
		if (!isTitleChanged) return;
		if (WorkInfoBase is null) return;
		if (WorkInfoBase.Title is not null && WorkInfoBase.Title == Title) return;
		// A rename that does not report Renamed leaves isTitleChanged set, so a later call tries
		// it again.
		if (LibraryEntryRename.Title(WorkInfoBase, Title) is not LibraryRenameResult.Renamed) return;
		isTitleChanged = false;
		MarkSaved();
	}
	static string DateText(DateTime date)
		=> date == default ? string.Empty : date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	void MarkSaved() {
		RxSchedulers.MainThreadScheduler.Schedule(() => IsSaved = true);
		// Replacing the serial disposable cancels the previous reset, so after several quick saves
		// IsSaved stays true until two seconds after the last one.
		savedTimer.Disposable = Scheduler.Schedule(clock, SavedVisibleFor, () =>
			RxSchedulers.MainThreadScheduler.Schedule(() => IsSaved = false));
	}
	void DescriptionChanged() {
		if (!isDescriptionChanged) return;
		// The flag is cleared before the comparisons, unlike the title path, so a skipped write is
		// not retried.
		isDescriptionChanged = false;
		if (WorkInfoBase is null) throw new NullReferenceException("Nunca entrar aqui");
		if (WorkInfoBase.Description == savedDescription) return;
		WorkInfoBase.WriteProperty();
		savedDescription = WorkInfoBase.Description;
		MarkSaved();
	}
	#endregion
}

public sealed record RecentWorkRow(string Title, string ModifiedText, string Chi2Text);

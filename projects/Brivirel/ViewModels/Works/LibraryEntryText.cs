/*
 * Turns a library entry (project, experiment or work) into short display strings for a properties
 * view. Each method switches on the entry's runtime type: a project counts through two child
 * levels, an experiment through one, and any other entry gets an empty string or list. Dates and
 * numbers use invariant-culture formats, so output does not depend on the user's locale.
 */
using System;
using System.Globalization;
using System.Linq;
using Brivirel.Models.Basic;
using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Works;

public static class LibraryEntryText {
	public static string Kind(WorkInfoBase entry) => entry switch {
		ProjectInfo => "Project",
		ExperimentInfo => "Experiment",
		_ => "Work",
	};

	/// <summary>
	/// For a project, experiments are its direct children, and works are summed over each
	/// experiment's children.
	/// </summary>
	public static string Count(WorkInfoBase entry) => entry switch {
		ProjectInfo => $"{Plural(entry.Children.Count, "experiment")}, {Plural(entry.Children.Sum(x => x.Children.Count), "work")}",
		ExperimentInfo => Plural(entry.Children.Count, "work"),
		_ => string.Empty,
	};

	public static string Works(WorkInfoBase entry) => entry switch {
		ProjectInfo => Plural(entry.Children.Sum(x => x.Children.Count), "work"),
		ExperimentInfo => Plural(entry.Children.Count, "work"),
		_ => string.Empty,
	};

	public static string Chi2(WorkInfoBase entry) => entry is WorkInfo { Chi2: > 0 } work
		? $"χ² {work.Chi2.ToString("F2", CultureInfo.InvariantCulture)}"
		: string.Empty;

	public static string Modified(WorkInfoBase entry) => entry.LastModified == default
		? string.Empty
		: entry.LastModified.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

	public static string ModifiedDate(WorkInfoBase entry) => entry.LastModified == default
		? string.Empty
		: entry.LastModified.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

	/// <summary>
	/// Input is in kilobytes: 1536 gives 1536/1024 = 1.5 MB, and 2,097,152 gives 2048 MB, which is
	/// not below 1024, so 2.0 GB. Negative input shows as 0 KB.
	/// </summary>
	public static string Size(double kilobytes) => kilobytes switch {
		< 1024 => $"{Math.Max(kilobytes, 0).ToString("0", CultureInfo.InvariantCulture)} KB",
		var size when size / 1024 is var megabytes and not < 1024 => $"{(megabytes / 1024).ToString("0.0", CultureInfo.InvariantCulture)} GB",
		var size => $"{(size / 1024).ToString("0.0", CultureInfo.InvariantCulture)} MB",
	};

	/// <summary>
	/// Newest first, with ties broken by title ignoring case, then cut to max entries; only
	/// WorkInfo items pass the OfType filter.
	/// </summary>
	public static System.Collections.Generic.IReadOnlyList<WorkInfo> RecentWorks(WorkInfoBase entry, int max)
		=> (entry is ProjectInfo ? entry.Children.SelectMany(x => x.Children) : entry is ExperimentInfo ? entry.Children : Enumerable.Empty<WorkInfoBase>())
			.OfType<WorkInfo>()
			.OrderByDescending(x => x.LastModified)
			.ThenBy(x => x.Title, StringComparer.OrdinalIgnoreCase)
			.Take(max)
			.ToList();

	public static string Plural(int count, string noun) => UiText.Count(count, noun);
}

using Brivirel.Models.Basic;

namespace Brivirel.Business.Files;

/// <summary>
/// The wording the trash uses, in one place, so the confirmation prompt, the Trash page and the purge all agree.
/// "Deleted today" counts calendar days: a move late last night and one this morning are different days.
/// </summary>
public static class LibraryTrashText
{
	/// <summary>How long a trashed entry stays before the purge removes it permanently.</summary>
	public const int RetentionDays = 30;

	/// <summary>The "Keep" label.</summary>
	public const string Keep = "Keep";

	/// <summary>The text shown for an item the AI agent trashed.</summary>
	public const string KeptByAgent = "Deleted by the AI agent, kept until you delete it";

	private static readonly string Restorable = $"You can restore it from the Trash for {RetentionDays} days.";

	/// <summary>The confirmation asked before an entry is moved to the trash.</summary>
	public static string ForEntry(LibraryTrashKind kind, string title, int experimentCount, int workCount, int fileCount = 0)
	{
		if (string.IsNullOrWhiteSpace(title))
			return $"Delete this untitled {Noun(kind)}?";

		string detail = kind switch
		{
			LibraryTrashKind.Project when experimentCount > 0 || workCount > 0 =>
				" and its " + Plural(experimentCount, "experiment") + " and " + Plural(workCount, "work"),
			LibraryTrashKind.Experiment when workCount > 0 =>
				" and its " + Plural(workCount, "work"),
			LibraryTrashKind.Work when fileCount > 0 =>
				" and its " + Plural(fileCount, "file"),
			_ => string.Empty
		};
		// The verb agrees with its subject: one entry "moves", while an entry with its contents
		// "move".
		string move = detail.Length == 0 ? "moves" : "move";
		return $"\"{title}\"{detail} {move} to the trash. {Restorable}";
	}

	/// <summary>The data-files confirmation: the names first so the person sees what is going.</summary>
	public static string ForDataFiles(IReadOnlyList<string> names)
	{
		ArgumentNullException.ThrowIfNull(names);
		// A single file is named in quotes. Several files are only counted, for example "3 data
		// files move".
		string what = names.Count == 1 ? $"\"{names[0]}\" moves" : $"{Plural(names.Count, "data file")} move";
		return $"{what} to the trash. You can restore {(names.Count == 1 ? "it" : "them")} from the Trash for {RetentionDays} days.";
	}

	/// <summary>The delete button's label for a kind: "Delete data file" for one data file (plural when
	/// several), "Delete work" for a Work and so on.</summary>
	public static string DeleteButton(LibraryTrashKind kind, int count = 1) =>
		kind == LibraryTrashKind.DataFiles
			? (count == 1 ? "Delete data file" : $"Delete {Plural(count, "data file")}")
			: $"Delete {Noun(kind)}";

	/// <summary>The kinds' own words.</summary>
	public static string Noun(LibraryTrashKind kind) => kind switch
	{
		LibraryTrashKind.Project => "project",
		LibraryTrashKind.Experiment => "experiment",
		LibraryTrashKind.DataFiles => "data file",
		_ => "work"
	};

	/// <summary>When the entry was thrown away, in calendar days rather than hours.</summary>
	public static string DeletedAgo(DateTime deletedAtUtc, DateTime nowUtc)
	{
		// Time of day is ignored here. Example: a move at 23:50 and a look at 00:10 the next day
		// reads "Deleted yesterday". A deletion time later than now is clamped to "today".
		int days = Math.Max(0, (nowUtc.Date - deletedAtUtc.Date).Days);
		return days switch
		{
			0 => "Deleted today",
			1 => "Deleted yesterday",
			_ => $"Deleted {days} days ago"
		};
	}

	/// <summary>
	/// When the purge removes it: the days left until the retention period ends, rounded up.
	/// </summary>
	public static string RemovedIn(DateTime deletedAtUtc, DateTime nowUtc)
	{
		// Example: an entry deleted on 1 May 08:00 and viewed on 10 May 09:00 has 29 days minus 1
		// hour left, which rounds up to "in 29 days". Once the time left reaches zero or less, the
		// text reads "today".
		double days = Math.Ceiling((deletedAtUtc.AddDays(RetentionDays) - nowUtc).TotalDays);
		return days <= 0d ? "Removed for good today" : "Removed for good in " + Plural((int)days, "day");
	}

	/// <summary>"1 data file" and "3 data files".</summary>
	public static string Plural(int count, string noun) => UiText.Count(count, noun);
}

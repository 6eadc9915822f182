using System.Text.Json;
using BaseLibrary;

namespace Brivirel.Business.Files;

/// <summary>
/// Moves Library entries into the Library folder's Trash instead of deleting them: a folder move with a notice
/// (deleted.json) written into the moved entry, listing for the Trash browser, restoring back to where the entry
/// was, permanent deletion and the purge of old items. Nothing in here knows what a Work, an Experiment or a
/// Project is: the caller passes the entry's folder, a kind and a title. The agent's per-Work folder
/// (<c>&lt;Work&gt;/.pelrenia-agent</c>) and the app's own files are not counted as the person's files.
/// </summary>
public sealed class LibraryTrash : ILibraryTrash
{
	private const string DataFilesFolderName = "DataFiles";

	private static readonly HashSet<string> AppFiles = new(StringComparer.OrdinalIgnoreCase)
	{
		"Properties.xml", "Workfile.sin", "Workfile.sin.bak", "TelcharOptions.xml", "deleted.json"
	};

	private readonly IFileServices fileServices;
	private readonly TimeProvider clock;
	private readonly Func<string> libraryFolder;

	/// <param name="libraryFolder">The folder you are working in right now; its Trash is under it.</param>
	/// <param name="fileServices">Used to clear attributes before a permanent delete: a default
	/// FileServices when one is not passed.</param>
	/// <param name="clock">"Now" for deleted-at, the destination's time stamp and the purge's age: UTC comes from
	/// here so the logic is testable.</param>
	public LibraryTrash(Func<string> libraryFolder, IFileServices? fileServices = null, TimeProvider? clock = null)
	{
		this.libraryFolder = libraryFolder ?? throw new ArgumentNullException(nameof(libraryFolder));
		this.fileServices = fileServices ?? new FileServices();
		this.clock = clock ?? TimeProvider.System;
	}

	/// <summary>The Library folder's Trash folder, or null while the Library folder is unknown.</summary>
	public string? TrashFolder
	{
		get
		{
			string root = libraryFolder();
			return string.IsNullOrWhiteSpace(root) ? null : Path.Combine(root, "Trash");
		}
	}

	/// <inheritdoc />
	public GOSResult MoveFolderToTrash(string folder, LibraryTrashKind kind, string title)
	{
		string? trash = TrashFolder;
		if (trash is null)
			return new GOSResult(false, "The Library folder is not available, so nothing was moved to the trash.");
		if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
			return new GOSResult(true); // already gone: there is nothing to put in the trash

		// Trimming the trailing separator matters: with it, Path.GetFileName would return an empty
		// name and Path.GetDirectoryName would return the folder itself rather than its parent.
		string original = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
		string name = Path.GetFileName(original);
		string notice = Path.Combine(original, "deleted.json");
		try
		{
			Directory.CreateDirectory(trash);
			string destination = FreeName(trash, name);
			string? parentFolder = Path.GetDirectoryName(original);     // the Work's Experiment, or the Experiment's Project
			string? grandparent = parentFolder is null ? null : Path.GetDirectoryName(parentFolder);
			int version = 1;
			string? originalFolder = original;
			string? workTitle = kind is LibraryTrashKind.Work ? name : null;
			string? title2 = title;
			// For a Work the parent folder is its Experiment and the grandparent is its Project.
			// For an Experiment the parent is its Project. For a Project the entry's own name is
			// the project title.
			string? experimentTitle = kind switch
			{
				LibraryTrashKind.Experiment => name,
				LibraryTrashKind.Work => FileNameOrNull(parentFolder),
				_ => null
			};
			string? projectTitle = kind switch
			{
				LibraryTrashKind.Experiment => FileNameOrNull(parentFolder),
				LibraryTrashKind.Work => FileNameOrNull(grandparent),
				_ => name
			};
			DateTimeOffset now = clock.GetUtcNow();
			LibraryTrashManifest manifest = new LibraryTrashManifest(
				version, originalFolder, workTitle, title2, experimentTitle, projectTitle,
				now.UtcDateTime, null, KindName(kind), title);
			// The notice is written inside the entry before the move, so it travels with the
			// folder and List can find it there. If the move fails, the catch below removes the
			// notice again.
			File.WriteAllText(notice, JsonSerializer.Serialize(manifest, LibraryTrashJsonContext.Default.LibraryTrashManifest));

			// A file that is open at the moment of the move surfaces as the "close the files" result below.
			Directory.Move(original, destination);
			return new GOSResult(true);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			// The notice is removed only while the entry is still in its original place. If the
			// move went through and only a later step failed, the notice stays with the moved
			// folder.
			if (Directory.Exists(original))
				TryDeleteFile(notice);
			return new GOSResult(false, exception,
				$"\"{title}\" could not be moved to the trash. Close the files open in it and try again.");
		}
	}

	/// <inheritdoc />
	public GOSResult MoveFilesToTrash(IReadOnlyList<string> files, string workTitle)
	{
		string? trash = TrashFolder;
		if (trash is null)
			return new GOSResult(false, "The Library folder is not available, so nothing was moved to the trash.");
		if (files is null || files.Count == 0)
			return new GOSResult(true); // nothing selected: there is nothing to put in the trash

		// Paths are made full once here, so the same strings are recorded in the notice and used
		// later by the restore.
		string[] paths = files.Select(Path.GetFullPath).ToArray();
		string destination;
		List<(string OriginalPath, string TrashPath)> moved;
		try
		{
			Directory.CreateDirectory(trash);
			destination = FreeName(trash, DataFilesFolderName);
			Directory.CreateDirectory(destination);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			return new GOSResult(false, exception,
				"The data files could not be moved to the trash. Check that the Library folder can be written.");
		}

		moved = new List<(string OriginalPath, string TrashPath)>();
		try
		{
			foreach (string path in paths)
			{
				string target = FreeFileName(destination, Path.GetFileName(path));
				File.Move(path, target);
				moved.Add((path, target));
			}

			string summary = paths.Length == 1 ? Path.GetFileName(paths[0]) : $"{paths.Length} data files";
			int version = 1;
			// All files are assumed to share the first file's folder, and a restore moves every
			// file back to its own recorded path. The folder check in RestoreFiles uses only this
			// first folder.
			string originalFolder = Path.GetDirectoryName(paths[0]) ?? string.Empty;
			string? workTitle2 = workTitle;
			string? title = summary;
			DateTimeOffset now = clock.GetUtcNow();
			LibraryTrashManifest manifest = new LibraryTrashManifest(
				version, originalFolder, null, workTitle2, null, null,
				now.UtcDateTime, null, KindName(LibraryTrashKind.DataFiles), title, paths);
			File.WriteAllText(Path.Combine(destination, "deleted.json"),
				JsonSerializer.Serialize(manifest, LibraryTrashJsonContext.Default.LibraryTrashManifest));
			return new GOSResult(true);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			// The moves are undone one by one. A file that cannot be moved back stays in the trash
			// folder, and the folder is then kept so that the file is not lost.
			bool allMovedBack = true;
			foreach ((string originalPath, string trashPath) in moved)
			{
				try { File.Move(trashPath, originalPath); }
				catch (Exception exceptionMove) when (exceptionMove is IOException or UnauthorizedAccessException)
				{
					// A file that cannot be moved back stays where it is.
					allMovedBack = false;
				}
			}
			if (allMovedBack)
				TryDeleteFolder(destination);
			return new GOSResult(false, exception, "The data files could not be moved to the trash. Close the files that are open and try again.");
		}
	}

	/// <inheritdoc />
	public int CountFiles(string folder)
	{
		if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
			return 0;
		try
		{
			// The trailing separator stops a sibling such as ".pelrenia-agent2" from matching the
			// prefix test.
			string agent = Path.Combine(Path.GetFullPath(folder), ".pelrenia-agent") + Path.DirectorySeparatorChar;

			return Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
				.Count(file => !AppFiles.Contains(Path.GetFileName(file))
					&& !Path.GetFullPath(file).StartsWith(agent, StringComparison.OrdinalIgnoreCase));
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			return 0;
		}
	}

	/// <inheritdoc />
	public IReadOnlyList<LibraryTrashItem> List()
	{
		string? trash = TrashFolder;
		if (trash is null || !Directory.Exists(trash))
			return Array.Empty<LibraryTrashItem>();

		List<LibraryTrashItem> items = new List<LibraryTrashItem>();
		foreach (string folder in Directory.GetDirectories(trash))
		{
			LibraryTrashItem? item = Read(folder);
			if (item is not null)
				items.Add(item);
		}
		// Newest first. Folders with no readable notice are left out of the list, so neither the
		// Trash browser nor the purge ever sees them.
		return items.OrderByDescending(x => x.DeletedAtUtc).ToList();
	}

	/// <inheritdoc />
	public GOSResult Restore(LibraryTrashItem item)
	{
		ArgumentNullException.ThrowIfNull(item);
		if (!Directory.Exists(item.Folder))
			return new GOSResult(false, $"\"{item.Title}\" is no longer in the trash.");
		if (item.Kind == LibraryTrashKind.DataFiles)
			return RestoreFiles(item);

		string? parent = Path.GetDirectoryName(item.OriginalFolder);
		// A restore goes back to the exact original path and never recreates a missing parent
		// folder.
		if (string.IsNullOrWhiteSpace(parent) || !Directory.Exists(parent))
			return new GOSResult(false, $"\"{item.Title}\" cannot be restored because the {ParentName(item.Kind)} it was in no " +
				$"longer exists. Restore the {ParentName(item.Kind)} first.");
		if (Directory.Exists(item.OriginalFolder) || File.Exists(item.OriginalFolder))
			return new GOSResult(false, $"\"{item.Title}\" cannot be restored because its place in the Library is taken. Rename " +
				"or move what is there and try again.");

		try
		{
			Directory.Move(item.Folder, item.OriginalFolder);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			return new GOSResult(false, exception,
				$"\"{item.Title}\" could not be restored. Close the files open in it and try again.");
		}
		// Once the entry is back in place, the notice is no longer needed. If deleting it fails,
		// the leftover notice is left where it is.
		TryDeleteFile(Path.Combine(item.OriginalFolder, "deleted.json"));
		return new GOSResult(true);
	}

	/// <inheritdoc />
	public GOSResult DeletePermanently(LibraryTrashItem item)
	{
		ArgumentNullException.ThrowIfNull(item);
		if (!Directory.Exists(item.Folder))
			return new GOSResult(true); // already gone

		try
		{
			// Attributes are cleared first, because Directory.Delete fails on read-only files.
			fileServices.Directory.SetAttributesNormal(item.Folder);
			Directory.Delete(item.Folder, true);
			return new GOSResult(true);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			return new GOSResult(false, exception,
				$"\"{item.Title}\" could not be deleted. Close the files open in it and try again.");
		}
	}

	/// <inheritdoc />
	public int PurgeOlderThan(TimeSpan age)
	{
		// Example: with now at 10 May 12:00 UTC and an age of 30 days, the cutoff is 10 April
		// 12:00. Items deleted before that moment are purged.
		DateTime cutoffUtc = clock.GetUtcNow().UtcDateTime - age;
		int purged = 0;
		foreach (LibraryTrashItem item in List())
		{
			// Items trashed by the agent are never purged by age; only a permanent delete removes
			// them. A failed delete is skipped and not counted.
			if (item.ByAgent || item.DeletedAtUtc >= cutoffUtc)
				continue;
			if (DeletePermanently(item).Success)
				purged++;
		}
		return purged;
	}

	private GOSResult RestoreFiles(LibraryTrashItem item)
	{
		if (!Directory.Exists(item.OriginalFolder))
			return new GOSResult(false, $"\"{item.Title}\" cannot be restored because the work it was in no longer exists. " +
				"Restore the work first.");

		// Restoring refuses to overwrite anything, so a single clash stops the whole restore
		// before any file is moved.
		string? existing = item.Files.FirstOrDefault(File.Exists);
		if (existing is not null)
			return new GOSResult(false, $"\"{item.Title}\" cannot be restored because the work already has a file named " +
				$"{Path.GetFileName(existing)}. Rename that file and try again.");

		List<(string CurrentPath, string OriginalPath)> restored = new List<(string CurrentPath, string OriginalPath)>();
		try
		{
			HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string originalPath in item.Files)
			{
				// The name inside the trash is worked out the same way FreeFileName chose it when
				// the files were moved in, in the same order, so a renamed file such as "a (2).txt"
				// is found.
				string fileName = FreeName(Path.GetFileName(originalPath), taken.Contains);
				taken.Add(fileName);
				string currentPath = Path.Combine(item.Folder, fileName);
				File.Move(currentPath, originalPath);
				restored.Add((currentPath, originalPath));
			}
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			// On failure, every file already restored is moved back into the trash, so the item
			// stays complete.
			foreach ((string currentPath, string originalPath) in restored)
			{
				try { File.Move(originalPath, currentPath); }
				catch (Exception exceptionMove) when (exceptionMove is IOException or UnauthorizedAccessException)
				{
					// A file that is already back in its place stays there.
				}
			}
			return new GOSResult(false, exception,
				$"\"{item.Title}\" could not be restored. Close the files that are open and try again.");
		}

		TryDeleteFolder(item.Folder);
		return new GOSResult(true);
	}

	/// <summary>Reads one trash item's notice, or null when it is missing or unreadable.</summary>
	private static LibraryTrashItem? Read(string folder)
	{
		string notice = Path.Combine(folder, "deleted.json");
		if (!File.Exists(notice))
			return null;
		try
		{
			LibraryTrashManifest? manifest = JsonSerializer.Deserialize(File.ReadAllText(notice), LibraryTrashJsonContext.Default.LibraryTrashManifest);
			if (manifest is null || string.IsNullOrWhiteSpace(manifest.OriginalFolder))
				return null;
			LibraryTrashKind kind = ParseKind(manifest.Kind);
			// A blank title falls back to the trash folder's name, so the item never shows without
			// a title.
			string title = manifest.Title ?? manifest.WorkTitle ?? Path.GetFileName(folder);
			if (string.IsNullOrWhiteSpace(title))
				title = Path.GetFileName(folder);
			return new LibraryTrashItem(
				folder,
				kind,
				title,
				DateTime.SpecifyKind(manifest.DeletedAtUtc, DateTimeKind.Utc),
				manifest.OriginalFolder,
				manifest.Files ?? Array.Empty<string>(),
				ByAgent: manifest.Kind is null);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
		{
			return null;
		}
	}

	/// <summary>A name in the trash that is free: <c>name</c>, then <c>name-&lt;moment&gt;</c>, then with a suffix.</summary>
	private string FreeName(string trash, string name)
	{
		string candidate = Path.Combine(trash, name);
		if (!Directory.Exists(candidate) && !File.Exists(candidate))
			return candidate;
		// Local time is used only to make a readable, distinct name; the stored times stay UTC.
		// Example: "Assay" becomes "Assay-20250510143000", then "Assay-20250510143000-2" if that
		// is taken too.
		string stamped = name + "-" + clock.GetLocalNow().ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
		candidate = Path.Combine(trash, stamped);
		for (int suffix = 2; Directory.Exists(candidate) || File.Exists(candidate); suffix++)
			candidate = Path.Combine(trash, stamped + "-" + suffix.ToString(System.Globalization.CultureInfo.InvariantCulture));
		return candidate;
	}

	/// <summary>A file name that is free in a trashed entry: <c>name.txt</c>, then <c>name (2).txt</c> and so on.</summary>
	private static string FreeFileName(string folder, string fileName) =>
		Path.Combine(folder, FreeName(fileName, name => File.Exists(Path.Combine(folder, name))));

	private static string FreeName(string fileName, Func<string, bool> taken)
	{
		string stem = Path.GetFileNameWithoutExtension(fileName);
		string extension = Path.GetExtension(fileName);
		// A data file named deleted.json is always renamed, for example to "deleted (2).json", so
		// it cannot overwrite or be mistaken for the notice.
		for (int suffix = 2; taken(fileName) || fileName == "deleted.json"; suffix++)
		{
			fileName = $"{stem} ({suffix.ToString(System.Globalization.CultureInfo.InvariantCulture)}){extension}";
		}
		return fileName;
	}

	/// <summary>
	/// These strings are stored in deleted.json and must stay in step with ParseKind. An unknown or
	/// missing kind reads back as Work.
	/// </summary>
	private static string KindName(LibraryTrashKind kind) => kind switch
	{
		LibraryTrashKind.Experiment => "experiment",
		LibraryTrashKind.Project => "project",
		LibraryTrashKind.DataFiles => "dataFiles",
		_ => "work"
	};

	private static LibraryTrashKind ParseKind(string? kind) => kind switch
	{
		"experiment" => LibraryTrashKind.Experiment,
		"project" => LibraryTrashKind.Project,
		"dataFiles" => LibraryTrashKind.DataFiles,
		_ => LibraryTrashKind.Work
	};

	/// <summary>What sits above the kind in the Library, which is what a restore needs to be back in place.</summary>
	private static string ParentName(LibraryTrashKind kind) => kind switch
	{
		LibraryTrashKind.Work => "experiment",
		LibraryTrashKind.Experiment => "project",
		_ => "Library folder"
	};

	private static string? FileNameOrNull(string? path) =>
		string.IsNullOrWhiteSpace(path) ? null : Path.GetFileName(path);

	private static void TryDeleteFile(string path)
	{
		try { File.Delete(path); }
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			// A leftover notice is left in place.
		}
	}

	private static void TryDeleteFolder(string path)
	{
		try
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			// A leftover folder is left in place.
		}
	}
}

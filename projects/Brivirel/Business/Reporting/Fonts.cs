using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PdfSharpCore.Fonts;

namespace Brivirel.Business.Reporting;

/// <summary>
/// Font setup shared by every report writer that embeds a font in the file it writes.
/// </summary>
/// <remarks>
/// PDFsharp needs to know where to find fonts before the first font is created. This sets
/// that up once for the whole process, whichever writer gets there first.
/// </remarks>
public static class ReportFonts {
	static readonly Lock Gate = new();

	// Set once Configure has run. On Windows no resolver is installed, so the property alone
	// cannot tell whether setup has happened.
	static volatile bool configured;

	/// <summary>
	/// Whether font setup has run. PdfSharpCore installs a resolver of its own on the first read of
	/// <see cref="GlobalFontSettings.FontResolver" />, so that property cannot tell.
	/// </summary>
	public static bool IsConfigured => configured;

	/// <summary>
	/// Installs the system font resolver unless a resolver is already installed - a host that
	/// brought its own is trusted. A no-op once set up, so it is safe to call from every writer
	/// before any <see cref="PdfSharpCore.Drawing.XFont"/> is created.
	/// </summary>
	public static void Configure() {
		using Lock.Scope scope = Gate.EnterScope();
		// The check runs under the lock, so two writers racing here install the resolver only
		// once.
		if (IsConfigured) {
			return;
		}

		if (OperatingSystem.IsWindows()) {
			// No resolver of ours: PdfSharpCore's own resolver reads the installed Windows fonts.
			configured = true;
			return;
		}

		// On macOS and Linux PDFsharp has no font source of its own, so without this resolver no
		// font can be created.
		GlobalFontSettings.FontResolver = new SystemFontResolver();
		// The flag is volatile so a thread reading IsConfigured outside the lock sees it once it
		// is set.
		configured = true;
	}
}

/// <summary>
/// Resolves the typefaces reports are drawn in, from the fonts the machine it runs on has.
/// </summary>
/// <remarks>
/// The requested family is tried first, then the other known families in order. Nothing is
/// bundled or cached - this reads TrueType files that already exist in the font folders.
/// </remarks>
public sealed class SystemFontResolver : IFontResolver {
	readonly IReadOnlyList<string> folders;

	/// <summary>
	/// Resolves fonts in the folders of <see cref="DefaultFolders" />.
	/// </summary>
	public SystemFontResolver() : this(DefaultFolders()) { }

	/// <summary>
	/// Resolves fonts in the given folders.
	/// </summary>
	/// <param name="folders">The directories to resolve fonts in, best match first</param>
	/// <exception cref="ArgumentNullException"><paramref name="folders" /> is null</exception>
	public SystemFontResolver(IReadOnlyList<string> folders) {
		ArgumentNullException.ThrowIfNull(folders);
		this.folders = folders;
	}

	/// <summary>
	/// The directories this platform keeps its fonts in, best match first.
	/// </summary>
	public static IReadOnlyList<string> DefaultFolders() {
		// The per-user folders below are built from this home directory.
		string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
		if (OperatingSystem.IsMacOS()) {
			return [
				Path.Combine(home, "Library", "Fonts"), // per-user installs
				"/Library/Fonts",                       // installed for every user
				"/System/Library/Fonts"                 // the operating system's own
			];
		}

		if (OperatingSystem.IsWindows()) {
			return [Environment.GetFolderPath(Environment.SpecialFolder.Fonts)];
		}

		return [
			Path.Combine(home, ".local", "share", "fonts"), // the XDG data directory
			Path.Combine(home, ".fonts"),                   // the long-standing per-user directory
			"/usr/local/share/fonts",                       // installed by an administrator
			"/usr/share/fonts"                              // installed by the distribution
		];
	}

	// The families tried, in order of preference, each with the file names its styles ship under.
	static readonly Family[] Families = [
		new("Arial", ["arial.ttf", "Arial.ttf"], ["arialbd.ttf", "Arial_Bold.ttf", "Arial Bold.ttf"],
			["ariali.ttf", "Arial_Italic.ttf", "Arial Italic.ttf"], ["arialbi.ttf", "Arial_Bold_Italic.ttf", "Arial Bold Italic.ttf"]),
		new("Liberation Sans", ["LiberationSans-Regular.ttf"], ["LiberationSans-Bold.ttf"],
			["LiberationSans-Italic.ttf"], ["LiberationSans-BoldItalic.ttf"]),
		new("DejaVu Sans", ["DejaVuSans.ttf"], ["DejaVuSans-Bold.ttf"], ["DejaVuSans-Oblique.ttf"],
			["DejaVuSans-BoldOblique.ttf"]),
	];

	/// <summary>
	/// Each style lists every file name that style is known to ship under; the first one found
	/// wins.
	/// </summary>
	private sealed record Family(string Name, string[] Regular, string[] Bold, string[] Italic, string[] BoldItalic);

	/// <see cref="IFontResolver.DefaultFontName" />
	public string DefaultFontName => Families[0].Name;

	// The face name is the path of the TrueType file ResolveTypeface found.
	public byte[] GetFont(string faceName) => File.Exists(faceName) ? File.ReadAllBytes(faceName) : null;

	/// <see cref="IFontResolver.ResolveTypeface" />
	public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) {
		foreach (Family family in Candidates(familyName)) {
			// Bold and italic together need the bold-italic file; a bold-only or italic-only file
			// is not taken in its place.
			string? styled = Find(bold && italic ? family.BoldItalic
				: bold ? family.Bold
				: italic ? family.Italic : family.Regular);
			if (styled is not null) {
				return new FontResolverInfo(styled);
			}

			// No bold or italic file of that family to draw from, so the regular one stands
			// in and the styling is left to PDFsharp's simulated bold and italic.
			string? regular = Find(family.Regular);
			if (regular is not null) {
				// The bold and italic flags passed here ask PDFsharp to simulate the missing
				// styles on the regular face.
				return new FontResolverInfo(regular, bold, italic);
			}
		}

		// Only reached when no known family has even a regular file in any folder.
		return null;
	}

	// The requested family first, if it is a known one, then every other known family in order.
	static IEnumerable<Family> Candidates(string familyName) {
		// A family name that is not in Families is not an error: the known families are tried in
		// order instead.
		Family? asked = Array.Find(Families, f => string.Equals(f.Name, familyName, StringComparison.OrdinalIgnoreCase));
		if (asked is not null) {
			yield return asked;
		}

		foreach (Family family in Families) {
			// Skips the requested family, which was already yielded, so it is not tried twice.
			if (!ReferenceEquals(family, asked)) {
				yield return family;
			}
		}
	}

	// The full path of the first of the file names found in any folder, searched in folder order.
	string? Find(string[] fileNames) {
		foreach (string folder in folders) {
			if (!Directory.Exists(folder)) {
				continue;
			}

			try {
				// The enumeration is lazy, so every name tried below walks the folder tree again,
				// subfolders included.
				IEnumerable<string> files = Directory.EnumerateFiles(folder, "*.ttf", new EnumerationOptions {
					RecurseSubdirectories = true,
					IgnoreInaccessible = true,
					MatchCasing = MatchCasing.CaseInsensitive
				});
				foreach (string name in fileNames) {
					// The file name is compared without regard to case, so the same name matches
					// whatever case the file system keeps.
					string? match = files.FirstOrDefault(f => string.Equals(Path.GetFileName(f), name, StringComparison.OrdinalIgnoreCase));
					if (match is not null) {
						return match;
					}
				}
			} catch (IOException) {
				// An unreadable folder is skipped.
			} catch (UnauthorizedAccessException) {
				// An inaccessible folder is skipped.
			}
		}

		return null;
	}
}

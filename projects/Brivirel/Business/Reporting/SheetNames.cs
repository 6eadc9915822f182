using System;
using System.Collections.Generic;

namespace Brivirel.Business.Reporting;

/// <summary>
/// Issues workbook sheet names, so no two sheets in the same workbook collide even when
/// several arrive under the same name.
/// </summary>
/// <remarks>
/// A workbook rejects two sheets with the same name, compared without regard to case, and
/// names longer than 31 characters. Names are cleaned, truncated to fit and, on a
/// collision, given a counter.
/// </remarks>
public sealed partial class SheetNames {
	/// <summary>Excel's limit for a sheet name</summary>
	public const int MaxLength = 31;
	/// <summary>
	/// Case-insensitive, because a workbook treats "Data" and "data" as the same sheet name.
	/// </summary>
	readonly HashSet<string> used = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Returns the name, with " (2)", " (3)" and on once that name has been handed out
	/// already, truncated so the counter always fits.
	/// </summary>
	public string Add(string name) => Add(name, string.Empty);

	/// <summary>
	/// Builds a name from a prefix and a suffix that is never cut: only the prefix gives way
	/// to the length limit and to the counter added on a collision. When both parts clean
	/// away entirely, "Sheet" is used.
	/// </summary>
	public string Add(string prefix, string suffix) {
		// The suffix is cleaned before the prefix; the room left for the prefix is measured on the
		// cleaned suffix.
		string tail = Clean(suffix);
		string head = Clean(prefix);
		if (head.Length == 0 && tail.Length == 0) {
			head = "Sheet";
		}

		for (int counter = 1;; counter++) {
			string index = counter == 1 ? string.Empty : $" ({counter})";
			// For example, a 10-character suffix with " (2)" leaves 31 - 10 - 4 = 17 characters
			// for the prefix.
			int room = Math.Max(0, MaxLength - tail.Length - index.Length);
			string candidate = TrimApostrophes(((head.Length > room ? head[..room] : head)
					+ tail).Trim() + index);
			if (candidate.Length > MaxLength) {
				candidate = candidate[..(MaxLength - index.Length)] + index; // the suffix and counter alone overflow the limit
			}

			// An empty candidate, or one already handed out, moves on to the next counter.
			if (candidate.Length > 0 && used.Add(candidate)) {
				return candidate;
			}
		}
	}

	// Excel rejects a sheet name that begins or ends with an apostrophe.
	static string TrimApostrophes(string name) => name.Trim('\'').Trim();
}

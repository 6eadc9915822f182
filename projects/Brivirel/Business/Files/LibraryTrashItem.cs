/*
 * Describes one trashed library entry: folder, kind, title, deletion time, origin, files.
 */
using System;
using System.Collections.Generic;

namespace Brivirel.Business.Files;

public sealed record LibraryTrashItem(string Folder, LibraryTrashKind Kind, string Title, DateTime DeletedAtUtc, string OriginalFolder, IReadOnlyList<string> Files, bool ByAgent = false);

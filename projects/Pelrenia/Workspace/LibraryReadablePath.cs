using System;
using System.Collections.Generic;

namespace Pelrenia.Workspace;

/// <summary>
/// The Library's decorated project / experiment / work path form (SPEC §10.4):
/// each segment is the referenced object's *title*, not its code, and an empty
/// title renders as the fixed untitled marker.
/// </summary>
public static class LibraryReadablePath
{
    /// <summary>The segment separator, flanked by single spaces.</summary>
    public const string Separator = " / ";

    /// <summary>The fixed marker for an empty title (SPEC §10.4).</summary>
    public const string Untitled = "(untitled)";

    /// <summary>The most segments a readable path may have (SPEC §7.2: max 3).</summary>
    public const int MaxSegments = 3;

    /// <summary>
    /// Renders a reference path: project, experiment, work titles in order
    /// (SPEC §10.4). An empty title becomes the untitled marker.
    /// </summary>
    public static string Format(string project, string experiment, string work)
        => Title(project) + Separator + Title(experiment) + Separator + Title(work);

    /// <summary>Renders a project-experiment reference (SPEC §10.4).</summary>
    public static string Format(string project, string experiment)
        => Title(project) + Separator + Title(experiment);

    /// <summary>Renders a project-only reference (SPEC §10.4).</summary>
    public static string Format(string project) => Title(project);

    /// <summary>
    /// Splits raw text into its title segments ("A / B / C" -> three),
    /// trimmed of surrounding whitespace. Empty input yields no segments;
    /// more than three segments, or ANY segment blank after trimming
    /// (including the empty tail of a trailing "/"), also yields no segments,
    /// since malformed or over-deep input must be rejected.
    /// </summary>
    public static IReadOnlyList<string> Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return Array.Empty<string>();
        // Split on the bare slash, not on the spaced separator, so "A/B" and "A / B" parse alike;
        // the surrounding spaces are removed by the trim below.
        var parts = text.Split('/');
        // The depth check runs before trimming, so "A/B/C/" already fails here with four parts.
        if (parts.Length > MaxSegments)
            return Array.Empty<string>();
        for (var i = 0; i < parts.Length; i++)
        {
            parts[i] = parts[i].Trim();
            // A blank segment rejects the whole path rather than being skipped, so "A //B" and
            // "/A" give no segments and never a shorter path.
            if (parts[i].Length == 0)
                return Array.Empty<string>();
        }
        // The split array is returned with its entries trimmed in place, and always holds one to
        // three non-blank segments.
        return parts;
    }

    private static string Title(string title)
    {
        // A null title renders the same as an empty one, and so does a title of only whitespace.
        var trimmed = title?.Trim() ?? string.Empty;
        return trimmed.Length == 0 ? Untitled : trimmed;
    }
}

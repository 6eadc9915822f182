/*
 * Builds the message telling the user which changed settings only apply after a restart, and holds
 * label pairs for reset and rebuild prompts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivirel.ViewModels.Main;

public static class SettingsRestartPolicy
{
    public static IReadOnlyList<string> NextStartSettings { get; } =
    [
        "App update"
    ];

    public static IReadOnlyList<string> ResetSettingsButtons { get; } =
    [
        "Reset settings",
        "Keep"
    ];

    public static IReadOnlyList<string> RebuildTutorialsButtons { get; } =
    [
        "Rebuild tutorials",
        "Keep"
    ];

    public static string NoticeFor(IEnumerable<string> changedSettings)
    {
        ArgumentNullException.ThrowIfNull(changedSettings);

        // Matching is case-sensitive, and duplicate names in the input collapse to one.
        var changed = new HashSet<string>(changedSettings, StringComparer.Ordinal);
        // Names keep the order of NextStartSettings, not the caller's order.
        var names = NextStartSettings.Where(changed.Contains).ToList();

        if (names.Count == 0)
            return null;

        var displayNames = string.Join(", ", names.Select(x => $"\"{x}\""));
        // For example, one match gives "\"App update\" takes effect…", and two or more use "take".
        var verb = names.Count == 1 ? "takes" : "take";

        return $"{displayNames} {verb} effect the next time Brivirel starts.";
    }
}

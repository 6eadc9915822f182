using System;
using System.Collections.Generic;

namespace Brivirel.Models.Basic;

/// <summary>
/// What a caller wants to put into the library's model, without knowing how it is
/// rendered.
/// </summary>
public sealed record ModelInsertionRequest
{
    /// <summary>
    /// What kind of insertion is requested.
    /// </summary>
    public required ModelInsertionKind Kind { get; init; }

    /// <summary>
    /// The operation to preview and confirm.
    /// </summary>
    public ModelInsertionAction Action { get; init; }

    /// <summary>
    /// Data files involved in the insertion.
    /// </summary>
    public IReadOnlyList<string> DataFiles { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Phases for <see cref="ModelInsertionKind.Phases"/>.
    /// </summary>
    public IReadOnlyList<PhaseFragment> Phases { get; init; } = Array.Empty<PhaseFragment>();

    /// <summary>
    /// Child source text for experimental insertions.
    /// </summary>
    public string Fragment { get; init; }

    /// <summary>
    /// Class names the inserted fragment replaces.
    /// </summary>
    public IReadOnlyList<string> ReplaceClasses { get; init; } = Array.Empty<string>();

    /// <summary>
    /// The experimental to add phases to; <c>null</c> when none is given.
    /// </summary>
    public int? ExperimentalIndex { get; init; }

    /// <summary>
    /// The label recorded with the insertion.
    /// </summary>
    public string Label { get; init; }

    /// <summary>
    /// Defaults to the enum's zero value unless a factory sets it; only ForWholeExperimental forces
    /// Always.
    /// </summary>
    public ModelInsertionPreviewPolicy Preview { get; init; }

    /// <summary>
    /// Whether to stay on the current page after a confirmed insertion.
    /// </summary>
    public bool StayOnPage { get; init; }

    /// <summary>
    /// Only the data file list is set; Fragment and Label stay null and Preview keeps its default.
    /// </summary>
    public static ModelInsertionRequest ForDataFiles(IReadOnlyList<string> files) => new()
    {
        Kind = ModelInsertionKind.DataFiles,
        Action = ModelInsertionAction.UseInModel,
        DataFiles = files,
    };

    /// <summary>
    /// A null experimentalIndex leaves ExperimentalIndex null, meaning no experimental is given.
    /// </summary>
    public static ModelInsertionRequest ForPhases(
        IReadOnlyList<PhaseFragment> phases,
        int? experimentalIndex = null) => new()
    {
        Kind = ModelInsertionKind.Phases,
        Action = ModelInsertionAction.AddPhaseToModel,
        Phases = phases,
        ExperimentalIndex = experimentalIndex,
    };

    /// <summary>
    /// Phases belonging to one data file, together with the experimental's child text.
    /// </summary>
    public static ModelInsertionRequest ForPhasesOfFile(
        string dataFile,
        IReadOnlyList<PhaseFragment> phases,
        string experimentalChildren) => new()
    {
        Kind = ModelInsertionKind.Phases,
        Action = ModelInsertionAction.ApplyToModel,
        DataFiles = [dataFile],
        Phases = phases,
        Fragment = experimentalChildren,
    };

    /// <summary>
    /// Wraps the single data file in a one-item list; replaceClasses is stored as given, not copied
    /// here.
    /// </summary>
    public static ModelInsertionRequest ForExperimentalChildren(
        string dataFile,
        string fragment,
        IReadOnlyList<string> replaceClasses,
        string label) => new()
    {
        Kind = ModelInsertionKind.ExperimentalChildren,
        Action = ModelInsertionAction.ApplyToModel,
        DataFiles = [dataFile],
        Fragment = fragment,
        ReplaceClasses = replaceClasses,
        Label = label,
    };

    /// <summary>
    /// The children text goes into Fragment, and this is the only factory that sets a preview
    /// policy.
    /// </summary>
    public static ModelInsertionRequest ForWholeExperimental(
        string dataFile,
        string children,
        string label) => new()
    {
        Kind = ModelInsertionKind.WholeExperimental,
        Action = ModelInsertionAction.ApplyToModel,
        DataFiles = [dataFile],
        Fragment = children,
        Label = label,
        Preview = ModelInsertionPreviewPolicy.Always,
    };
}

using System;
using System.Collections.Generic;

namespace Pelrenia.Workspace;

/// <summary>
/// A project's leading metadata section (Documentation/SPEC.md §10.1).
/// </summary>
public sealed record LibraryProjectProperties(
    string Title,
    string Description,
    DateTime LastTitleChanged,
    DateTime Start,
    DateTime End);

/// <summary>
/// An experiment's leading metadata section (SPEC §10.1).
/// </summary>
public sealed record LibraryExperimentProperties(
    string Title,
    string Description,
    DateTime LastTitleChanged,
    DateTime Date);

/// <summary>
/// A work's leading metadata section (SPEC §10.1; SPEC §14.4 carries the
/// related sample and diffractometer codes into each work's properties).
/// </summary>
public sealed record LibraryWorkProperties(
    string Title,
    string Description,
    DateTime LastTitleChanged,
    IReadOnlyList<string> RelatedSamples,
    IReadOnlyList<string> RelatedDiffractometers,
    float Chi2,
    float Rwp);

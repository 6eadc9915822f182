/*
 * Pairs a background method with its display label, title and references; nothing here checks any
 * of them for null.
 */
using Brivirel.Models.DiffractogramProcessing;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// A user-selectable background-fitting method.
/// </summary>
public sealed class BackgroundMethodItem(BackgroundMethod method, string label, string title, IReadOnlyList<PaperReference> references)
{
    public BackgroundMethod Method { get; } = method;

    public string Label { get; } = label;

    public string Title { get; } = title;

    /// <summary>References describing the method.</summary>
    public IReadOnlyList<PaperReference> References { get; } = references;

    /// <summary>
    /// Returning Label lets controls that render items through ToString show the label.
    /// </summary>
    public override string ToString() => Label;
}

using System.Reactive;
using System.Reactive.Linq;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Base.Forms;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Shared behaviour for the controls on the diffractometer tab: a strongly typed state round-tripped with the
/// layout fields, an applying guard, and the setup-change signal. One group per control, so each edits
/// exactly its own slice of the setup.
/// </summary>
public abstract partial class OptionsGroupViewModelBase : ViewModelBase
{
    /// <summary>The group's form fields.</summary>
    public FormFieldSet Fields { get; protected init; } = new();
    /// <summary>True while <see cref="ApplyCore"/> is writing, so bindings do not write back.</summary>
    protected bool IsApplying { get; private set; }
    /// <summary>Every finding, the quiet tier included.</summary>
    [Reactive]
    public partial IReadOnlyList<GroupIssue> Issues { get; private set; } = [];
    /// <summary>The findings the footer listing owns: reported ones, plus errors without a displayed field.</summary>
    [Reactive]
    public partial IReadOnlyList<GroupIssue> ListedIssues { get; private set; } = [];
    /// <summary>Whether any finding is an error.</summary>
    [Reactive]
    public partial bool HasErrors { get; private set; }
    /// <summary>Whether the group's form is shown.</summary>
    [Reactive]
    public partial bool IsExpanded { get; set; }
    /// <summary>Fires when the setup this control authors changes - the re-validation trigger for geometry.</summary>
    public virtual IObservable<Unit> SetupChanged => Changed
        .Where(change => change.PropertyName is not nameof(Issues)
            and not nameof(ListedIssues)
            and not nameof(HasErrors)
            and not nameof(IsExpanded)
            && AffectsSetup(change.PropertyName))
        .Select(_ => Unit.Default);
    /// <summary>
    /// Whether a raw property change is state the setup validation depends on. Defaults to any change; groups
    /// narrow it to the keys their setup builder reads, so derived display properties do not re-validate.
    /// </summary>
    /// <param name="propertyName">The changed property.</param>
    /// <returns>True to fire <see cref="SetupChanged"/>.</returns>
    protected virtual bool AffectsSetup(string propertyName) => true;
    /// <summary>
    /// Files the latest validation issues: fields that display a matching error mark themselves, and only the
    /// remaining findings - warnings and uncatalogued issues - are listed. Skips identical collections so the
    /// panels' debounced re-validation cannot make the view models fire change events for nothing.
    /// </summary>
    /// <param name="issues">Validation findings.</param>
    internal void SetIssues(IReadOnlyList<GroupIssue> issues)
    {
        // Throws ArgumentNullException on a null list, so an empty list is the only way to clear
        // the findings.
        ArgumentNullException.ThrowIfNull(issues);
        // An equal sequence returns before any property is set, so a re-run of validation with the
        // same findings raises no change notifications at all.
        if (Issues.SequenceEqual(issues))
            return;

        // Issues is assigned before HasErrors and the field marks, so a subscriber to Issues sees
        // HasErrors still holding the previous value.
        Issues = issues;
        HasErrors = issues.Any(issue => issue.IsError);
        SetFieldErrors(issues);
        List<GroupIssue> listed = [];
        // Warnings are always listed; an error is listed only when no field in this group has its
        // key, so every error ends up either on a field or in the footer, never in both.
        listed.AddRange(issues.Where(issue => !issue.IsError || !ShowsOnAField(issue.Field)));
        ListedIssues = new DynamicData.Binding.ObservableCollectionExtended<GroupIssue>(listed);
    }

    /// <summary>
    /// Keys are compared ordinally, so a finding whose field differs from a catalogue key only in
    /// case is not placed on a field and is listed instead.
    /// </summary>
    internal virtual bool ShowsOnAField(string field) =>
        Fields.Any(state => string.Equals(state.Key, field, StringComparison.Ordinal));

    /// <summary>
    /// Marks each displayed field with its error, clearing the rest. Errors without a displayed field land in
    /// the footer listing instead.
    /// </summary>
    /// <param name="issues">Validation findings.</param>
    internal virtual void SetFieldErrors(IReadOnlyList<GroupIssue> issues)
    {
        ArgumentNullException.ThrowIfNull(issues);
        // Only errors are passed on; warnings never mark a field.
        Fields.SetValidationErrors(issues.Where(issue => issue.IsError).Select(issue => (issue.Field, issue.Message)));
    }
    /// <summary>
    /// Runs a state write with <see cref="IsApplying"/> set for its duration.
    /// </summary>
    /// <param name="write">The write.</param>
    protected void ApplyCore(Action write)
    {
        ArgumentNullException.ThrowIfNull(write);
        // The flag is raised before the write, so every property change the write causes can
        // already see it set.
        IsApplying = true;
        try
        {
            write();
        }
        finally
        {
            // Resetting in finally keeps the flag from staying set when the write throws, which
            // would otherwise leave the bindings silenced for good.
            IsApplying = false;
        }
    }
}

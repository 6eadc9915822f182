using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// One validation message attached to the page section it belongs to, so a section can be
/// expanded at the problem rather than in a single global list.
/// </summary>
public sealed record GroupIssue(
    OptionGroup Group,
    string Field,
    string Message,
    ValidationSeverity Severity)
{
    /// <summary>True for an error — the setup cannot be inscribed until it is resolved.</summary>
    public bool IsError => Severity == ValidationSeverity.Error;

    /// <summary>True for a warning, which does not stop the export.</summary>
    public bool IsWarning => Severity == ValidationSeverity.Warning;

    /// <summary>True for information.</summary>
    public bool IsInformation => Severity == ValidationSeverity.Information;

    /// <summary>Labels an engine issue with its page section.</summary>
    internal static GroupIssue From(ValidationIssue issue)
    {
        ArgumentNullException.ThrowIfNull(issue);
        // The section comes from the field path alone; an empty or unknown field lands in General
        // rather than failing.
        return new GroupIssue(
            ValidationGroupResolver.Resolve(issue.Field),
            issue.Field,
            issue.Message,
            issue.Severity);
    }
}

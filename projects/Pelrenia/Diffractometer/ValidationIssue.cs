using System.Linq;

namespace Pelrenia.Diffractometer
{
    /// <summary>One finding from validating a <see cref="DiffractometerSetup"/>.</summary>
    public sealed record ValidationIssue(string Field, string Message, ValidationSeverity Severity);

    /// <summary>How serious a <see cref="ValidationIssue"/> is.</summary>
    public enum ValidationSeverity { Error, Warning, Information }
}

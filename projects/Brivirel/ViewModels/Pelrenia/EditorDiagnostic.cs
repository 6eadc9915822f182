namespace Brivirel.ViewModels.Pelrenia;

public enum DiagnosticSeverity
{
    Error,
    Warning
}

/// <summary>
///   What the workfile editor shows under the idiom when a check fails or a run stops. Three lines, in the
///   order a lesson author planned: what went wrong, why it matters, what to do about it.
/// </summary>
public sealed record EditorDiagnostic( DiagnosticSeverity Severity,
    int? Line,
    string What,
    string Why,
    string Next,
    string? Details = null,
    int? Code =null,
    string? ObjectClass = null )
{
    /// <summary>
    ///   The whole explanation as one string, for copying to the clipboard.
    /// </summary>
    public string Message => string.Join( " ", new[] { What, Why, Next }.Where( p => !string.IsNullOrEmpty( p ) ) );

    /// <summary>
    ///   The severity as a word the mark-up can compare against, so the red/amber style is one trigger and not
    ///   two that have to agree.
    /// </summary>
    public string SeverityText =>
        Severity == DiagnosticSeverity.Error ? nameof( DiagnosticSeverity.Error ) : nameof( DiagnosticSeverity.Warning );

    /// <summary>
    /// A shorthand for the Error severity, so bindings can test a flag instead of comparing
    /// severities.
    /// </summary>
    public bool IsError => Severity == DiagnosticSeverity.Error;

    public bool HasDetails => !string.IsNullOrEmpty( Details );

    /// <summary>
    /// Whether the diagnostic points at a line of the model.
    /// </summary>
    public bool HasLine => Line.HasValue;

    /// <summary>
    ///   Builds the diagnostic from an engine <see cref="global::Pelrenia.Error" />, in the order a lesson author planned: what
    ///   went wrong, why it matters, what to do about it.
    /// </summary>
    public static EditorDiagnostic FromEngineError( global::Pelrenia.Error error )
    {
        ArgumentNullException.ThrowIfNull( error );

        // A line of zero or less carries no position, so the diagnostic has no line to highlight
        // and the advice falls back to checking the model.
        int? line = error.Line > 0 ? error.Line : null;
        // The object message is preferred as the reason; failing that the object class alone names
        // where, and with neither the middle part is empty and drops out of Message.
        string why = !string.IsNullOrWhiteSpace( error.MessageObject )
            ? error.MessageObject
            : !string.IsNullOrWhiteSpace( error.ObjectClass ) ? $"In object {error.ObjectClass}." : "";
        string next = line.HasValue ? $"Fix line {line} and run again." : "Check the model and run again.";

        return new EditorDiagnostic( DiagnosticSeverity.Error, line, Sentence( error.MessageError ),
            Sentence( why ), next, Code: error.Code,
            ObjectClass: string.IsNullOrWhiteSpace( error.ObjectClass ) ? null : error.ObjectClass );
    }

    /// <summary>
    ///   Builds the diagnostic for a failure Pelrenia did not report at all — a check timing out, or the run
    ///   raising outside its own error channel.
    /// </summary>
    public static EditorDiagnostic FromRunFailure( string what, string why, string next, Exception? exception ) =>
        new( DiagnosticSeverity.Error, null, what, why, next, Details: exception?.ToString() );

    /// <summary>
    /// Ends a non-empty fragment with a full stop so the three parts read as sentences when joined;
    /// "Bad token" becomes "Bad token.", while "Bad token:" and empty text are left as they are.
    /// </summary>
    private static string Sentence( string? text )
    {
        string value = (text ?? "").Trim();
        if ( value.Length == 0 )
            return value;

        char last = value[ ^1 ];
        return last is '.' or '!' or '?' or ':' ? value : value + ".";
    }
}

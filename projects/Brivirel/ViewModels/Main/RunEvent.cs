namespace Brivirel.ViewModels.Main
{
    /// <summary>
    /// What the run bar shows while a model is being interpreted ('I'), refined cycle by cycle ('S'), refined until it converges ('W'), refined as a sequence
    /// of walks ('M'), refined automatically ('T'), or having its cached objects rebuilt ('r').
    /// </summary>
    public abstract record RunEvent(char Mode);

    /// <summary>A run has begun: the update count is reset and the elapsed clock starts.</summary>
    public sealed record RunStarted(char Mode) : RunEvent(Mode);

    /// <summary>An engine update has been published and χ² — the only measure an update carries — is refreshed.</summary>
    public sealed record RunProgress(char Mode, double? Chi2) : RunEvent(Mode);

    /// <summary>
    /// The run could not happen because of a syntax error, and the attention bar reports the failure with
    /// the offending line where one could be found.
    /// </summary>
    public sealed record RunFailed(char Mode, int? Line, string Message) : RunEvent(Mode);
}

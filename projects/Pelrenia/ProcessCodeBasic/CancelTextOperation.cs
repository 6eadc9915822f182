namespace Pelrenia.ProcessCodeBasic;

/// <summary>Stops a long text operation of the text services (a formatting of the whole text) once cancelled.</summary>
public sealed class CancelTextOperation : CancellationTokenSource;

namespace Pelrenia.Objects;

/// <summary>Where the optimizer's diagnostics are written: the terminal of the run.</summary>
public interface IDiagnosticsSink
{
    void TerminalWrite(ref int terminalLevel, ref string message);
}

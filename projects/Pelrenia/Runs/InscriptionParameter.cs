namespace Pelrenia.Runs;

/// <summary>
/// One numeric parameter of an inscription: where it sits, its value, its esd
/// and whether it is refinable.
/// </summary>
/// <param name="Path">Slash path to the parameter, in the editor's operand syntax.</param>
/// <param name="Value">The parameter's value.</param>
/// <param name="Esd">Esd, when one is held for this parameter.</param>
/// <param name="CorrectedEsd">Esd after correction, when one is held.</param>
/// <param name="Refinable">False for a parameter that is not refined.</param>
public sealed record InscriptionParameter(
    string Path,

    double Value,

    double? Esd,

    double? CorrectedEsd,

    bool Refinable);

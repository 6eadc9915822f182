namespace Brivirel.Models.Basic;

/// <summary>
/// Which part of a model is being inserted into another.
/// </summary>
public enum ModelInsertionKind
{
    /// <summary>
    /// Names the part being inserted; insertion behaviour is chosen by the consumers.
    /// </summary>
    DataFiles,

    Phases,

    ExperimentalChildren,

    WholeExperimental
}

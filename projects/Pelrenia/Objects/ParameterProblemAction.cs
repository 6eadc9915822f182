namespace Pelrenia.Objects;

/// <summary>The corrective action of a systematic parameter problem hook — the three dispositions every problem
/// preset reports, whatever the mechanism that selected them.</summary>
public enum ParameterProblemAction : byte
{
    /// <summary>Step the parameter up.</summary>
    Increase,

    /// <summary>Step the parameter down.</summary>
    Decrease,

    /// <summary>No directional step: the parameter is replaced by a random value.</summary>
    Change,
}

namespace Pelrenia.Results;

/// <summary>Questions about a results pass that decide what can be done with it.</summary>
public interface IResultsServices
{
    /// <summary>True when the phase has a full cell, a space group and atoms, so it can be written as CIF.</summary>
    bool HasCompleteCrystallographicInfo(ResultsPhase phase);
}

public sealed class ResultsServices : IResultsServices
{
    public bool HasCompleteCrystallographicInfo(ResultsPhase phase)
        => phase?.Cell is { } cell
           && cell.A.HasValue && cell.B.HasValue && cell.C.HasValue
           && cell.Alpha.HasValue && cell.Beta.HasValue && cell.Gamma.HasValue
           && (!string.IsNullOrWhiteSpace(cell.SGHM) || !string.IsNullOrWhiteSpace(cell.SGHall))
           && cell.Atoms is { Count: > 0 };
}

namespace Brivirel.ViewModels.Base;

/// <summary>
/// Starts a Pelrenia run from a page other than the run bar.
/// </summary>
public interface IRunStarter {

    /// <summary>Whether a walk run can start now.</summary>
    IObservable<bool> CanWalkChanges { get; }

    Task WalkAsync();
}

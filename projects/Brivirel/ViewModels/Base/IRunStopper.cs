namespace Brivirel.ViewModels.Base;

/// <summary>
/// The state of the running Pelrenia run, for pages that offer to stop it.
/// </summary>
public interface IRunStopper {

    IObservable<bool> IsRunningChanges { get; }
}

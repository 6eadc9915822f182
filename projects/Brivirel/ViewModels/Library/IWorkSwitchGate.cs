namespace Brivirel.ViewModels.Library;
/// <summary>
/// Asked before the active work changes while a Pelrenia run may be going on (the run orchestrator).
/// </summary>
public interface IWorkSwitchGate
{
	/// <returns>True if the switch can go ahead; false if the user keeps the current run.</returns>
	Task<bool> ConfirmWorkSwitchWhileRunningAsync();
}

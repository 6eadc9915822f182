namespace Brivirel.ViewModels.Base;

/// <summary>
/// Reads the model's objects again (a run that interprets without refining).
/// </summary>
public interface IObjectsReloader {

    Task ReloadObjectsAsync();
}

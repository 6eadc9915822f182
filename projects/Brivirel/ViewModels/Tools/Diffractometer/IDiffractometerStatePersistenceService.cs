/*
 * Loads and saves the diffractometer options state, addressed by a folder path.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer;

public interface IDiffractometerStatePersistenceService
{
    Options.DiffractometerOptionsState Load(string folder);
    void Save(string folder, Options.DiffractometerOptionsState state);
}

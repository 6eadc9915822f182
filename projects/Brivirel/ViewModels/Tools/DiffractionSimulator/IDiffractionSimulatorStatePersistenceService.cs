/*
 * Contract for loading and saving the diffraction simulator's state, addressed by a folder path.
 */
namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public interface IDiffractionSimulatorStatePersistenceService
{
    DiffractionSimulatorState Load(string folder);
    void Save(string folder, DiffractionSimulatorState state);
}

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>
/// Records where the current crystal came from, so a restore knows which source to reload.
/// </summary>
public enum CrystalSourceKind
{
    Editor,
    Preset,
    MyCrystals,
    Cod,
    ActiveWork,
    SpaceGroup,
}

/// <summary>
/// Loads and saves the crystallography tool's state in the given folder.
/// </summary>
public interface ICrystallographyStatePersistenceService
{
    CrystallographyState Load(string folder);
    void Save(string folder, CrystallographyState state);
}

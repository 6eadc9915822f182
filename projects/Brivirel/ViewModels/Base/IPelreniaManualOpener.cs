namespace Brivirel.ViewModels.Base;

/// <summary>
/// Opens the Pelrenia manual.
/// </summary>
public interface IPelreniaManualOpener {

    Task OpenPelreniaManualAsync();
}

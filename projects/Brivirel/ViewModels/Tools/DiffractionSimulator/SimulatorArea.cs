/*
 * Names the diffraction simulator's regions, with None as an extra, empty choice.
 */
namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public enum SimulatorArea
{
    None,
    Structure,
    Pattern,
    Argand,
    Planes,
    Acquisition,
}

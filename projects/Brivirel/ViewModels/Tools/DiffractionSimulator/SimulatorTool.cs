/*
 * Editing tools in the simulator: move atom, bond, torsion and group.
 */
namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public enum SimulatorTool
{
    MoveAtom,
    Bond,
    Torsion,
    Group,
}

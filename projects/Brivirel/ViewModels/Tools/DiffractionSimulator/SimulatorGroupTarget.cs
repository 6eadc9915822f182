/*
 * Atom groupings the simulator can target: molecules or coordination polyhedra.
 */
namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

public enum SimulatorGroupTarget
{
    Molecule,
    CoordinationPolyhedron,
}

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Everything one structure display needs from a results store: the unit cell, the to-be
/// shown output's describer, and the slice snapshots the views hold rather than model
/// objects. A record, so a freshly built value still registers as a change.
/// </summary>
/// <param name="Structure">The unit cell, with its symmetry operations to expand it by.</param>
/// <param name="Describer">The output to read the atoms and sites from (cloned).</param>
/// <param name="BondCandidates">
/// The output's bond endpoints as crystalline coordinates, widening the displayer's own
/// slim candidate snapshot: taken from FIND_TYPE's SITES arrays when a result has no
/// applicable polyhedra and so no complete atom list (theory oxide results), and used
/// only to recover a saved polyhedron selection's species endpoints there.
/// Optional; entries are validated on read like the other body snapshots.
/// </param>
/// <param name="Coordination">
/// Where the coordination tab reads its bond lengths and electronegativities from; see
/// <see cref="ICoordinationShellSource"/>.
/// </param>
internal sealed record ResultsStructureInput(Viewer3D.Crystal.CrystalStructure                   Structure,
                                             ICrystalStructureDescriber                          Describer,
                                             StructureDisplacements                              Displacements = null,
                                             StructurePolyhedra                                  Polyhedra     = null,
                                             Func<IReadOnlyList<Viewer3D.Crystal.CrystalBond>>   BondCandidates = null,
                                             ICoordinationShellSource                            Coordination  = null);

/// <summary>
/// One structural output's atom and site comments as plain lattice-coordinate arrays,
/// the slim bond-candidate snapshot the displacement displayer keeps between examples,
/// so the results subviews share the one Pelrenia describer snapshot instead of keeping
/// it alive themselves. Also the known-atom body templates served to the structure view
/// while a populated output cannot be keyed by atom type, though a cousin of the same
/// modelled structure may key one.
/// </summary>
/// <param name="Label">The site's comment, unique within the output.</param>
/// <param name="Type">The atom type as written, with its upper-case report labels folded to lower case.</param>
/// <param name="Positions">Fractional coordinates, one triple per atom of the site.</param>
/// <param name="AtomOf">The source line of each atom, parallel to <paramref name="Positions"/>.</param>
/// <param name="OffsetOf">The periodic-image shift of each atom, parallel to <paramref name="Positions"/>.</param>
internal sealed record BondCandidateSite(string                            Label,
                                         string                            Type,
                                         double[][]                        Positions,
                                         int[]                             AtomOf,
                                         Viewer3D.Crystal.LatticeShift[]   OffsetOf);

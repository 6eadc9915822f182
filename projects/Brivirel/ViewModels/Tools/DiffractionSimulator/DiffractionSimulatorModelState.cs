/*
 * Mirrors a parsed structure model as nullable record state and converts it back. From copies the
 * model's lattice, sites, occupants and rigid bodies into new lists and arrays. ToModel checks the
 * state and rebuilds a StructureModel. It returns null when the space group, the lattice or any
 * site is missing or malformed. Rigid bodies are rebuilt after the sites, because their site
 * indices are checked against the final site count. A bad body is dropped rather than failing the
 * whole model.
 */
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
///     Pure state mirror of a parsed structure model. Equatable for undo/redo snapshots, and
///     round-trips back to a <see cref="StructureModel"/> for the simulation pipeline. The factory
///     enumerates the model into new collections up front rather than sharing backing references.
/// </summary>
public sealed record DiffractionSimulatorModelState
{
    public int? SpaceGroupIndex { get; init; }
    public double[]? Lattice { get; init; }
    public List<DiffractionSimulatorSiteState>? Sites { get; init; }

    /// <summary>
    /// A model with no rigid bodies, or an empty list, maps to null, which matches RigidBodiesFor
    /// returning null when no body survives.
    /// </summary>
    public static DiffractionSimulatorModelState From(StructureModel model) => new()
    {
        SpaceGroupIndex = model.SpaceGroupIndex,
        Lattice = model.Lattice.ToArray(),
        Sites = model.Sites.Select(s => new DiffractionSimulatorSiteState
            {
                Label = s.Label,
                Position = [s.X, s.Y, s.Z],
                Occupants = s.Occupants
                    .Select(o => new DiffractionSimulatorOccupantState { Element = o.Element, Occupancy = o.Occupancy })
                    .ToList(),
                Uiso = s.Uiso,
                Uanis = s.Uanis?.ToArray(),
            })
            .ToList(),
        RigidBodies = model.RigidBodies is { Count: > 0 } bodies
            ? bodies
                .Select(b => new DiffractionSimulatorRigidBodyState
                {
                    Name = b.Name,
                    OriginSite = b.OriginSite,
                    Members = b.Members
                        .Select(m => new DiffractionSimulatorRigidMemberState { Site = m.Site, Symmetry = m.Symmetry })
                        .ToList(),
                    Rotation = b.Rotation.ToArray(),
                    Shift = b.Shift.ToArray(),
                    Distortion = b.Distortion?.ToArray(),
                    ReferenceCell = b.ReferenceCell?.ToArray(),
                })
                .ToList()
            : null,
    };

    public List<DiffractionSimulatorRigidBodyState>? RigidBodies { get; init; }

    /// <summary>
    /// Bad bodies are skipped one by one rather than rejecting the model. For example, with
    /// siteCount 4, an origin or member index of 4 or -1 drops that body.
    /// </summary>
    private IReadOnlyList<StructureRigidBody>? RigidBodiesFor(int siteCount)
    {
        if (RigidBodies is null)
        {
            return null;
        }

        List<StructureRigidBody> bodies = [];
        foreach (DiffractionSimulatorRigidBodyState state in RigidBodies)
        {
            if (string.IsNullOrWhiteSpace(state.Name)
                || state.OriginSite is not { } origin
                || origin < 0 || origin >= siteCount
                || state.Members is not { Count: > 0 } members)
            {
                continue;
            }

            // Every member needs a site index in range; one bad member drops the whole body.
            if (members.Any(m => m.Site is not { } s || s < 0 || s >= siteCount))
            {
                continue;
            }

            if (state.Rotation is not { Length: 3 } rotation)
            {
                continue;
            }

            if (state.Shift is not { Length: 3 } shift)
            {
                continue;
            }

            // A null distortion passes, because the pattern only matches a non-null array of the
            // wrong length.
            if (state.Distortion is { Length: not 1 and not 6 })
            {
                continue;
            }

            // A malformed reference cell does not drop the body; it is passed on as null. To be
            // kept, all six values must be finite and the first three must be positive.
            double[]? referenceCell = state.ReferenceCell is { Length: 6 } rc
                && rc.All(double.IsFinite)
                && rc[0] > 0 && rc[1] > 0 && rc[2] > 0
                    ? rc
                    : null;

            // The null-forgiving m.Site is safe here because the member check above already
            // rejected null sites; a missing symmetry becomes an empty string.
            bodies.Add(new StructureRigidBody(
                state.Name,
                origin,
                members
                    .Select(m => new StructureRigidMember(m.Site!.Value, m.Symmetry ?? string.Empty))
                    .ToList(),
                rotation,
                shift,
                state.Distortion,
                referenceCell));
        }

        // Returns null rather than an empty list when nothing survives.
        return bodies.Count > 0 ? bodies : null;
    }

    /// <summary>Converts this state to an immutable <see cref="StructureModel"/>, or <c>null</c> when malformed.</summary>
    public StructureModel? ToModel()
    {
        // Any of these three being missing rejects the model outright.
        if (SpaceGroupIndex is not { } spaceGroup ||
            Lattice is not { Length: 6 } lattice ||
            Sites is not { Count: > 0 })
        {
            return null;
        }

        List<StructureSite> sites = new(Sites.Count);
        foreach (DiffractionSimulatorSiteState site in Sites)
        {
            // Unlike rigid bodies, one malformed site makes the whole conversion return null.
            if (site.Position is not { Length: 3 } pos)
            {
                return null;
            }

            // Each occupant needs a non-blank element and an occupancy value.
            if (site.Occupants is not { Count: > 0 } occupants ||
                occupants.Any(o => string.IsNullOrWhiteSpace(o.Element) || o.Occupancy is null))
            {
                return null;
            }

            // A missing label becomes empty and a missing Uiso becomes 0. Uanis is kept only when
            // it has exactly six values, otherwise it becomes null.
            sites.Add(new StructureSite(
                site.Label ?? string.Empty,
                pos[0], pos[1], pos[2],
                occupants.Select(o => new SiteOccupant(o.Element!, o.Occupancy!.Value)).ToList(),
                site.Uiso ?? 0,
                site.Uanis is { Length: 6 } ua ? ua : null));
        }

        // sites.Count always equals Sites.Count here, since any bad site returned earlier;
        // rigid-body indices are checked against it.
        return new StructureModel(spaceGroup, lattice, sites, RigidBodiesFor(sites.Count));
    }
}

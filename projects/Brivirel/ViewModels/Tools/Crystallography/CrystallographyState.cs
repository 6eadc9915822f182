#nullable enable

namespace Brivirel.ViewModels.Tools.Crystallography
{
    // Immutable snapshot of the Crystallography tool state: the customizations, the declared
    // source of the last load and the view parameters.
    public sealed record CrystallographyState
    {
        // Whether the customizations are kept between sessions.
        public bool RememberCustomizationsBetweenSessions { get; init; }

        // Full customizations of the tool.
        public CrystallographyCustomizations Customizations { get; init; }

        // The cell as free text.
        public string? CellText { get; init; }

        // The declared source of the last load.
        public CrystalSourceKind? Source { get; init; }

        // Key identifying the loaded structure within its source.
        public string? PresetKey { get; init; }

        // Header line label at the time of the load.
        public string? SourceLabel { get; init; }

        // Whether the loaded structure had been edited at save time.
        public bool? IsEdited { get; init; }

        /// <summary>
        /// Packing fraction for the powder sample. As with the other nullable members, null means
        /// the snapshot carries no value for this setting, which is different from a stored zero.
        /// </summary>
        public double? PowderPackingFraction { get; init; }

        /// <summary>
        /// Density declared for the loaded structure. Null means none was saved.
        /// </summary>
        public double? DeclaredDensity { get; init; }

        // ---- View parameters ----

        // Radiation name.
        public string? Radiation { get; init; }

        // 2θ measurement angle.
        public double? TwoTheta { get; init; }

        // Drawing style name.
        public string? Style { get; init; }

        // Unit-cell repeat counts.
        public int? RepeatA { get; init; }
        /// <summary>
        /// Repeat count along the second cell axis. It is stored separately from RepeatA, so each
        /// axis can be null on its own.
        /// </summary>
        public int? RepeatB { get; init; }
        /// <summary>
        /// Repeat count along the third cell axis.
        /// </summary>
        public int? RepeatC { get; init; }

        // Show atoms touching the unit-cell border from the neighbouring cells.
        public bool? ShowBoundaryAtoms { get; init; }

        // Fill incomplete coordination spheres with the missing atoms.
        public bool? CompleteCoordination { get; init; }

        // Annotate atoms with element symbols.
        public bool? ShowLabels { get; init; }

        // Atom-ball size-ratio slider value.
        public double? BallScale { get; init; }

        // true = perspective camera, false = orthographic.
        public bool? IsPerspective { get; init; }

        // Constrain visible atoms to a sphere.
        public bool? IsSphere { get; init; }

        // Sphere radius.
        public double? SphereRadius { get; init; }

        // Sphere centre offset.
        public double? SphereCenterX { get; init; }
        /// <summary>
        /// Y component of the sphere centre offset. The three components are independent nullables,
        /// so a partial centre is representable.
        /// </summary>
        public double? SphereCenterY { get; init; }
        /// <summary>
        /// Z component of the sphere centre offset.
        /// </summary>
        public double? SphereCenterZ { get; init; }

        // Bond length that decides which atom pairs get a bond.
        public double? MaxBondLength { get; init; }
    }
}

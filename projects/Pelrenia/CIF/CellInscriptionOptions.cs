using System;
using System.Collections.Generic;

namespace Pelrenia.CIF
{
    /// <summary>
    /// The behavioural tunables for cell inscription (indexing) and its validation layer,
    /// held as a plain value object so the indexing logic takes defaults instead of embedding literals.
    /// </summary>
    /// <remarks>
    /// The wavelength (1.5405929 Å, CuKα1) is a default here; callers that
    /// supply a different wavelength override <see cref="Lambda"/>.
    /// </remarks>
    public sealed record CellInscriptionOptions
    {
        /// <summary>The default X-ray wavelength (CuKα1), in Angstroms.</summary>
        public const double CuKAlpha1 = 1.5405929;

        /// <summary>X-ray wavelength used by the cell inscription. Default <see cref="CuKAlpha1"/>.</summary>
        public double Lambda { get; init; } = CuKAlpha1;

        /// <summary>Powder packing fraction. Default <c>1</c>.</summary>
        public double PowderPackingFraction { get; init; } = 1.0;

        /// <summary>Declared density. Default <c>null</c>.</summary>
        public double? DeclaredDensity { get; init; } = null;

        /// <summary>2θ values. Default none.</summary>
        public IReadOnlyList<double> TwoThetas { get; init; } = Array.Empty<double>();

        /// <summary>Path to the bond-valence table. Default <c>null</c>.</summary>
        public string BondValenceTablePath { get; init; } = null;

        /// <summary>Show reflections only down to this d-spacing (Å). Default <c>null</c>.</summary>
        public double? ReflectionDMin { get; init; } = null;
    }
}

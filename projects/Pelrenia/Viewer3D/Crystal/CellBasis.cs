using System.Numerics;

namespace Viewer3D.Crystal;

/// <summary>
/// The three lattice vectors and their inverse, precomputed once per cell.
/// A flat or empty cell is invalid, and every mapping through it gives zero.</summary>
internal readonly struct CellBasis
{
    /// <summary>
    /// The matrix whose columns are the three lattice vectors, and its inverse,
    /// whose rows map a Cartesian point back to its (a, b, c) multiples with one
    /// multiply-add per output instead of a nine-term solve.</summary>
    private readonly double m00, m01, m02, m10, m11, m12, m20, m21, m22;
    /// <summary>
    /// The inverse is stored row by row, so each fractional coordinate is one row dotted with the
    /// Cartesian point.
    /// </summary>
    private readonly double n00, n01, n02, n10, n11, n12, n20, n21, n22;

    /// <summary>A cell whose squared volume ratio is this or less counts as flat.</summary>
    private const double FlatRatioSquared = 1e-6;

    /// <summary>The sine of 120 degrees, spared a runtime transcendental.</summary>
    private const double Sin120 = 0.8660254037844386;

    /// <summary>
    /// Whether the cell is a usable cell.  An exactly coplanar triple gives a
    /// zero or rounding-scale determinant, and inverting it would spray
    /// infinities through every mapped position; false says so instead.</summary>
    public bool Valid { get; }

    /// <summary>The smallest lattice-vector length.</summary>
    public double MinEdge { get; }

    /// <summary>The cell's volume in cubic angstroms; zero when the cell is empty.</summary>
    public double Volume { get; }

    private CellBasis(ReadOnlySpan<double> basis, double volume, double minEdge)
    {
        double ax = basis[0], ay = basis[1], az = basis[2];
        double bx = basis[3], by = basis[4], bz = basis[5];
        double cx = basis[6], cy = basis[7], cz = basis[8];
            m00=ax; m10=ay; m20=az; m01=bx; m11=by; m21=bz; m02=cx; m12=cy; m22=cz;
        // Rows of the inverse are b×c, c×a and a×b over the determinant: M⁻¹ = adj(M)/det.
        n00=(by*cz-bz*cy)/volume; n01=(bz*cx-bx*cz)/volume; n02=(bx*cy-by*cx)/volume;
        n10=(cy*az-cz*ay)/volume; n11=(cz*ax-cx*az)/volume; n12=(cx*ay-cy*ax)/volume;
        n20=(ay*bz-az*by)/volume; n21=(az*bx-ax*bz)/volume; n22=(ax*by-ay*bx)/volume;
        Volume=volume; MinEdge=minEdge; Valid=true;
    }

    /// <summary>The determinant of the three lattice vectors; zero for an empty cell.</summary>
    public static double Determinant(ReadOnlySpan<double> basis) =>
        basis[0] * (basis[4] * basis[8] - basis[5] * basis[7])
        - basis[1] * (basis[3] * basis[8] - basis[5] * basis[6])
        + basis[2] * (basis[3] * basis[7] - basis[4] * basis[6]);

    /// <summary>The inverted cell, or an invalid one (which round-trips nothing) for a
    /// determinant that is not positive — a left-handed cell (a negative determinant)
    /// would scale the inverse negative and mirror every round-trip through it.</summary>
    public static CellBasis FromVectors(ReadOnlySpan<double> basis)
    {
        double det = Determinant(basis);
        double edgeA = Length(basis[0], basis[1], basis[2]), edgeB = Length(basis[3], basis[4], basis[5]), edgeC = Length(basis[6], basis[7], basis[8]);
        // A zero or negative determinant, or edges whose product overflows, yields the default
        // struct, whose Valid is false and whose stored numbers are all zero.
        if (!double.IsFinite(det) || det <= 0 || !double.IsFinite(edgeA * edgeB * edgeC))
            return default;
        // The volume over the product of the edge lengths; only a cell whose
        // ratio is at rounding scale counts as flat.
        double ratio = det / (edgeA * edgeB * edgeC);
        // The ratio is the product of the sines the cell's angles make, so it is 1 for a cube and
        // falls toward 0 as the vectors flatten; 1e-6 squared means a ratio of 0.001 or less is
        // refused.
        if (ratio * ratio <= FlatRatioSquared) return default;
        return new CellBasis(basis, det, Math.Min(edgeA, Math.Min(edgeB, edgeC)));
    }

    /// <summary>Build a primitive cell from crystallographic edges and angles, in degrees.</summary>
    public static CellBasis FromParameters(double a, double b, double c,
                                           double alpha, double beta, double gamma,
                                           CrystalLattice lattice)
    {
        Span<double> basis = stackalloc double[9];
        switch (lattice)
        {
            case CrystalLattice.Triclinic:
            {
                double cosAlpha = Cos(alpha), sinAlpha = Sin(alpha, cosAlpha);
                double cosBeta = Cos(beta);
                // This is the standard triclinic construction with c along z and b in the yz
                // plane; for alpha = beta = gamma = 90 the cosine is 0 and zy is 1, giving a along
                // x.
                double cosine = (Cos(gamma) - cosAlpha * cosBeta) / sinAlpha;
                // Rounding can push the radicand a hair below zero for nearly flat angle sets;
                // clamping keeps Sqrt from returning NaN, and the flatness test then decides.
                double zy = Math.Sqrt(Math.Max(0, 1 - cosBeta * cosBeta - cosine * cosine));
                Set(basis, a * zy, a * cosine, a * cosBeta, 0, b * sinAlpha, b * cosAlpha, 0, 0, c);
                break;
            }
            case CrystalLattice.MonoclinicUniqueB:
            {
                double cosBeta = Cos(beta);
                // Here a lies along y and b along z, with c in the xy plane at angle beta from b.
                Set(basis, 0, a, 0, 0, 0, b, c * Sin(beta, cosBeta), c * cosBeta, 0);
                break;
            }
            case CrystalLattice.MonoclinicUniqueC:
            {
                double cosGamma = Cos(gamma);
                Set(basis, a * Sin(gamma, cosGamma), a * cosGamma, 0, 0, b, 0, 0, 0, c);
                break;
            }
            case CrystalLattice.MonoclinicUniqueA:
            {
                double cosAlpha = Cos(alpha);
                Set(basis, 0, 0, a, b * Sin(alpha, cosAlpha), b * cosAlpha, 0, 0, c, 0);
                break;
            }
            case CrystalLattice.Orthorhombic:
            case CrystalLattice.Tetragonal:
            case CrystalLattice.Cubic:
                Set(basis, a, 0, 0, 0, b, 0, 0, 0, c);
                break;
            case CrystalLattice.Rhombohedral:
            {
                // Three equal vectors at 120° around the z axis, each of in-plane
                // length a * sqrt(2/3(1 − cos α)) and a common height.
                double cosAlpha = Cos(alpha);
                // For alpha = 90 the in-plane length is a·sqrt(2/3) ≈ 0.816a and the height
                // a·sqrt(1/3) ≈ 0.577a, and their squares sum to a², so each vector keeps length
                // a.
                double hexA = a * Math.Sqrt(2.0 / 3.0 * (1 - cosAlpha));
                double hexC = a * Math.Sqrt(1 - 2.0 / 3.0 * (1 - cosAlpha));
                double half = hexA / 2, toothW = Math.Sqrt(3.0) / 2 * hexA;
                // The three vectors sit at 240°, 0° and 120° in the xy plane, sharing height hexC.
                Set(basis, -half, -toothW, hexC, hexA, 0, hexC, -half, toothW, hexC);
                break;
            }
            case CrystalLattice.Hexagonal:
                // This fixes gamma at 120° whatever angles were passed, with a at 120° from b
                // along y.
                Set(basis, a * Sin120, a * -0.5, 0, 0, b, 0, 0, 0, c);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(lattice), lattice, "Unknown lattice.");
        }
        return FromVectors(basis);
    }

    /// <summary>The cell parameters of basis vectors — lengths in angstroms, angles in degrees.</summary>
    public static (double A, double B, double C, double Alpha, double Beta, double Gamma) Parameters(ReadOnlySpan<double> basis)
    {
        double la = Length(basis[0], basis[1], basis[2]), lb = Length(basis[3], basis[4], basis[5]), lc = Length(basis[6], basis[7], basis[8]);
        return (la, lb, lc,
            Angle(basis[3], basis[4], basis[5], basis[6], basis[7], basis[8], lb, lc),
            Angle(basis[0], basis[1], basis[2], basis[6], basis[7], basis[8], la, lc),
            Angle(basis[0], basis[1], basis[2], basis[3], basis[4], basis[5], la, lb));
    }

    /// <summary>
    /// Exact values for 90 and 120 degrees keep those common angles free of rounding, so an
    /// orthogonal axis gets an exact zero component.
    /// </summary>
    private static double Cos(double degrees) =>
        degrees is 90 ? 0 :
        degrees is 120 ? -0.5 :
        Math.Cos(degrees * (Math.PI / 180));

    /// <summary>
    /// Taking the positive root assumes an angle between 0 and 180 degrees.
    /// </summary>
    private static double Sin(double degrees, double cos) =>
        degrees is 120 ? Sin120 : Math.Sqrt(1 - cos * cos);

    private static void Set(Span<double> v,
        double ax, double ay, double az, double bx, double by, double bz, double cx, double cy, double cz)
    {
        (v[0], v[1], v[2]) = (ax, ay, az);
        (v[3], v[4], v[5]) = (bx, by, bz);
        (v[6], v[7], v[8]) = (cx, cy, cz);
    }

    private static double Length(double x, double y, double z) => Math.Sqrt(x * x + y * y + z * z);

    private static double Angle(double ux, double uy, double uz,
        double vx, double vy, double vz, double lu, double lv) =>
        Math.Acos(Math.Clamp((ux * vx + uy * vy + uz * vz) / (lu * lv), -1, 1)) * 180 / Math.PI;

    /// <summary>The lengths of the three reciprocal vectors — the a*, b*, c* axis lengths.
    /// Rows of the inverse cell are b×c, c×a, a×b over the volume, so their lengths are
    /// the face areas divided by the volume: a* = |b×c| / V.</summary>
    public (double A, double B, double C) ReciprocalLengths() =>
        !Valid ? (0, 0, 0) :
            (Length(n00, n01, n02), Length(n10, n11, n12), Length(n20, n21, n22));

    /// <summary>The unit direction of a reciprocal axis — a row of the inverse cell.</summary>
    public Vector3 ReciprocalDirection(int row)
    {
        // An invalid cell has no inverse, so zero stands in for a direction.
        if (!Valid) return Vector3.Zero;
        (double x, double y, double z) = row switch
        {
            0 => (n00, n01, n02),
            1 => (n10, n11, n12),
            _ => (n20, n21, n22),
        };
        // A valid cell has a nonzero volume, so each row is nonzero and this divide is finite.
        double length = Length(x, y, z);
        return new((float)(x / length), (float)(y / length), (float)(z / length));
    }

    // Column c holds lattice vector c, so fractional → Cartesian is
    // cart = As · frac with As = [a b c].
    /// <summary>Fractional → Cartesian: cart = As · frac, the column-vector convention.</summary>
    public void ToCartesian(double x, double y, double z,
        out double cartesianX, out double cartesianY, out double cartesianZ)
    {
        // The raw overload skips the Valid check; on an invalid cell the stored numbers are all
        // zero, so it gives zero.
        cartesianX = m00 * x + m01 * y + m02 * z;
        cartesianY = m10 * x + m11 * y + m12 * z;
        cartesianZ = m20 * x + m21 * y + m22 * z;
    }

    /// <summary>Fractional → Cartesian as a vector, in angstroms.</summary>
    public Vector3 ToCartesian(double x, double y, double z)
    {
        if (!Valid) return Vector3.Zero;
        ToCartesian(x, y, z, out double cx, out double cy, out double cz);
        return new((float)cx, (float)cy, (float)cz);
    }

    /// <summary>Cartesian → fractional, via the adjugate-over-determinant inverse: adj(M) =
    /// cross(column b, column c) etc., det(M) = column a · cross(b, c).</summary>
    public (double X, double Y, double Z) ToFractional(double x, double y, double z) =>
        !Valid ? (0, 0, 0) :
            (n00 * x + n01 * y + n02 * z,
            n10 * x + n11 * y + n12 * z,
            n20 * x + n21 * y + n22 * z);

    /// <summary>Cartesian distance of a fractional difference, without building a vector.</summary>
    public double Distance(double dx, double dy, double dz)
    {
        ToCartesian(dx, dy, dz, out double cx, out double cy, out double cz);
        return Math.Sqrt(cx * cx + cy * cy + cz * cz);
    }

    /// <summary>The nine stored basis numbers, vector by vector, as <see cref="FromVectors"/>
    /// takes them.</summary>
    public void CopyBasisTo(Span<double> destination)
    {
        if (destination.Length < 9) throw new ArgumentException("The destination holds nine numbers.", nameof(destination));
        // Columns of the stored matrix are the lattice vectors, so reading them down the columns
        // gives a, b, c in the order FromVectors takes.
        Set(destination, m00, m10, m20, m01, m11, m21, m02, m12, m22);
    }

    /// <summary>The nine stored inverse-basis numbers, row-major.</summary>
    public void CopyReciprocalBasisTo(Span<double> destination)
    {
        if (destination.Length < 9) throw new ArgumentException("The destination holds nine numbers.", nameof(destination));
        Set(destination, n00, n01, n02, n10, n11, n12, n20, n21, n22);
    }

    /// <summary>Equality of the nine basis numbers rather than just their validity.</summary>
    public bool SameVectors(in CellBasis other) =>
        m00.Equals(other.m00) && m01.Equals(other.m01) && m02.Equals(other.m02) &&
        m10.Equals(other.m10) && m11.Equals(other.m11) && m12.Equals(other.m12) &&
        m20.Equals(other.m20) && m21.Equals(other.m21) && m22.Equals(other.m22);

    /// <summary>A hash of the nine basis numbers.</summary>
    public int VectorsHashCode()
    {
        // Hashes the same nine numbers SameVectors compares, so equal bases hash alike.
        var hash = new HashCode();
        hash.Add(m00); hash.Add(m01); hash.Add(m02);
        hash.Add(m10); hash.Add(m11); hash.Add(m12);
        hash.Add(m20); hash.Add(m21); hash.Add(m22);
        return hash.ToHashCode();
    }
}

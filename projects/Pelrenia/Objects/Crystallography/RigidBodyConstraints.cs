namespace Pelrenia.Objects.Crystallography;

/// <summary>
/// What a rigid body on a special position may still do: the rotation vector, the shift and the
/// strain (xx, yy, zz, xy, xz, yz), in Cartesian axes, that the origin's site symmetry leaves in place.
/// </summary>
public sealed class RigidBodyConstraints(RigidBodyConstraint rotation, RigidBodyConstraint shift, RigidBodyConstraint strain)
{
    public RigidBodyConstraint Rotation { get; } = rotation;
    public RigidBodyConstraint Shift { get; } = shift;
    public RigidBodyConstraint Strain { get; } = strain;
}

/// <summary>One vector of a rigid body under the site symmetry: its projector onto the allowed part and the components left free.</summary>
public sealed class RigidBodyConstraint
{
    public RigidBodyConstraint(double[,] projector)
    {
        Projector = projector;
        int n = projector.GetLength(0);
        Free = new bool[n];
        foreach (int c in Pelrenia.Crystallography.SiteSymmetry.IndependentColumns(projector, n)) Free[c] = true;
    }

    public double[,] Projector { get; }

    public bool[] Free { get; }

    /// <summary>The allowed part of a vector.</summary>
    public double[] Apply(double[] v)
    {
        int n = Free.Length;
        var r = new double[n];
        for (int i = 0; i < n; i++)
            for (int j = 0; j < n; j++) r[i] += Projector[i, j] * v[j];
        return r;
    }
}

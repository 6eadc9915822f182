using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.CIF
{
    /// <summary>
    /// One rigid-body member: an atom index combined with a symmetry
    /// operation from <c>_rigid_symmetry_list</c>.
    /// </summary>
    public sealed record DBRigidBodyMember(int Atom, string Symmetry);

    /// <summary>
    /// Represents a single rigid-body entry from a CIF (<c>_rigid_*</c> items): origin atom index,
    /// the rotation matrix, the translation shift, the distortion, and optionally the reference cell
    /// and the member-generating symmetry operations.
    /// </summary>
    public sealed record DBRigidBody(
        string Name,
        int OriginAtom,
        double[] Rotation,
        double[] Shift,
        double[] Distortion,
        double[] ReferenceCell = null,
        IReadOnlyList<DBRigidBodyMember> Members = null);
}

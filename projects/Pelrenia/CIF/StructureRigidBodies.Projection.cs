/*
 * Builds a reusable reference frame for a rigid body made of structure sites. Invert projects the
 * body's pose onto the constraints of its origin site's stabilizer. It then stores each member as
 * a Cartesian vector from the origin, taken to the nearest lattice image and freed of the
 * projected rotation and distortion. Place maps those vectors through a new pose back to
 * fractional coordinates, and WrittenMembers derives positions from the same vectors, optionally
 * in another cell. MemberCode turns a fractional image back into a symmetry code, and Invert must
 * run first because Place and WrittenMembers consume the Reference it returns.
 */
using System.Collections.Generic;
using System.Linq;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results.Microstructure;

namespace Pelrenia.CIF
{
    internal static class StructureRigidBodies
    {
        /// <summary>
        /// Threshold on the absolute determinant of rotation times distortion; below it a pose
        /// counts as singular. Invert and IsSingular share it, so both apply the same test.
        /// </summary>
        private const double SingularDistortion = 1e-12;

        /// <summary>
        /// Maps fractional coordinates to Cartesian ones here: Invert multiplies fractional
        /// differences by it, and its inverse turns Cartesian shifts back into fractional offsets.
        /// </summary>
        internal static double[,] Basis(StructureModel model) =>
            MicrostructureCrystalFrame.CartesianBasis(model.Lattice, Symbols.SpaceGroups[model.SpaceGroupIndex].Lattice.ToString());

        /// <summary>
        /// The constraints come from the operations that leave the origin site's fractional
        /// position fixed, so the allowed motion depends on where that site sits. The basis is
        /// passed in so callers can reuse one they already built.
        /// </summary>
        internal static RigidBodyConstraints? Constraints(StructureModel model, int originSite, double[,] m)
        {
            StructureSite origin = model.Sites[originSite];
            SpaceGroupOperations operations = SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[model.SpaceGroupIndex]);
            return RigidBodySymmetry.Constraints(m, RigidBodySymmetry.Stabilizer(operations, [origin.X, origin.Y, origin.Z]));
        }

        /// <summary>
        /// Distortion is projected only when it holds six components; any other value, including
        /// null, passes through unchanged. The record copy leaves the input body untouched.
        /// </summary>
        internal static StructureRigidBody Project(StructureRigidBody body, RigidBodyConstraints constraints) =>
            body with
            {
                Rotation = RigidBodyMath.Apply(constraints.Rotation, body.Rotation),
                Shift = RigidBodyMath.Apply(constraints.Shift, body.Shift),
                Distortion = body.Distortion is { Length: 6 } distortion ? RigidBodyMath.Apply(constraints.Strain, distortion) : body.Distortion,
            };

        internal static Reference Invert(StructureModel model, StructureRigidBody body)
        {
            double[,] m = Basis(model);
            double[,] mInverse = RigidBodyMath.Inverse(m);
            // The result is used without a null check, so the origin site must yield constraints.
            RigidBodyConstraints constraints = Constraints(model, body.OriginSite, m)!;
            StructureRigidBody projected = Project(body, constraints);
            double[,] transform = RigidBodyMath.Mul(RigidBodyMath.Rotation(projected.Rotation), RigidBodyMath.Distortion(projected.Distortion));
            // A near-zero determinant means the deformed frame cannot be inverted, so the body
            // yields null instead of a Reference.
            if (System.Math.Abs(SettingTransformation.Determinant(transform)) < SingularDistortion)
            {
                return null!;
            }
            double[,] written = RigidBodyMath.Inverse(transform);
            IReadOnlyList<SymmetryOperation> operations = Pelrenia.Objects.Crystallography.RigidBodySymmetry.ItaOperations(Symbols.SpaceGroups[model.SpaceGroupIndex]);
            StructureSite origin = model.Sites[body.OriginSite];
            double[] originEffective = [origin.X, origin.Y, origin.Z];
            // The projected shift is Cartesian. Mapping it through the inverse basis and
            // subtracting it gives a written origin, and adding the same shift back, as Place
            // does, lands on the origin site again.
            double[] offset = RigidBodyMath.Mul(mInverse, projected.Shift);
            double[] originWritten = [originEffective[0] - offset[0], originEffective[1] - offset[1], originEffective[2] - offset[2]];
            List<Placement> placements = new(body.Members.Count);
            foreach (StructureRigidMember member in body.Members)
            {
                SymmetryOperation? operation = null;
                int[] shift = null!;
                // A member whose symmetry code cannot be resolved makes the whole inversion return
                // null.
                if (!Pelrenia.Objects.Crystallography.RigidBodySymmetry.TryOperation(operations, member.Symmetry, ref operation, ref shift))
                {
                    return null!;
                }
                StructureSite site = model.Sites[member.Site];
                double[] p = [site.X, site.Y, site.Z];
                // When the operation stays null, the site's own coordinates are the image and no
                // lattice shift is applied.
                if (operation is not null)
                {
                    (double x, double y, double z) = operation.ApplyToPointRaw(site.X, site.Y, site.Z);
                    p = [x + shift[0], y + shift[1], z + shift[2]];
                }
                double[] shortest = [p[0] - originEffective[0], p[1] - originEffective[1], p[2] - originEffective[2]];
                // Math.Round uses banker's rounding, so exact halves go to the even integer.
                // Example: shortest (1.3, -0.6, 0.2) gives whole (1, -1, 0) and remainder (0.3,
                // 0.4, 0.2), the nearest image, which m then makes Cartesian.
                double[] whole = [System.Math.Round(shortest[0]), System.Math.Round(shortest[1]), System.Math.Round(shortest[2])];
                double[] metric = RigidBodyMath.Mul(m, [shortest[0] - whole[0], shortest[1] - whole[1], shortest[2] - whole[2]]);
                // Applying the inverse of rotation times distortion stores the vector as it was
                // before the projected pose. Any later pose can then be applied from scratch.
                double[] vector = RigidBodyMath.Mul(written, metric);
                // The operation may be null here. The whole-cell part is kept as Offset so that
                // Place can return members to their original cells.
                placements.Add(new Placement(member, operation!, shift, p, whole, vector));
            }
            return new Reference(m, mInverse, originEffective, originWritten, constraints, placements);
        }

        /// <summary>
        /// The pose is used as given, without projection onto the constraints.
        /// </summary>
        internal static (double[] Origin, double[][] Members) Place(Reference reference, StructureRigidBody pose)
        {
            double[,] mInverse = reference.MInverse;
            double[] origin = reference.OriginWritten;
            double[] shift = pose.Shift;
            double[,] rotation = RigidBodyMath.Rotation(pose.Rotation);
            double[,] distortion = RigidBodyMath.Distortion(pose.Distortion);
            List<double[]> vectors = [];
            vectors.AddRange(from placement in reference.Members select placement.Vector);
            double[][] raw = RigidBodyMath.MemberPositions(mInverse, origin, shift, rotation, distortion, vectors);
            for (int index = 0; index < raw.Length; index++)
            {
                // Adds back the whole-cell part dropped in Invert, so each member lands near its
                // CurrentImage rather than next to the origin.
                double[] offset = reference.Members[index].Offset;
                raw[index] = [raw[index][0] + offset[0], raw[index][1] + offset[1], raw[index][2] + offset[2]];
            }
            // When the pose equals the projected body, this adds back exactly the offset Invert
            // subtracted, which returns the origin site's own coordinates.
            double[] offsetOrigin = RigidBodyMath.Mul(reference.MInverse, pose.Shift);
            return ([reference.OriginWritten[0] + offsetOrigin[0], reference.OriginWritten[1] + offsetOrigin[1], reference.OriginWritten[2] + offsetOrigin[2]], raw);
        }

        /// <summary>
        /// Operations are tried in list order. The first one whose image differs from the target by
        /// integers within tolerance on every axis decides the result.
        /// </summary>
        internal static string? MemberCode(IReadOnlyList<SymmetryOperation> itaOperations, StructureSite site, double[] image, double tolerance)
        {
            for (int index = 0; index < itaOperations.Count; index++)
            {
                (double positionX, double positionY, double positionZ) = itaOperations[index].ApplyToPointRaw(site.X, site.Y, site.Z);
                double x = image[0] - positionX;
                double y = image[1] - positionY;
                double z = image[2] - positionZ;
                if (System.Math.Abs(x - System.Math.Round(x)) >= tolerance ||
                    System.Math.Abs(y - System.Math.Round(y)) >= tolerance ||
                    System.Math.Abs(z - System.Math.Round(z)) >= tolerance)
                {
                    continue;
                }
                int tx = (int)System.Math.Round(x);
                int ty = (int)System.Math.Round(y);
                int tz = (int)System.Math.Round(z);
                // After adding 5, each translation must fit in one digit. A match outside -5..4
                // returns null rather than moving on to later operations.
                if (tx is < -5 or > 4 || ty is < -5 or > 4 || tz is < -5 or > 4)
                {
                    return null;
                }
                // Example: the third operation with translation (1, 0, -1) gives 3_656, while the
                // identity with zero translation gives the empty string.
                return tx == 0 && ty == 0 && tz == 0 && IsPlainIdentity(itaOperations[index])
                    ? string.Empty
                    : (index + 1) + "_" + (5 + tx) + (5 + ty) + (5 + tz);
            }
            return null;
        }

        /// <summary>
        /// Comparisons are exact, so any nonzero translation or any rotation entry off the identity
        /// rejects the operation.
        /// </summary>
        private static bool IsPlainIdentity(SymmetryOperation op)
        {
            for (int row = 0; row < 3; row++)
            {
                if (op.T(row) != 0)
                {
                    return false;
                }
                for (int column = 0; column < 3; column++)
                {
                    if (op.R(row, column) != (row == column ? 1 : 0))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Applies the same singularity test that Invert uses on the projected pose, but to the
        /// pose as given.
        /// </summary>
        internal static bool IsSingular(StructureRigidBody pose) =>
            System.Math.Abs(SettingTransformation.Determinant(RigidBodyMath.Mul(RigidBodyMath.Rotation(pose.Rotation), RigidBodyMath.Distortion(pose.Distortion)))) < SingularDistortion;

        internal static double[][] WrittenMembers(StructureModel model, Reference reference, double[]? referenceCell)
        {
            // A six-value cell replaces the reference basis for the conversion back to fractional
            // coordinates. Any other value, including null, keeps the reference's own inverse
            // basis.
            double[,] mInverse = referenceCell is { Length: 6 }
                ? RigidBodyMath.Inverse(MicrostructureCrystalFrame.CartesianBasis(referenceCell, Symbols.SpaceGroups[model.SpaceGroupIndex].Lattice.ToString()))
                : reference.MInverse;
            double[][] members = new double[reference.Members.Count][];
            for (int index = 0; index < members.Length; index++)
            {
                Placement placement = reference.Members[index];
                members[index] = Pelrenia.Objects.Crystallography.RigidBodySymmetry.WrittenPosition(mInverse, reference.OriginWritten, placement.Vector, placement.Operation, placement.Shift);
            }
            return members;
        }

        /// <summary>
        /// Output of Invert: the basis and its inverse, the origin site coordinates and the shifted
        /// written origin, the constraints, and one Placement per member in body order.
        /// </summary>
        internal sealed record Reference(
            double[,] M,
            double[,] MInverse,
            double[] OriginEffective,
            double[] OriginWritten,
            RigidBodyConstraints Constraints,
            IReadOnlyList<Placement> Members);

        /// <summary>
        /// Offset is the rounded whole-cell difference from the origin, and Vector is the pose-free
        /// Cartesian member vector. Operation is null when the member's code resolved to no
        /// operation.
        /// </summary>
        internal sealed record Placement(
            StructureRigidMember Member,
            SymmetryOperation Operation,
            int[] Shift,
            double[] CurrentImage,
            double[] Offset,
            double[] Vector);
    }
}

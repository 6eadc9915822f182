/*
 * Declares the contracts for reading crystallographic cell text and working with the structures it
 * describes: parsing, reflection explanation and reciprocal-space views, space-group reports and
 * reflection checks, structure editing, geometry and rigid bodies, structure-factor sensitivity
 * and symmetry changes. Many entry points accept either raw cell text or an already parsed
 * ResultsCell or StructureModel. Every editing method returns a value (a StructureModel,
 * GeometryEdit or SymmetryEdit) rather than void, so a caller chains edits by passing each result
 * into the next call.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace Pelrenia.CIF
{
    public enum FragmentClosure
    {
        None,
        Ring,
        Periodic
    }

    public interface ICellInscriptionReader
    {
        CellInscriptionResult Read(string cellText, CellInscriptionOptions? options = null);
    }

    /// <summary>
    /// Internal counterpart of ICellInscriptionReader with the same parameters, returning a
    /// CellModelRead instead of a CellInscriptionResult; it is not visible outside this assembly.
    /// </summary>
    internal interface ICellModelSource
    {
        CellModelRead ReadModel(string cellText, CellInscriptionOptions? options = null);
    }

    public interface IReflectionExplainer
    {
        /// <summary>
        /// Explain takes raw cell text and ExplainResults a parsed ResultsCell; both share the same
        /// index, lambda and block parameters, and the three block counts default to 1.
        /// </summary>
        ReflectionExplanation Explain(string cellText, int h, int k, int l, double lambda, int blockA = 1, int blockB = 1, int blockC = 1);
        ReflectionExplanation ExplainResults(Pelrenia.Results.ResultsCell cell, int h, int k, int l, double lambda, int blockA = 1, int blockB = 1, int blockC = 1);

        ReciprocalSpaceView ReciprocalSpace(string cellText, int h, int k, int l, double lambda, double dStarMax);
        ReciprocalSpaceView ReciprocalSpace(Pelrenia.Results.ResultsCell cell, int h, int k, int l, double lambda, double dStarMax);
    }

    public enum ReflectionStatus
    {
        Allowed,
        AbsentGeneral,
        AbsentSpecial,
        Weak
    }

    public interface ISpaceGroupExplorer
    {
        SpaceGroupReport Describe(int spaceGroupIndex);
        /// <summary>
        /// AssignAtoms returns AtomWyckoffSite entries, the same type Check takes as its occupied
        /// list, so a caller can feed one into the other for the same space group index.
        /// </summary>
        IReadOnlyList<AtomWyckoffSite> AssignAtoms(int spaceGroupIndex, IReadOnlyList<Pelrenia.Results.ResultsAtom> atoms);
        ReflectionCheck Check(int spaceGroupIndex, int h, int k, int l, IReadOnlyList<AtomWyckoffSite> occupied);
        ReflectionTable ListReflections(string cellText, ReflectionRange range);
        IReadOnlyList<SettingOption> Settings(int spaceGroupIndex);
        SettingTransformResult Transform(string cellText, SettingTarget target);
    }

    public enum SettingOptionKind
    {
        TableSetting,
        PrimitiveCell
    }

    public interface IStructureEditor
    {
        StructureRead FromCellText(string cellText);
        StructureModel FromResults(Pelrenia.Results.ResultsCell cell);
        string ToCellText(StructureModel model, string comment);
        LatticeFreedom GetLatticeFreedom(int spaceGroupIndex);
        double[] ConstrainLattice(int spaceGroupIndex, double[] lattice);

        SiteFreedom GetSiteFreedom(StructureModel model, int site);
        /// <summary>
        /// Sites are addressed by index; MoveSite also takes an image index and a fractional delta,
        /// while SetSiteCoordinates takes absolute xyz.
        /// </summary>
        StructureModel MoveSite(StructureModel model, int site, int image, double[] fractionalDelta);
        StructureModel SetSiteCoordinates(StructureModel model, int site, double[] xyz);
        StructureModel ScaleAdp(StructureModel model, int site, double uEquivalent);
    }

    public interface IStructureFactorSensitivity
    {
        IReadOnlyList<SiteGradient> FromExplanation(StructureModel model, ReflectionExplanation explanation);
    }

    public enum StructureDistortionKind
    {
        None,
        IsotropicScale,
        AxialAlongAxis,
        ShearInPlane
    }

    public interface IStructureGeometry
    {
        IReadOnlyList<StructureBond> Bonds(StructureModel model);
        double[] Position(StructureModel model, AtomRef atom);
        StructureFragment Fragment(StructureModel model, AtomRef a, AtomRef b);
        GeometryEdit StretchBond(StructureModel model, AtomRef a, AtomRef b, double newLength);
        GeometryEdit Torsion(StructureModel model, AtomRef a, AtomRef b, double degrees);
        double Dihedral(StructureModel model, AtomRef p, AtomRef a, AtomRef b, AtomRef q);

        IReadOnlyList<AtomRef> Molecule(StructureModel model, AtomRef atom);
        IReadOnlyList<AtomRef> CoordinationPolyhedron(StructureModel model, AtomRef center);
        GeometryEdit MoveRigidGroup(StructureModel model, IReadOnlyList<AtomRef> group, double[] axisFractional, double degrees, double[] translationFractional);
        GeometryEdit PoseRigidBody(StructureModel model, StructureRigidBody body);
        GeometryEdit DefineRigidBody(StructureModel model, string name, AtomRef origin, IReadOnlyList<AtomRef> group);
        StructureRigidBodyReadout DescribeRigidBody(StructureModel model, string name);
        double[] RigidBodyDistortion(StructureModel model, StructureDistortionKind kind, double value, int[] directionUvw, int[] planeHkl);
    }

    /// <summary>
    /// Describes a change from temperature T0 to T with a linear coefficient; DebyeTemperature is
    /// nullable, so a caller may leave it unset.
    /// </summary>
    public sealed record ThermalChange
    (
        double T0,
        double T,
        double AlphaLinear,
        double? DebyeTemperature
    );

    public interface IStructureSymmetry
    {
        IReadOnlyList<SubgroupOption> Subgroups(StructureModel model);
        SymmetryEdit ToSubgroup(StructureModel model, SubgroupOption option);
        SymmetryEdit Supercell(StructureModel model, int na, int nb, int nc);
        SymmetryEdit OrderMixedSite(StructureModel model, int site, int na, int nb, int nc);
        /// <summary>
        /// Takes exactly the same arguments as OrderMixedSite but returns a string instead of an
        /// edit.
        /// </summary>
        string OrderMixedSiteRestriction(StructureModel model, int site, int na, int nb, int nc);
        SymmetryEdit AtTemperature(StructureModel model, ThermalChange change);
    }

    /// <summary>
    /// Returned by ToSubgroup, Supercell, OrderMixedSite and AtTemperature: the edited model, its
    /// SiteOrigin list, and a Notice that stays null unless one is supplied.
    /// </summary>
    public sealed record SymmetryEdit
    (
        StructureModel Model,
        IReadOnlyList<SiteOrigin> Origins,
        string? Notice = null
    );
}

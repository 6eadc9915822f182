/*
 * Checks, repairs and summarizes stored crystal records, builds a computed Cell from them, and
 * formats reflection lists as text. The checks behave differently: VerifyCrystalToDataBase only
 * reads a record, while VerifyCrystalAndTryCorrectIt changes it in place. HasAnyData, HasCellInfo
 * and HasCompleteCrystallographicInfo are read-only tests. CreateCell and MeasureCell both go
 * through BuildCell, which normalizes atom types, writes the crystallographic data as cell text,
 * parses it with a fresh pool and precomputes the Cell. CompleteCrystalInfoFromCell then writes
 * reflections and elements from a cell and its phase results back into the record.
 * ReflectionListToPelrenia works on its own input only.
 */
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.General;
using BaseLibrary.Math;
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using Pelrenia.Basic;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Objects;
using Pelrenia.Objects.AllCarriers;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.ProcessCodeBasic;
using Pelrenia.Results;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Service over stored crystal records. It checks records strictly, repairs them where it can,
    /// rebuilds a Cell from them to get volume, density and reflections, and writes reflection
    /// lists as Pelrenia text. The experimental and phase carriers are instance fields, so settings
    /// written by one call stay in place for the next call on the same instance.
    /// </summary>
    public class CrystalServices : ICrystalServices
    {
        /// <summary>
        /// Text service used by BuildCell both to parse the generated cell text and to register its
        /// variables; one instance serves every call.
        /// </summary>
        private readonly IPelreniaTextServices pelreniaTextServices = new PelreniaTextServices();
        /// <summary>
        /// BuildCell overwrites dMin, dMax and IsASF on every build, and PreCalcule and GetResults
        /// read them, so the values from the most recent build are the ones left on the instance.
        /// </summary>
        private CarrierExperimental carrierExp = new CarrierExperimental();
        /// <summary>
        /// Passed only to Cell.GetResults in CreateCell; nothing here writes to it.
        /// </summary>
        private CarrierPhase carrierPha = new CarrierPhase();

        /// <summary>
        /// MeasureCell passes this as both dmin and dmax, so its build gets a d range of zero width
        /// at 1000 rather than a caller-chosen one.
        /// </summary>
        private const double NoReflectionD = 1000;

        /// <summary>
        /// The copy runs as source.CopyTo(target), and the parameter order puts the target first. A
        /// null copyFrom throws NullReferenceException when CopyTo is called on it.
        /// </summary>
        public void CopyFrom(DBCrystal copyTo, DBCrystal copyFrom)
        {
            copyFrom.CopyTo(copyTo);
        }

        /// <summary>
        /// Overwrites each listed field of copyTo with copyFrom's value, rather than filling in
        /// missing ones, and this includes nulls and empty strings. The inequality guards only skip
        /// assignments that would change nothing. A null argument, or the same instance on both
        /// sides, makes the call a no-op.
        /// </summary>
        public void CompleteFrom(DBCrystal copyTo, DBCrystal copyFrom)
        {
            if (copyFrom == null)
                return;
            if (copyTo == null)
                return;

            if (copyTo == copyFrom)
                return;

            if (copyTo.MineralName != copyFrom.MineralName)
                copyTo.MineralName = copyFrom.MineralName;

            if (copyTo.ChemicalFormula != copyFrom.ChemicalFormula)
                copyTo.ChemicalFormula = copyFrom.ChemicalFormula;

            if (copyTo.ChemicalName != copyFrom.ChemicalName)
                copyTo.ChemicalName = copyFrom.ChemicalName;

            if (copyTo.Database != copyFrom.Database)
                copyTo.Database = copyFrom.Database;

            if (copyTo.DataBaseCode != copyFrom.DataBaseCode)
                copyTo.DataBaseCode = copyFrom.DataBaseCode;

            if (copyTo.DBCrystalId != copyFrom.DBCrystalId)
                copyTo.DBCrystalId = copyFrom.DBCrystalId;

            if (copyTo.IDDictionary != copyFrom.IDDictionary)
                copyTo.IDDictionary = copyFrom.IDDictionary;

            // The extra null test does not change the outcome: when copyFrom's value is null it is
            // assigned, which the inequality test alone would also do unless copyTo's value is
            // already null.
            if (copyFrom.DBCrystallographic == null || copyTo.DBCrystallographic != copyFrom.DBCrystallographic)
                copyTo.DBCrystallographic = copyFrom.DBCrystallographic;

            if (copyTo.DBElements != copyFrom.DBElements)
                copyTo.DBElements = copyFrom.DBElements;

            if (copyTo.DBReflections != copyFrom.DBReflections)
                copyTo.DBReflections = copyFrom.DBReflections;

            if (copyTo.F2Max != copyFrom.F2Max)
                copyTo.F2Max = copyFrom.F2Max;

            if (copyTo.CIFFile != copyFrom.CIFFile)
                copyTo.CIFFile = copyFrom.CIFFile;

            if (copyTo.Observation != copyFrom.Observation)
                copyTo.Observation = copyFrom.Observation;

            if (copyTo.Reference != copyFrom.Reference)
                copyTo.Reference = copyFrom.Reference;
        }

        /// <summary>
        /// Strict check that a record is fit to store; it returns false at the first failing rule
        /// and never changes the record. Strings must be non-null but may be empty. A null crystal
        /// throws NullReferenceException on the first property read.
        /// </summary>
        public bool VerifyCrystalToDataBase(DBCrystal crystal)
        {
            if (crystal.MineralName == null)
                return false;

            if (crystal.ChemicalFormula == null)
                return false;

            if (crystal.ChemicalName == null)
                return false;

            if (crystal.Database == null)
                return false;

            if (crystal.DataBaseCode == null)
                return false;

            // Id zero is accepted; only negative ids fail.
            if (crystal.DBCrystalId < 0)
                return false;

            // DBCrystallographic must exist; its Density is not examined by this check.
            if (crystal.DBCrystallographic == null)
                return false;

            // Lengths must be strictly positive. NaN is tested explicitly because NaN <= 0 is
            // false and would otherwise pass.
            if (crystal.DBCrystallographic.A.IsNaN() || crystal.DBCrystallographic.A <= 0)
                return false;

            if (crystal.DBCrystallographic.B.IsNaN() || crystal.DBCrystallographic.B <= 0)
                return false;

            if (crystal.DBCrystallographic.C.IsNaN() || crystal.DBCrystallographic.C <= 0)
                return false;

            // Angles are accepted in (0, 180], so exactly 180 passes here while HasCellInfo and
            // HasCompleteCrystallographicInfo require values below 180.
            if (crystal.DBCrystallographic.Alpha.IsNaN() || crystal.DBCrystallographic.Alpha <= 0 || crystal.DBCrystallographic.Alpha > 180)
                return false;

            if (crystal.DBCrystallographic.Beta.IsNaN() || crystal.DBCrystallographic.Beta <= 0 || crystal.DBCrystallographic.Beta > 180)
                return false;

            if (crystal.DBCrystallographic.Gamma.IsNaN() || crystal.DBCrystallographic.Gamma <= 0 || crystal.DBCrystallographic.Gamma > 180)
                return false;


            if (crystal.DBCrystallographic.DBAtoms == null)
                return false;

            // A record must carry at least one atom; an empty atom list fails.
            if (crystal.DBCrystallographic.DBAtoms.Count == 0)
                return false;

            for (int a = 0; a < crystal.DBCrystallographic.DBAtoms.Count; a++)
            {
                if (crystal.DBCrystallographic.DBAtoms[a] == null)
                    return false;

                // An atom needs a non-blank type that IsAtomTypeAccepted allows; labels may be
                // empty but not null.
                if (!IsAtomTypeAccepted(crystal.DBCrystallographic.DBAtoms[a].Type))
                    return false;

                if (crystal.DBCrystallographic.DBAtoms[a].Label == null)
                    return false;

                // Fractional coordinates must lie in [0, 1] inclusive, e.g. X = 1.0 passes and X =
                // 1.02 fails; VerifyCrystalAndTryCorrectIt is the path that passes such values to
                // BoundAtomPosition.
                if (crystal.DBCrystallographic.DBAtoms[a].X.IsNaN() || crystal.DBCrystallographic.DBAtoms[a].X < 0 || crystal.DBCrystallographic.DBAtoms[a].X > 1)
                    return false;

                if (crystal.DBCrystallographic.DBAtoms[a].Y.IsNaN() || crystal.DBCrystallographic.DBAtoms[a].Y < 0 || crystal.DBCrystallographic.DBAtoms[a].Y > 1)
                    return false;

                if (crystal.DBCrystallographic.DBAtoms[a].Z.IsNaN() || crystal.DBCrystallographic.DBAtoms[a].Z < 0 || crystal.DBCrystallographic.DBAtoms[a].Z > 1)
                    return false;

                // Occupancy and Uiso only need to be non-negative; no upper bound is checked, so
                // Occ = 1.5 passes.
                if (crystal.DBCrystallographic.DBAtoms[a].Occ.IsNaN() || crystal.DBCrystallographic.DBAtoms[a].Occ < 0)
                    return false;

                if (crystal.DBCrystallographic.DBAtoms[a].Uiso.IsNaN() || crystal.DBCrystallographic.DBAtoms[a].Uiso < 0)
                    return false;
            }

            // The element list may be empty, but each entry must name an element that
            // AtomMethods.VerifyElementName accepts.
            if (crystal.DBElements == null)
                return false;

            for (int a = 0; a < crystal.DBElements.Count; a++)
            {
                if (crystal.DBElements[a] == null)
                    return false;

                if (crystal.DBElements[a].Element == null)
                    return false;

                if (!AtomMethods.VerifyElementName(crystal.DBElements[a].Element))
                    return false;
            }

            // The reflection list may be empty; each reflection present needs D > 0 and a
            // non-negative Intensity.
            if (crystal.DBReflections == null)
                return false;

            for (int a = 0; a < crystal.DBReflections.Count; a++)
            {
                if (crystal.DBReflections[a] == null)
                    return false;

                if (crystal.DBReflections[a].H < 0 && crystal.DBReflections[a].K < 0 && crystal.DBReflections[a].L < 0)
                    return false;

                if (crystal.DBReflections[a].D.IsNaN() || crystal.DBReflections[a].D <= 0)
                    return false;

                if (crystal.DBReflections[a].Intensity.IsNaN() || crystal.DBReflections[a].Intensity < 0)
                    return false;
            }

            // Only NaN or negative F2Max fails; zero is accepted.
            if (crystal.F2Max.IsNaN() || crystal.F2Max < 0)
                return false;

            if (crystal.CIFFile == null)
                return false;

            if (crystal.Observation == null)
                return false;

            // Only Volume, Year and PageStart are range-checked in the reference, and zero passes
            // for each.
            if (crystal.Reference == null)
                return false;

            if (crystal.Reference.Authors == null)
                return false;

            if (crystal.Reference.Journal == null)
                return false;

            if (crystal.Reference.Title == null)
                return false;

            if (crystal.Reference.Volume < 0)
                return false;

            if (crystal.Reference.Year < 0)
                return false;

            if (crystal.Reference.PageStart < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Rejects null, empty and whitespace-only types. Otherwise a type is accepted when
        /// Atoms.CheckAtomNameFormat passes, and CifMethods.ResolvesAtomType is asked only when
        /// that check fails.
        /// </summary>
        private static bool IsAtomTypeAccepted(string? type)
        {
            return !string.IsNullOrWhiteSpace(type)
                && (Atoms.CheckAtomNameFormat(type) || CifMethods.ResolvesAtomType(type));
        }

        /// <summary>
        /// Repairs the record in place and returns true when it found nothing it cannot repair.
        /// Null strings become empty, missing objects and lists are created, and out-of-range
        /// numbers are reset or bounded. A false return stops midway and leaves every repair made
        /// so far applied, so the caller gets a partly changed record.
        /// </summary>
        public bool VerifyCrystalAndTryCorrectIt(DBCrystal crystal)
        {

            if (crystal.MineralName == null)
                crystal.MineralName = string.Empty;

            if (crystal.ChemicalFormula == null)
                crystal.ChemicalFormula = string.Empty;

            if (crystal.ChemicalName == null)
                crystal.ChemicalName = string.Empty;

            if (crystal.Database == null)
                crystal.Database = string.Empty;

            if (crystal.DataBaseCode == null)
                crystal.DataBaseCode = string.Empty;

            // A negative id cannot be repaired; the strings above have already been replaced when
            // this returns false.
            if (crystal.DBCrystalId < 0)
                return false;

            if (crystal.DBCrystallographic == null)
                crystal.DBCrystallographic = new DBCrystallographic();

            if (crystal.DBCrystallographic != null)
            {
                // Invalid lengths are set to 0, and 0 still fails VerifyCrystalToDataBase. A
                // record repaired here can therefore still be refused there: A = -3 becomes 0, and
                // the strict check then rejects A <= 0.
                if (crystal.DBCrystallographic.A.IsNaN() || crystal.DBCrystallographic.A < 0)
                    crystal.DBCrystallographic.A = 0;

                if (crystal.DBCrystallographic.B.IsNaN() || crystal.DBCrystallographic.B < 0)
                    crystal.DBCrystallographic.B = 0;

                if (crystal.DBCrystallographic.C.IsNaN() || crystal.DBCrystallographic.C < 0)
                    crystal.DBCrystallographic.C = 0;

                // An angle above 180, such as 190, is also reset to 0 instead of being brought to
                // 180.
                if (crystal.DBCrystallographic.Alpha.IsNaN() || crystal.DBCrystallographic.Alpha < 0 || crystal.DBCrystallographic.Alpha > 180)
                    crystal.DBCrystallographic.Alpha = 0;

                if (crystal.DBCrystallographic.Beta.IsNaN() || crystal.DBCrystallographic.Beta < 0 || crystal.DBCrystallographic.Beta > 180)
                    crystal.DBCrystallographic.Beta = 0;

                if (crystal.DBCrystallographic.Gamma.IsNaN() || crystal.DBCrystallographic.Gamma < 0 || crystal.DBCrystallographic.Gamma > 180)
                    crystal.DBCrystallographic.Gamma = 0;

                if (crystal.DBCrystallographic.DBAtoms == null)
                    crystal.DBCrystallographic.DBAtoms = new List<DBAtom>();

                // Density is repaired here although the strict check never reads it.
                if (crystal.DBCrystallographic.Density.IsNaN() || crystal.DBCrystallographic.Density < 0)
                    crystal.DBCrystallographic.Density = 0;

                if (crystal.DBCrystallographic.DBAtoms != null)
                    for (int a = 0; a < crystal.DBCrystallographic.DBAtoms.Count; a++)
                    {
                        // A null atom entry cannot be repaired and ends the method with false.
                        if (crystal.DBCrystallographic.DBAtoms[a] == null)
                            return false;

                        // A null type becomes empty, and a blank type is allowed here although
                        // VerifyCrystalToDataBase rejects it. Only a non-blank type that is not
                        // accepted fails.
                        if (crystal.DBCrystallographic.DBAtoms[a].Type == null)
                            crystal.DBCrystallographic.DBAtoms[a].Type = string.Empty;

                        if (!crystal.DBCrystallographic.DBAtoms[a].Type.IsNullOrWhiteSpace()
                            && !IsAtomTypeAccepted(crystal.DBCrystallographic.DBAtoms[a].Type))
                            return false;

                        if (crystal.DBCrystallographic.DBAtoms[a].Label == null)
                            crystal.DBCrystallographic.DBAtoms[a].Label = string.Empty;

                        // NaN coordinates become 0. Values outside [0, 1] are passed to
                        // BoundAtomPosition and replaced by its result, and values inside the
                        // range are left as they are.
                        if (crystal.DBCrystallographic.DBAtoms[a].X.IsNaN())
                            crystal.DBCrystallographic.DBAtoms[a].X = 0;
                        else if (crystal.DBCrystallographic.DBAtoms[a].X < 0 || crystal.DBCrystallographic.DBAtoms[a].X > 1)
                            crystal.DBCrystallographic.DBAtoms[a].X = crystal.DBCrystallographic.DBAtoms[a].X.BoundAtomPosition();

                        if (crystal.DBCrystallographic.DBAtoms[a].Y.IsNaN())
                            crystal.DBCrystallographic.DBAtoms[a].Y = 0;
                        else if (crystal.DBCrystallographic.DBAtoms[a].Y < 0 || crystal.DBCrystallographic.DBAtoms[a].Y > 1)
                            crystal.DBCrystallographic.DBAtoms[a].Y = crystal.DBCrystallographic.DBAtoms[a].Y.BoundAtomPosition();

                        if (crystal.DBCrystallographic.DBAtoms[a].Z.IsNaN())
                            crystal.DBCrystallographic.DBAtoms[a].Z = 0;
                        else if (crystal.DBCrystallographic.DBAtoms[a].Z < 0 || crystal.DBCrystallographic.DBAtoms[a].Z > 1)
                            crystal.DBCrystallographic.DBAtoms[a].Z = crystal.DBCrystallographic.DBAtoms[a].Z.BoundAtomPosition();

                        // Negative or NaN occupancy becomes 0; values above 1 are kept.
                        if (crystal.DBCrystallographic.DBAtoms[a].Occ.IsNaN())
                            crystal.DBCrystallographic.DBAtoms[a].Occ = 0;
                        else if (crystal.DBCrystallographic.DBAtoms[a].Occ < 0)
                            crystal.DBCrystallographic.DBAtoms[a].Occ = 0;

                        // NaN Uiso becomes 0, but a negative Uiso is replaced by the result of
                        // BoundUiso rather than by 0.
                        if (crystal.DBCrystallographic.DBAtoms[a].Uiso.IsNaN())
                            crystal.DBCrystallographic.DBAtoms[a].Uiso = 0;
                        else if (crystal.DBCrystallographic.DBAtoms[a].Uiso < 0)
                            crystal.DBCrystallographic.DBAtoms[a].Uiso = crystal.DBCrystallographic.DBAtoms[a].Uiso.BoundUiso();
                    }
            }

            if (crystal.DBElements == null)
                crystal.DBElements = new List<DBElement>();

            // Elements cannot be repaired: a null entry, a null name, or a name VerifyElementName
            // refuses ends the method with false.
            if (crystal.DBElements != null)
                for (int a = 0; a < crystal.DBElements.Count; a++)
                {
                    if (crystal.DBElements[a] == null)
                        return false;

                    if (crystal.DBElements[a].Element == null)
                        return false;

                    if (!AtomMethods.VerifyElementName(crystal.DBElements[a].Element))
                        return false;
                }

            if (crystal.DBReflections == null)
                crystal.DBReflections = new List<DBReflection>();

            // Reflections are only checked, never corrected. The index rule here refuses only the
            // all-zero index 0 0 0, so 0 0 1 passes.
            if (crystal.DBReflections != null)
                for (int a = 0; a < crystal.DBReflections.Count; a++)
                {
                    if (crystal.DBReflections[a] == null)
                        return false;

                    if (crystal.DBReflections[a].H == 0 && crystal.DBReflections[a].K == 0 && crystal.DBReflections[a].L == 0)
                        return false;

                    if (crystal.DBReflections[a].D.IsNaN() || crystal.DBReflections[a].D <= 0)
                        return false;

                    if (crystal.DBReflections[a].Intensity.IsNaN() || crystal.DBReflections[a].Intensity < 0)
                        return false;
                }

            // F2Max is not reset; a NaN or negative value fails.
            if (crystal.F2Max.IsNaN() || crystal.F2Max < 0)
                return false;

            if (crystal.CIFFile == null)
                crystal.CIFFile = string.Empty;

            if (crystal.Observation == null)
                crystal.Observation = string.Empty;

            // The numeric fields Volume, Year and PageStart are not repaired, so negative values
            // survive and still fail the strict check.
            if (crystal.Reference == null)
                crystal.Reference = new DBReference();

            if (crystal.Reference != null)
            {
                if (crystal.Reference.Authors == null)
                    crystal.Reference.Authors = string.Empty;

                if (crystal.Reference.Journal == null)
                    crystal.Reference.Journal = string.Empty;

                if (crystal.Reference.Title == null)
                    crystal.Reference.Title = string.Empty;
            }

            return true;
        }

        /// <summary>
        /// Tests whether a record holds anything beyond defaults, without changing it. It returns
        /// true at the first non-blank string, or non-zero and non-NaN number, that it meets.
        /// DBCrystalId, DBElements, DBReflections and F2Max are not inspected, so a record holding
        /// only reflections reports false.
        /// </summary>
        public bool HasAnyData(DBCrystal crystal)
        {
            if (crystal == null)
                return false;

            if (!crystal.MineralName.IsNullOrWhiteSpace())
                return true;

            if (!crystal.ChemicalFormula.IsNullOrWhiteSpace())
                return true;

            if (!crystal.ChemicalName.IsNullOrWhiteSpace())
                return true;

            if (!crystal.Database.IsNullOrWhiteSpace())
                return true;

            if (!crystal.DataBaseCode.IsNullOrWhiteSpace())
                return true;

            if (crystal.DBCrystallographic != null)
            {
                // A space group index inside the Symbols.SpaceGroups table counts as data on its
                // own, even with no cell values.
                if (crystal.DBCrystallographic.SpaceGroupIndex >= 0 && crystal.DBCrystallographic.SpaceGroupIndex < Symbols.SpaceGroups.Length)
                    return true;

                // A cell whose values could not be read leaves Lattice null (CifMethods): no cell data.
                if (crystal.DBCrystallographic.Lattice != null)
                {
                    if (!crystal.DBCrystallographic.A.IsNaN() && crystal.DBCrystallographic.A != 0)
                        return true;

                    if (!crystal.DBCrystallographic.B.IsNaN() && crystal.DBCrystallographic.B != 0)
                        return true;

                    if (!crystal.DBCrystallographic.C.IsNaN() && crystal.DBCrystallographic.C != 0)
                        return true;

                    if (!crystal.DBCrystallographic.Alpha.IsNaN() && crystal.DBCrystallographic.Alpha != 0)
                        return true;

                    if (!crystal.DBCrystallographic.Beta.IsNaN() && crystal.DBCrystallographic.Beta != 0)
                        return true;

                    if (!crystal.DBCrystallographic.Gamma.IsNaN() && crystal.DBCrystallographic.Gamma != 0)
                        return true;
                }

                // Zero counts as empty, so an atom with no type or label, at 0, 0, 0, with Occ and
                // Uiso 0, contributes nothing.
                if (crystal.DBCrystallographic.DBAtoms != null)
                    for (int a = 0; a < crystal.DBCrystallographic.DBAtoms.Count; a++)
                    {
                        if (!crystal.DBCrystallographic.DBAtoms[a].Type.IsNullOrWhiteSpace())
                            return true;

                        if (!crystal.DBCrystallographic.DBAtoms[a].Label.IsNullOrWhiteSpace())
                            return true;

                        if (!crystal.DBCrystallographic.DBAtoms[a].X.IsNaN() && crystal.DBCrystallographic.DBAtoms[a].X != 0)
                            return true;

                        if (!crystal.DBCrystallographic.DBAtoms[a].Y.IsNaN() && crystal.DBCrystallographic.DBAtoms[a].Y != 0)
                            return true;

                        if (!crystal.DBCrystallographic.DBAtoms[a].Z.IsNaN() && crystal.DBCrystallographic.DBAtoms[a].Z != 0)
                            return true;

                        if (!crystal.DBCrystallographic.DBAtoms[a].Occ.IsNaN() && crystal.DBCrystallographic.DBAtoms[a].Occ != 0)
                            return true;

                        if (!crystal.DBCrystallographic.DBAtoms[a].Uiso.IsNaN() && crystal.DBCrystallographic.DBAtoms[a].Uiso != 0)
                            return true;
                    }
            }

            if (!crystal.CIFFile.IsNullOrWhiteSpace())
                return true;

            if (!crystal.Observation.IsNullOrWhiteSpace())
                return true;

            // Reference numbers count when they are non-zero, so a negative Year also makes the
            // record count as having data.
            if (crystal.Reference != null)
            {
                if (!crystal.Reference.Authors.IsNullOrWhiteSpace())
                    return true;

                if (!crystal.Reference.Journal.IsNullOrWhiteSpace())
                    return true;

                if (!crystal.Reference.Title.IsNullOrWhiteSpace())
                    return true;

                if (crystal.Reference.Volume != 0)
                    return true;

                if (crystal.Reference.Year != 0)
                    return true;

                if (crystal.Reference.PageStart != 0)
                    return true;
            }


            return false;
        }

        /// <summary>
        /// Tests without side effects that a crystallographic block can be built into a cell with
        /// atoms. It applies the space group and cell rules of HasCellInfo, plus at least one atom
        /// with an accepted type and non-NaN values.
        /// </summary>
        public bool HasCompleteCrystallographicInfo(DBCrystallographic crystallog)
        {
            if (crystallog == null)
                return false;

            if (crystallog.SpaceGroupIndex < 0 || crystallog.SpaceGroupIndex >= Symbols.SpaceGroups.Length)
                return false;

            if (crystallog.A.IsNaN() || crystallog.A <= 0)
                return false;

            if (crystallog.B.IsNaN() || crystallog.B <= 0)
                return false;

            if (crystallog.C.IsNaN() || crystallog.C <= 0)
                return false;

            // Angles must lie in the open interval (0, 180), stricter than the (0, 180] of
            // VerifyCrystalToDataBase.
            if (crystallog.Alpha.IsNaN() || crystallog.Alpha <= 0 || crystallog.Alpha >= 180)
                return false;

            if (crystallog.Beta.IsNaN() || crystallog.Beta <= 0 || crystallog.Beta >= 180)
                return false;

            if (crystallog.Gamma.IsNaN() || crystallog.Gamma <= 0 || crystallog.Gamma >= 180)
                return false;

            if (crystallog.DBAtoms == null || crystallog.DBAtoms.Count == 0)
                return false;

            if (crystallog.DBAtoms != null)
                for (int a = 0; a < crystallog.DBAtoms.Count; a++)
                {
                    if (crystallog.DBAtoms[a] == null)
                        return false;

                    if (!IsAtomTypeAccepted(crystallog.DBAtoms[a].Type))
                        return false;

                    // Coordinates are only tested for NaN, not for the [0, 1] range, so X = 1.25
                    // passes here but fails VerifyCrystalToDataBase. Labels are not checked at
                    // all.
                    if (crystallog.DBAtoms[a].X.IsNaN())
                        return false;

                    if (crystallog.DBAtoms[a].Y.IsNaN())
                        return false;

                    if (crystallog.DBAtoms[a].Z.IsNaN())
                        return false;

                    // Occupancy and Uiso must be non-NaN and non-negative, with no upper bound.
                    if (crystallog.DBAtoms[a].Occ.IsNaN())
                        return false;

                    if (crystallog.DBAtoms[a].Occ < 0)
                        return false;

                    if (crystallog.DBAtoms[a].Uiso.IsNaN())
                        return false;

                    if (crystallog.DBAtoms[a].Uiso < 0)
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Runs the space group and cell tests of HasCompleteCrystallographicInfo without any atom
        /// checks, so a block with an empty or null atom list can still return true.
        /// </summary>
        public bool HasCellInfo(DBCrystallographic crystallog)
        {
            if (crystallog == null)
                return false;

            if (crystallog.SpaceGroupIndex < 0 || crystallog.SpaceGroupIndex >= Symbols.SpaceGroups.Length)
                return false;

            if (crystallog.A.IsNaN() || crystallog.A <= 0)
                return false;

            if (crystallog.B.IsNaN() || crystallog.B <= 0)
                return false;

            if (crystallog.C.IsNaN() || crystallog.C <= 0)
                return false;

            if (crystallog.Alpha.IsNaN() || crystallog.Alpha <= 0 || crystallog.Alpha >= 180)
                return false;

            if (crystallog.Beta.IsNaN() || crystallog.Beta <= 0 || crystallog.Beta >= 180)
                return false;

            if (crystallog.Gamma.IsNaN() || crystallog.Gamma <= 0 || crystallog.Gamma >= 180)
                return false;

            return true;
        }

        /// <summary>
        /// Returns null on success or an error text. On a build failure, cell is null and resultPha
        /// is left untouched. After a successful build, the cell's results go into resultPha.Cell,
        /// which is created when null, using the carriers whose d range BuildCell has just set.
        /// </summary>
        public string? CreateCell(DBCrystal crystalInfo, out Cell cell, ref ResultsPhase resultPha, double dmin, double dmax, bool allowNoAtoms)
        {
            var error = BuildCell(crystalInfo, out cell, dmin, dmax, allowNoAtoms, out var errors);
            if (error != null)
                return error;

            cell.GetResults(resultPha.Cell ??= new ResultsCell(), carrierExp, carrierPha);

            // errors is the list BuildCell read from its pool. If it holds entries at this point,
            // the first one is reported, even though cell and resultPha.Cell have already been
            // filled.
            if (errors != null && errors.Count > 0)
                return $"Pelrenia error: \r\n{errors[0].ErrorToString()}";

            return null;
        }

        /// <summary>
        /// Builds the <see cref="Cell"/> and returns its volume and density without a full results pass.
        /// </summary>
        public string? MeasureCell(DBCrystal crystalInfo, out double volume, out double density)
        {
            // Both outputs stay NaN whenever the build fails, so callers can test them as well as
            // the returned text.
            volume = double.NaN;
            density = double.NaN;
            // With allowNoAtoms false, a record without atoms gets no extra atom line. Build
            // errors already appear in the returned text, so the error list is discarded. Volume
            // and density come from the cell without a GetResults pass. This build leaves dMin and
            // dMax at NoReflectionD on the instance's carrier.
            var error = BuildCell(crystalInfo, out var cell, NoReflectionD, NoReflectionD, allowNoAtoms: false, out _);
            if (error != null || cell == null)
                return error ?? "The cell could not be built.";

            volume = cell.GetVolume();
            density = cell.CalculeDensity();
            return null;
        }

        /// <summary>
        /// Shared by CreateCell and MeasureCell. It sets the d range on carrierExp, normalizes atom
        /// types in the caller's record, writes the crystallographic data as Pelrenia cell text,
        /// parses it with a new Pools so no errors carry over from earlier calls, then constructs
        /// and precomputes the Cell. It returns the first parse error text with cell set to null,
        /// or null with a built cell.
        /// </summary>
        private string? BuildCell(DBCrystal crystalInfo, out Cell cell, double dmin, double dmax, bool allowNoAtoms, out IReadOnlyList<Error> errors)
        {
            var pool = new Pools(null);

            carrierExp.carrierCalc.dMin = dmin;
            carrierExp.carrierCalc.dMax = dmax;
            carrierExp.IsASF = false;

            // This changes crystalInfo itself: corrected atom types stay in the record after the
            // call, whatever the build's outcome.
            VerifyAtomType(crystalInfo.DBCrystallographic.DBAtoms);

            // The cell text comes from the record's crystallographic block, the name
            // CifMethods.GetCrystalName derives, and the record's chemical formula.
            var text = CifMethods.WriteCellSin(crystalInfo.DBCrystallographic, "", "", CifMethods.GetCrystalName(crystalInfo), false, crystalInfo.ChemicalFormula, false);

            // With allowNoAtoms and an empty atom list, one fixed tab-indented Sn atom line is
            // appended, so the parsed text contains an atom. When allowNoAtoms is false, Count is
            // not read at all.
            if (allowNoAtoms && crystalInfo.DBCrystallographic.DBAtoms.Count == 0)
                text += $"\r\n{'\t'}Sn 0.123 0.234 0.345 1.0 0.01";
            // Parsing starts at the beginning of the text; ProcessObject takes text and idx by
            // reference.
            int idx = 0;

            // The pool is given the text's lines before parsing, and its error list is read only
            // after ProcessObject and CellTextVariables.Register have run.
            pool.SetLines(Methods.GetLineList(text));
            var fields = pelreniaTextServices.ProcessObject(ref text, ref idx, null, pool);

            CellTextVariables.Register(pelreniaTextServices, text, pool);

            errors = pool.ErrorsRead();
            if (errors?.Count > 0)
            {
                cell = null;
                return $"Pelrenia error: \r\n{errors[0].ErrorToString()}";
            }

            // The Cell is created only after the error check, from the fields ProcessObject
            // returned. CellTextVariables.Calculate then runs on the same pool before
            // PreCalculateNode and PreCalcule, and PreCalcule reads the d range and IsASF set at
            // the top.
            cell = new Cell(fields);
            CellTextVariables.Calculate(pool);
            cell.PreCalculateNode();
            cell.PreCalcule(carrierExp);

            return null;
        }

        /// <summary>
        /// Rebuilds the record's reflections, F2Max and element list from a computed cell and its
        /// phase results, replacing what was there. When the cell has no reflections, the list ends
        /// empty and F2Max keeps its old value.
        /// </summary>
        public void CompleteCrystalInfoFromCell(DBCrystal crystalInfo, Cell cell, ResultsPhase resultPha)
        {
            crystalInfo.DBReflections ??= new List<DBReflection>();
            crystalInfo.DBReflections.Clear();

            if (cell.Reflections?.Count > 0)
            {
                // F2Max is the largest F2 over all reflections. Each stored reflection is built by
                // DBCrystalMethods.ReflectionFromCell from its cell reflection and this maximum.
                double? crystalInfoF2MaxRaw = cell.Reflections.Max(c => c.Value.F2);

                if (crystalInfoF2MaxRaw != null)
                {
                    var crystalInfoF2Max = crystalInfoF2MaxRaw.Value;

                    foreach (var reflection in cell.Reflections)
                    {
                        crystalInfo.DBReflections.Add(DBCrystalMethods.ReflectionFromCell(reflection.Value, crystalInfoF2Max));
                    }

                    // The stored list is replaced by a new list sorted by Intensity, strongest
                    // first.
                    crystalInfo.DBReflections = crystalInfo.DBReflections.OrderByDescending(c => c.Intensity).ToList();

                    crystalInfo.F2Max = crystalInfoF2Max;
                }
            }

            // The formula from the phase results is used only when the record has none; an
            // existing formula is kept.
            if (crystalInfo.ChemicalFormula.IsNullOrWhiteSpace() && !resultPha.Composition.IsNullOrWhiteSpace())
                crystalInfo.ChemicalFormula = resultPha.Composition;

            crystalInfo.DBElements ??= new List<DBElement>();
            crystalInfo.DBElements.Clear();

            // When Atoms is null, the lifted comparison with a null count is false, so the loop
            // does not run and DBElements stays empty.
            for (int a = 0; a < resultPha.Cell.Atoms?.Count; a++)
            {
                // The atom type is reduced by GetNeutralElement and upper-cased before lookup,
                // though the lookups compare without regard to case.
                string elem = resultPha.Cell.Atoms[a].Type.GetNeutralElement().ToUpperInvariant();
                var info = ElementOfAtomType(elem);

                // Types that resolve to no row, or to a row with atomic number 0, add no element.
                if (info != null && info.AtomicNumber != 0)
                {
                    // Duplicates are skipped by symbol, ignoring case, so two atoms whose types
                    // both resolve to Fe give one Fe entry, whose DBElementId is its atomic
                    // number.
                    if (crystalInfo.DBElements.Any(x => x.Element.Equals(info.Symbol, StringComparison.InvariantCultureIgnoreCase)))
                        continue;

                    crystalInfo.DBElements.Add(new DBElement() { Element = info.Symbol, DBElementId = info.AtomicNumber });
                }
            }
        }

        /// <summary>
        /// Finds the AtomicWeight row for an atom type, or returns null when neither table knows
        /// it.
        /// </summary>
        internal static AtomicWeightInfo? ElementOfAtomType(string atom)
        {
            // If the type is an element symbol itself (e.g. "U"), return it.
            var byElement = AtomicWeight.AtomicInfos.SingleOrDefault(x => x.Symbol.Equals(atom, StringComparison.InvariantCultureIgnoreCase));
            // SingleOrDefault throws InvalidOperationException when more than one row matches the
            // symbol, so this lookup relies on symbols being unique in the table.
            if (byElement != null)
                return byElement;

            // Otherwise look the type up in the X-ray scattering table and map its atomic number to the AtomicWeight row.
            foreach (var (symbol, atomicNumber, _, _, _, _) in XrayScattering.Infos)
            {
                // The atomic number n is used as index n - 1, so AtomicInfos is read as ordered by
                // atomic number from 1: a scattering entry with atomic number 8 returns
                // AtomicInfos[7]. Numbers outside 1..Length are skipped, and the first matching
                // scattering entry wins.
                if (symbol.Equals(atom, StringComparison.InvariantCultureIgnoreCase) && atomicNumber >= 1 && atomicNumber <= AtomicWeight.AtomicInfos.Length)
                    return AtomicWeight.AtomicInfos[atomicNumber - 1];
            }

            return null;
        }

        /// <summary>
        /// Rewrites atom types in place with AtomMethods.TryCorrectAtomName; a type is replaced
        /// only when a correction is returned. Null or empty lists are left alone.
        /// </summary>
        private void VerifyAtomType(List<DBAtom> atoms)
        {
            if (atoms == null || atoms.Count == 0)
                return;

            for (int a = 0; a < atoms.Count; a++)
            {
                var type = atoms[a].Type;
                // Null types, and types that CifMethods.HydrogenOfIsotope resolves, are kept
                // exactly as written.
                if (type != null && CifMethods.HydrogenOfIsotope(type) == null)
                {
                    if (AtomMethods.TryCorrectAtomName(type) is { } t)
                        atoms[a].Type = t;
                }
            }
        }

        /// <summary>
        /// Writes one line per kept reflection, either as ReflectionHKL with the index first or as
        /// ReflectionXI with 2θ first. Returns null for a null or empty list, and an empty string
        /// when every reflection falls under the threshold.
        /// </summary>
        public string? ReflectionListToPelrenia(List<ReflectionHKL> reflections, double wavelength, double f2Threshold, double standardIntensity, bool isReflectionHKL)
        {
            if (reflections == null || reflections.Count == 0)
                return null;

            string s = string.Empty;

            // Intensities are scaled by the strongest F2 in the whole list, including reflections
            // that are later skipped.
            double maxF2 = reflections.Max(c => c.F2);

            // Collects d values shared by two or more reflections to within a relative 1e-4, using
            // a pairwise pass that costs O(n²). For example, D = 2.0000 and 2.0001 differ by 5e-5
            // relative to 2.0, so 2.0000 is listed.
            List<double> dDiffList = new List<double>();

            for (int a = 0; a < reflections.Count; a++)
            {
                for (int b = a + 1; b < reflections.Count; b++)
                {
                    if (System.Math.Abs(reflections[a].D - reflections[b].D) / reflections[a].D < 0.0001 && !dDiffList.Contains(reflections[a].D))
                        dDiffList.Add(reflections[a].D);
                }
            }

            for (int a = 0; a < reflections.Count; a++)
            {
                bool isDouble = false;

                // A reflection is marked overlapping when its D lies within 1e-4 relative of any
                // listed value, so both members of a pair are marked, 2.0001 included.
                for (int b = 0; b < dDiffList.Count; b++)
                {
                    if (System.Math.Abs(reflections[a].D - dDiffList[b]) / reflections[a].D < 0.0001)
                    {
                        isDouble = true;
                        break;
                    }
                }

                // 2θ comes from Bragg's law for the given wavelength.
                double theta2 = reflections[a].D.Calcule2ThetaBragg(wavelength);

                double f2calculated = reflections[a].F2 / maxF2;

                // The threshold applies to the relative F2, so 0.01 drops reflections under 1% of
                // the strongest.
                if (f2calculated < f2Threshold)
                    continue;

                // With standardIntensity 0 or NaN, the printed intensity is LPFactor(2θ, 0, 0) ×
                // 100 × relative F2, so a relative F2 of 0.5 gives 50 times the factor. Any other
                // value is printed as the intensity of every kept line.
                f2calculated = standardIntensity == 0 || standardIntensity.IsNaN()
                    ? DiffractionMethods.LPFactor(theta2,0,0) * 100 * f2calculated
                    : standardIntensity;

                // Both numbers use the invariant culture, so a decimal point is written whatever
                // the machine's locale. Intensity has 5 significant digits and 2θ has 4 decimals.
                string i = f2calculated.ToString("G5", CultureInfo.InvariantCulture);
                string val1 = theta2.ToString("F4", CultureInfo.InvariantCulture);

                if (isReflectionHKL)
                    s += $"ReflectionHKL [{reflections[a].H} {reflections[a].K} {reflections[a].L}] {i} // 2theta {val1}";
                else
                    s += $"ReflectionXI {(val1)} {(i)} // [{reflections[a].H} {reflections[a].K} {reflections[a].L}]";

                if (isDouble)
                    s += " | Overlapping peak";

                // The separator depends on position in the input list, not on what was written, so
                // when the last reflection is skipped the text ends with a line break.
                s += a < reflections.Count - 1 ? "\r\n" : "";
            }

            return s;
        }
    }
}

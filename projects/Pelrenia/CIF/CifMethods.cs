/*
 * Reads CIF text into DBCrystal records, writes a crystal back out as Cell inscription text, and
 * writes refinement results as a new CIF. GetCrystalInfoFromCIF unifies line ends, strips comments
 * and splits the text into data blocks. For each block it reads single entries through a tag
 * switch, offers each loop in turn to the atom, symmetry, anisotropic and reference readers, then
 * applies displacements and an origin shift to the atoms. WriteCellSin walks the atoms in order
 * and merges shared positions into Sites. It passes per-call label and identifier sets through its
 * helpers, so generated names are checked against those already used in the same Cell, and inserts
 * rigid-body blocks last, once atom labels are known.
 */
using BaseLibrary.Numbers;
using BaseLibrary.Text;
using Pelrenia.Basic;
using Pelrenia.Crystallography;
using Pelrenia.Math;
using Pelrenia.Objects;
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Pelrenia.CIF
{
    /// <summary>
    /// Per-crystal state lives only in locals passed between the helpers; the static fields are the
    /// tolerances, the two shared service instances and a public flag.
    /// </summary>
    public static class CifMethods
    {
        public static bool ToInitialize;

        /// <summary>
        /// Range that CellUiso clamps a Cell line's Uiso to; for example -0.5 is written as -0.3
        /// and 3.1 as 2.5, each with the CIF value kept in the line comment.
        /// </summary>
        private const double CellUisoMin = -0.3;
        private const double CellUisoMax = 2.5;

        /// <summary>
        /// Tolerances of CanJoinSite: positions agree within 0.001 in fractional units,
        /// displacement values within 1e-6, and a group's occupancies may add up to 1.001.
        /// SamePosition reuses the 1e-6 value to compare rigid-body member images.
        /// </summary>
        private const double SitePositionTolerance = 1e-3;
        private const double SiteDisplacementTolerance = 1e-6;
        private const double SiteOccupancyTolerance = 1e-3;

        /// <summary>
        /// Appends one DBCrystal for each data block that holds crystal data and returns the
        /// problems found as log lines. results is only added to, never cleared, and every crystal
        /// keeps the whole original text in CIFFile, not only its own block. An empty input, or one
        /// without a data block, leaves results unchanged.
        /// </summary>
        public static List<string> GetCrystalInfoFromCIF(string cifTextOriginal, List<DBCrystal> results)
        {
            var log = new List<string>();

            if (string.IsNullOrWhiteSpace(cifTextOriginal))
            {
                log.Add("CifText is empty or null");
                return log;
            }

            // Line ends are unified before the comment pattern runs, so it and every later pattern
            // only meet a plain newline as a line break.
            var cifText = RegExCif.EndLine.Replace(cifTextOriginal, "\n");
            cifText = RegExCif.Comment.Replace(cifText, "");

            var blocks = RegExCif.DataBlock.Matches(cifText);

            if (blocks.Count == 0)
            { 
                log.Add("the text don't have cif format");
                return log;
            }

            // The skip below applies only when there are several blocks: a lone block is read even
            // when it has neither cell nor atom sites.
            foreach (Match mBlock in blocks)
            {
                // Beside other blocks, a block with neither cell nor atom sites (a publication block such
                // as data_global) holds no crystal.
                if (blocks.Count > 1 && !mBlock.Value.Contains("_cell_length_a", StringComparison.OrdinalIgnoreCase)
                    && !mBlock.Value.Contains("_atom_site_fract_x", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Per-block accumulators. Most guards below keep the first value met for a tag, so
                // a repeated tag cannot overwrite it. Cell slots start as NaN so SetCell can tell
                // an unset slot from a set one, and cellSlotBad records a tag whose value never
                // parsed.
                var result = new DBCrystal { CIFFile = cifTextOriginal };
                string spg1 = null;
                string spg2 = null;
                string spg3 = null;
                double[] cell = new double[] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
                bool[] cellSlotBad = new bool[6];
                string mineral = null;
                string systematicName = null;
                string structuralFormula = null;
                string summaryFormula = null;
                int z = 0;
                double? timperature1 = null;
                double? timperature2 = null;
                string db1 = null, db1Code = null;
                string db2 = null, db2Code = null;
                DBReference reference = null;

                // Each single entry yields a Tag and a Value group; lowercasing the tag makes the
                // switch case-insensitive. rawValue feeds the number parsers, while text fields go
                // through EntryValue, which also reads a multi-line Text field.
                foreach (Match mMRow in RegExCif.Entry.Matches(mBlock.Value))
                {
                    string label = mMRow.Groups["Tag"].Value.ToLowerInvariant();
                    string rawValue = mMRow.Groups["Value"].Value;

                    switch (label)
                    {
                        // Hall, Hermann-Mauguin and table-number symbols are collected separately;
                        // after the loop they are tried in that order, and the first that resolves
                        // wins.
                        case "_space_group_name_hall":
                        case "_symmetry_space_group_name_hall":
                            if (spg1 == null)
                            {
                                spg1 = EntryValue(mMRow);
                            }
                            break;
                        case "_space_group_name_h-m":
                        case "_space_group_name_h-m_alt":
                        case "_symmetry_space_group_name_h-m":
                        case "_symmetry_space_group_name_h-m_alt":
                            if (spg2 == null)
                            {
                                spg2 = EntryValue(mMRow);
                            }
                            break;
                        case "_space_group_it_number":
                        case "_symmetry_space_group_it_number":
                        case "_int_tables_number":
                        case "_symmetry_int_tables_number":
                            if (spg3 == null)
                            {
                                spg3 = EntryValue(mMRow);
                            }
                            break;
                        case "_cell_length_a":
                            SetCell(rawValue, cell, 0, cellSlotBad);
                            break;
                        case "_cell_length_b":
                            SetCell(rawValue, cell, 1, cellSlotBad);
                            break;
                        case "_cell_length_c":
                            SetCell(rawValue, cell, 2, cellSlotBad);
                            break;
                        case "_cell_angle_alpha":
                            SetCell(rawValue, cell, 3, cellSlotBad);
                            break;
                        case "_cell_angle_beta":
                            SetCell(rawValue, cell, 4, cellSlotBad);
                            break;
                        case "_cell_angle_gamma":
                            SetCell(rawValue, cell, 5, cellSlotBad);
                            break;
                        case "_cell_formula_units_z":
                            // A Z that does not parse as a plain integer leaves z at 0, so a later
                            // Z entry can still fill it.
                            if (z == 0 && int.TryParse(EntryValue(mMRow), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedZ))
                            {
                                z = parsedZ;
                            }
                            break;
                        case "_diffrn_ambient_temperature":
                            // ParseTemperature returns null for an unparsable, non-finite or
                            // non-positive value, so such an entry leaves the slot open for a
                            // later one. The ambient temperature is preferred over the cell
                            // measurement one when both exist.
                            if (!timperature1.HasValue)
                            {
                                timperature1 = ParseTemperature(rawValue);
                            }
                            break;
                        case "_cell_measurement_temperature":
                            if (!timperature2.HasValue)
                            {
                                timperature2 = ParseTemperature(rawValue);
                            }
                            break;
                        case "_chemical_name_mineral":
                            if (mineral == null)
                            {
                                mineral = EntryValue(mMRow);
                            }
                            break;
                        case "_chemical_name_systematic":
                            if (systematicName == null)
                            {
                                systematicName = EntryValue(mMRow);
                            }
                            break;
                        case "_chemical_formula_structural":
                            if (structuralFormula == null)
                            {
                                structuralFormula = EntryValue(mMRow);
                            }
                            break;
                        case "_chemical_formula_sum":
                            if (summaryFormula == null)
                            {
                                summaryFormula = EntryValue(mMRow);
                            }
                            break;
                        case "_publ_section_title":
                            // The reference is created on its first field; while reference is
                            // still null the null-conditional test is true, so the title is taken.
                            if (reference?.Title == null)
                            {
                                (reference ?? (reference = new DBReference())).Title = EntryValue(mMRow);
                            }
                            break;
                        case "_journal_name_full":
                            if (reference?.Journal == null)
                            {
                                (reference ?? (reference = new DBReference())).Journal = EntryValue(mMRow);
                            }
                            break;
                        case "_journal_page_first":
                            // Numeric reference fields count 0 as unset, so a value of 0 can be
                            // replaced by a later entry. The cast drops any fraction, for example
                            // 12.7 becomes page 12.
                            if (reference == null || reference.PageStart == 0)
                            {
                                GetValueNumber(rawValue, out var page);
                                if (!double.IsNaN(page))
                                {
                                    (reference ?? (reference = new DBReference())).PageStart = (int)page;
                                }
                            }
                            break;
                        case "_journal_volume":
                            if (reference == null || reference.Volume == 0)
                            {
                                GetValueNumber(rawValue, out var volume);
                                if (!double.IsNaN(volume))
                                {
                                    (reference ?? (reference = new DBReference())).Volume = (int)volume;
                                }
                            }
                            break;
                        case "_journal_year":
                            if (reference == null || reference.Year == 0)
                            {
                                GetValueNumber(rawValue, out var year);
                                if (!double.IsNaN(year))
                                {
                                    (reference ?? (reference = new DBReference())).Year = (int)year;
                                }
                            }
                            break;
                        default:
                            // Database codes come in two tag shapes. A tag such as
                            // _xyz_database_code gives the name between the first underscore and
                            // the suffix: with length 18 and suffix length 14 the substring starts
                            // at 1 and takes 3 characters, giving xyz. The length test requires at
                            // least one name character. The first matching tag sets both name and
                            // code.
                            if (label.EndsWith("_database_code", StringComparison.OrdinalIgnoreCase)
                                && label.Length > "_database_code".Length + 1)
                            {
                                if (db1 == null)
                                {
                                    db1 = label.Substring(1, label.Length - 1 - "_database_code".Length);
                                }
                                if (db1Code == null)
                                {
                                    db1Code = EntryValue(mMRow);
                                }
                            }
                            else if (label.StartsWith("_database_code_", StringComparison.OrdinalIgnoreCase)
                                && label.Length > "_database_code_".Length)
                            {
                                // The other shape, _database_code_xyz, gives the part after the
                                // prefix; it is used only when no tag of the first shape exists.
                                if (db2 == null)
                                {
                                    db2 = label.Substring("_database_code_".Length);
                                }
                                if (db2Code == null)
                                {
                                    db2Code = EntryValue(mMRow);
                                }
                            }
                            break;
                    }
                }

                if (db1 != null)
                {
                    // The name is upper-cased, so xyz is stored as XYZ.
                    result.Database = db1.ToUpperInvariant();
                    result.DataBaseCode = db1Code;
                }
                else if (db2 != null)
                {
                    result.Database = db2.ToUpperInvariant();
                    result.DataBaseCode = db2Code;
                }

                // Candidates in preference order; blank symbols are dropped, which also keeps
                // GetSpaceGroupInfoFromString from seeing empty text.
                var spg = new List<string>(3);
                if (!string.IsNullOrWhiteSpace(spg1)) spg.Add(spg1);
                if (!string.IsNullOrWhiteSpace(spg2)) spg.Add(spg2);
                if (!string.IsNullOrWhiteSpace(spg3)) spg.Add(spg3);

                SpaceGroupInfo spaceGroup = new SpaceGroupInfo();

                if (spg.Count > 0)
                {
                    // If no candidate resolves, spaceGroup holds the result of the last one tried,
                    // and the log names the first candidate. The crystallographic record is still
                    // built from that result's Index and Lattice.
                    foreach (string spgS in spg)
                    {
                        spaceGroup = GetSpaceGroupInfoFromString(spgS);

                        if (spaceGroup.ITCNumber != 0) { break; }
                    }

                    if (spaceGroup.ITCNumber == 0)
                    {
                        log.Add($"Error in spatial group symbol: {spg[0]}");
                    }

                    result.DBCrystallographic = new DBCrystallographic() { SpaceGroupIndex = spaceGroup.Index, LatticeIndex = (int)spaceGroup.Lattice };
                }

                // Without any space group entry a fresh record is created here, so
                // result.DBCrystallographic is never null after this line.
                DBCrystallographic crystalInfo = result.DBCrystallographic ??= new DBCrystallographic();
                // The lattice system is taken from the space group only when its index is valid;
                // otherwise Triclinic makes NormalizeLattice keep all six cell values as read.
                Symbols.Lattice lattice = ((crystalInfo.SpaceGroupIndex >= 0) ? ((Symbols.Lattice)(byte)crystalInfo.LatticeIndex) : Symbols.Lattice.Triclinic);
                // The cell is dropped when a cell tag appeared but none of its occurrences parsed
                // as a number. A slot never mentioned is not bad and stays at 0 after
                // NormalizeLattice, which always returns six values, so the lattice log line below
                // appears only in the unparsable case.
                bool flag = false;
                for (int l = 0; l < 6; l++)
                {
                    if (cellSlotBad[l] && double.IsNaN(cell[l]))
                    {
                        flag = true;
                        break;
                    }
                }
                crystalInfo.Lattice = ((flag) ? null : NormalizeLattice(cell, lattice));
                if (crystalInfo.Lattice == null || crystalInfo.Lattice.Length == 0)
                {
                    log.Add($"CIF Data don't have informations about lattice parameters");
                }

                if (crystalInfo.SpaceGroupIndex < 0)
                {
                    log.Add($"CIF Data don't have informations about space group");
                }

                if (mineral != null)
                {
                    result.MineralName = mineral;
                }

                if (systematicName != null)
                {
                    result.ChemicalName = systematicName;
                }

                // The structural formula is preferred for display, while the element lookup below
                // prefers the sum formula.
                if (structuralFormula != null)
                {
                    result.ChemicalFormula = structuralFormula;
                }
                else if (summaryFormula != null)
                {
                    result.ChemicalFormula = summaryFormula;
                }

                crystalInfo.Z = z;

                result.Reference = reference;

                // Ambient temperature first, cell measurement temperature as fallback; null when
                // neither parsed to a positive value.
                result.MeasurementTemperatureK = (timperature1 ?? timperature2);

                // Each loop is offered to the readers in a fixed order: atom sites, symmetry
                // operations, anisotropic displacements, then reference and authors. A reader
                // returns null for a loop it does not recognise, and a recognised loop usually
                // ends its turn with continue. Aniso values and symmetry operations are only
                // collected here and applied after every loop, since such a loop may come before
                // the atom loop.
                var loops = RegExCif.Loop.Matches(mBlock.Value);
                Dictionary<string, double[]> anisoByLabel = null;
                // Elements declared by the formula help read element symbols out of labels in
                // AtomTypeToElemment.
                var cifElements = CifLabelElement.FormulaElements(summaryFormula ?? structuralFormula);
                List<SymmetryOperation> symops = null;
                foreach (Match loop in loops)
                {
                    List<DBAtom> lAtoms = GetAtoms(loop);
                    if (lAtoms?.Count > 0)
                    {
                        // An atom without a type is removed and the index is stepped back, so the
                        // atom that moved into its place is not skipped.
                        for (int ii = 0; ii < lAtoms.Count; ii++)
                        {
                            if (string.IsNullOrWhiteSpace(lAtoms[ii].Type))
                            {
                                lAtoms.RemoveAt(ii);
                                log.Add(string.Format(CultureInfo.InvariantCulture, "Type of atom number {0} in CIF not recognized",ii+1));
                                ii--;
                                continue;
                            }

                            bool type = true;
                            // Each distinct upper-cased element symbol is added to DBElements
                            // once; the search is linear over the elements found so far, across
                            // all atom loops of the block.
                            string elementIi = AtomTypeToElemment(lAtoms[ii].Type, cifElements).ToUpperInvariant();
                            for (int jj = 0; jj < result.DBElements.Count; jj++)
                            {
                                if (elementIi == result.DBElements[jj].Element)
                                {
                                    type = false;
                                    break;
                                }
                            }

                            if (type) result.DBElements.Add(new DBElement() { Element = elementIi });

                            // Absent Uiso and occupancy become 0 with a NotInCif flag. The Cell
                            // writer can then tell a value the CIF lacked from a CIF zero:
                            // CellUiso and the occupancy branch of WriteCellSin list the former
                            // under Not in CIF and comment the latter.
                            if (double.IsNaN(lAtoms[ii].Uiso))
                            {
                                lAtoms[ii].Uiso = 0;
                                lAtoms[ii].UisoNotInCif = true;
                            }

                            if (double.IsNaN(lAtoms[ii].Occ))
                            {
                                lAtoms[ii].Occ = 0;
                                lAtoms[ii].OccNotInCif = true;
                            }
                        }

                        // A later atom loop replaces the list of an earlier one.
                        result.DBCrystallographic.DBAtoms = (lAtoms);

                        continue;
                    }

                    {
                        List<SymmetryOperation> lsymops = GetSymmetryOperations(loop);
                        if (lsymops != null)
                        {
                            // A later symmetry loop replaces an earlier one. A loop whose
                            // operations do not all parse is not taken here and falls through to
                            // the next readers.
                            symops = lsymops;
                            continue;
                        }
                    }

                    {
                        var laniso = GetAnisoUanis(loop);
                        if (laniso != null)
                        {
                            // Anisotropic values from several loops are merged by label,
                            // case-insensitively; a later row for the same label overwrites the
                            // earlier one.
                            anisoByLabel ??= new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
                            foreach (var kv in laniso)
                            {
                                anisoByLabel[kv.Key] = kv.Value;
                            }

                            continue;
                        }
                    }

                    var loopReference = GetReference(loop);

                    // A loop reference fills only the fields the single entries left empty, with 0
                    // counting as empty for the numbers; when there was no reference at all, the
                    // loop's reference is taken whole.
                    if (loopReference != null)
                    {
                        if (result.Reference == null)
                        {
                            result.Reference = loopReference;
                            continue;
                        }

                        if (string.IsNullOrEmpty(result.Reference.Title))
                        {
                            result.Reference.Title = loopReference.Title;
                        }

                        if (string.IsNullOrEmpty(result.Reference.Authors))
                        {
                            result.Reference.Authors = loopReference.Authors;
                        }

                        if (string.IsNullOrEmpty(result.Reference.Journal))
                        {
                            result.Reference.Journal = loopReference.Journal;
                        }

                        if (result.Reference.Volume == 0)
                        {
                            result.Reference.Volume = loopReference.Volume;
                        }

                        if (result.Reference.Year == 0)
                        {
                            result.Reference.Year = loopReference.Year;
                        }

                        if (result.Reference.PageStart == 0)
                        {
                            result.Reference.PageStart = loopReference.PageStart;
                        }
                    }

                    // Authors from a loop with _publ_author_name replace any authors already set,
                    // one name per line.
                    string authors = GetAuthors(loop);

                    if (!string.IsNullOrEmpty(authors))
                    {
                        (result.Reference ?? (result.Reference = new DBReference())).Authors = authors;
                    }
                }

                // Displacements attach by label and the origin shift moves only coordinates, so
                // both act on the final atom list of the block without interfering.
                ApplyAnisoToAtoms(result.DBCrystallographic?.DBAtoms, anisoByLabel);

                // When the CIF's own operations match the declared space group up to an origin
                // shift, every atom is moved into the declared origin.
                AlignAtomsToSymmetryOperations(spaceGroup, symops, result.DBCrystallographic?.DBAtoms, log);

                // DBCrystallographic was set above, so only the atom list is tested.
                if ((result.DBCrystallographic.DBAtoms == null || result.DBCrystallographic.DBAtoms?.Count == 0))
                {
                    log.Add($"CIF Data don't have infromation about atoms");                 
                }

                // Each block that reaches this point is appended, even when the log reports
                // problems with it.
                results.Add(result);
            }

            return log;
        }

        /// <summary>
        /// Resolves a symbol to a table entry, retrying with rewritten forms: a trailing H or R may
        /// become a setting suffix, a trailing S or Z becomes origin choice :1 or :2, and
        /// underscores become spaces. An ITCNumber of 0 in the result means no form resolved. The
        /// symbol must not be blank, since its last character is read.
        /// </summary>
        public static SpaceGroupInfo GetSpaceGroupInfoFromString(string spacegroup)
        {
            var spacegroupInf = new SpaceGroupInfo();

            string s = spacegroup.Trim();

            Match m = null;

            if (s[s.Length - 1] == 'H' || s[s.Length - 1] == 'R')
            {
                m = RegExCif.HRReplace.Match(s);

                // Only when the HRReplace match lacks its Point group is the match replaced by a
                // colon plus its Char group; every later lookup uses the rewritten text.
                if (m.Success && !m.Groups["Point"].Success)
                {
                    s = RegExCif.HRReplace.Replace(s, ":" + m.Groups["Char"].Value);
                }
            }

            spacegroupInf = SGMethods.GetSpaceGroup(s);

            if (spacegroupInf.ITCNumber == 0)
            {
                // Tried only when the lookup failed: a symbol ending in a space and S loses both
                // and gains :1.
                if (s[s.Length - 1] == 'S')
                {
                    s = s.Remove(s.Length - 1);
                    s = s.TrimEnd();
                    s += ":1";
                    spacegroupInf = SGMethods.GetSpaceGroup(s);
                }
                else if (s[s.Length - 1] == 'Z')
                {
                    s = s.Remove(s.Length - 1);
                    s = s.TrimEnd();
                    s += ":2";
                    spacegroupInf = SGMethods.GetSpaceGroup(s);
                }
            }

            // This lookup replaces any earlier result, even a successful one, whenever the text
            // still holds an underscore; for example _C_2/c is looked up as C 2/c with a leading
            // space.
            if (s.Contains('_'))// for names like"_C_2/c"
            {
                s = s.Replace('_', ' ');
                
                spacegroupInf = SGMethods.GetSpaceGroup(s);
            }

            return spacegroupInf;
        }

        /// <summary>
        /// Display name in priority order: mineral name, systematic name, formula, then database
        /// and code joined by a dash, the last only when elements were found and both parts are
        /// set; otherwise empty.
        /// </summary>
        public static string GetCrystalName(this DBCrystal crystal)
        {
            if (!string.IsNullOrWhiteSpace(crystal.MineralName)) return crystal.MineralName;
            if (!string.IsNullOrWhiteSpace(crystal.ChemicalName)) return crystal.ChemicalName;
            if (!string.IsNullOrWhiteSpace(crystal.ChemicalFormula)) return crystal.ChemicalFormula;
            if (crystal.DBElements.Count > 0 && !string.IsNullOrWhiteSpace(crystal.Database) && !string.IsNullOrWhiteSpace(crystal.DataBaseCode)) { return string.Concat(crystal.Database, " - ", crystal.DataBaseCode); }

            return string.Empty;
        }

        /// <summary>
        /// Passes the crystal's database, code, display name and formula to the full writer for the
        /// header and element lookup; a crystal without crystallographic data gives an empty
        /// string.
        /// </summary>
        public static string WriteCellSin(DBCrystal crystal, bool useWyckPostion)
        {
            if (crystal.DBCrystallographic == null) return string.Empty;

            return WriteCellSin(crystal.DBCrystallographic, crystal.Database, crystal.DataBaseCode, crystal.GetCrystalName(), useWyckPostion, crystal.ChemicalFormula);
        }

        /// <summary>
        /// Shared by every call: Wyckoff lookup and coordinate text, and identifier generation.
        /// </summary>
        private static readonly WyckoffServices wyckoffServices = new WyckoffServices();
        private static readonly PelreniaTextServices pelreniaTextServices = new PelreniaTextServices();

        /// <summary>
        /// Escapes the label, then tries _0, _1 and so on until the name is free; with O1 and O1_0
        /// taken it returns O1_1. It does not record the name, so each caller adds the result to
        /// used itself.
        /// </summary>
        private static string UniqueLabel(string label, HashSet<string> used)
        {
            label = CellLabelText(label);        // a quote cannot be escaped inside a quoted name

            if (!used.Contains(label))
            {
                return label;
            }

            for (int n = 0; ; n++)
            {
                string candidate = label + "_" + n.ToString(CultureInfo.InvariantCulture);
                if (!used.Contains(candidate))
                {
                    return candidate;
                }
            }
        }

        private static string CellLabelText(string text)
        {
            // Each double quote becomes two apostrophes, so the text can sit inside a
            // double-quoted name without ending it.
            return text.Replace("\"", "''", StringComparison.Ordinal);
        }

        // Uiso as written in a Cell line: zero gets a default value, values out of range are clamped
        // and the original value goes into the comment
        private static (string Value, string Comment, bool NotInCif) CellUiso(DBAtom atom, bool keepZeroUiso = false)
        {
            double uiso = atom.Uiso;

            // NaN is passed on as the literal text NaN, with no comment.
            if (double.IsNaN(uiso))
            {
                return ("NaN", null, false);
            }

            // A zero from the CIF is written as 0.003 with the comment Uiso = 0. A zero that
            // stands for an absent value gets no comment but the NotInCif flag, so the caller
            // lists Uiso under Not in CIF. keepZeroUiso skips this and writes 0.
            if (uiso == 0 && !keepZeroUiso)
            {
                return ("0.003", atom.UisoNotInCif ? null : "Uiso = 0", atom.UisoNotInCif);
            }

            // The exact value is formatted once for the out-of-range comments; for example 3.1 is
            // written as 2.5 with the comment Uiso = 3.1.
            string exact = uiso.ToString("G", CultureInfo.InvariantCulture);

            if (uiso < CellUisoMin)
            {
                return (CellUisoMin.ToString("G", CultureInfo.InvariantCulture), "Uiso = " + exact, false);
            }

            if (uiso > CellUisoMax)
            {
                return (CellUisoMax.ToString("G", CultureInfo.InvariantCulture), "Uiso = " + exact, false);
            }

            return (uiso.ToString("G", CultureInfo.InvariantCulture), null, false);
        }

        // Line comment of an atom or Site: what the CIF said, then what it did not have
        private static string CellAtomComment(List<string> inCif, List<string> notInCif)
        {
            // For example inCif holding Uiso = 0 and notInCif holding Occ give a space, two
            // slashes, then In CIF: Uiso = 0; Not in CIF: Occ. The leading space lets callers
            // append it straight to the line, and the result is empty when both lists are.
            var parts = new List<string>(2);

            if (inCif.Count > 0)
            {
                parts.Add("In CIF: " + string.Join(", ", inCif));
            }

            if (notInCif.Count > 0)
            {
                parts.Add("Not in CIF: " + string.Join(", ", notInCif));
            }

            return parts.Count == 0 ? "" : " // " + string.Join("; ", parts);
        }

        /// <summary>
        /// Writes one Cell: an optional header comment, the Cell line, a Z line, then one line per
        /// atom or one Site block per shared position, with rigid-body blocks inserted before the
        /// atom lines at the end. The label, identifier and Uanis name sets live for this call
        /// only, so names are checked within one Cell but not across Cells.
        /// </summary>
        public static string WriteCellSin(DBCrystallographic crystalInfo, string dataBase, string dbCode, string name, bool useWyckPosition, string chemicalFormula = null, bool keepZeroUiso = false)
        {
            StringBuilder result = new StringBuilder();
            // Elements declared by the chemical formula, used to read element symbols out of atom labels
            HashSet<string> formulaElements = CifLabelElement.FormulaElements(chemicalFormula);
            // Identifiers of the generated coordinate and fraction variables
            List<string> identifiers = new List<string>();
            // Labels taken by the atoms and Sites in this Cell
            HashSet<string> usedLabels = new HashSet<string>(StringComparer.Ordinal);
            // Identifiers already used by generated Uanis parameters
            UanisIdentifierRegistry uanisIdentifiers = new UanisIdentifierRegistry();

            // Header examples: database ABC, code 12 and name Quartz give // ABC 12 | Quartz; a
            // name alone gives // Quartz; a code without a database is dropped.
            string header = string.Empty;

            if (!string.IsNullOrWhiteSpace(dataBase))
            {
                header += $@"// {dataBase}";

                if (!string.IsNullOrWhiteSpace(dbCode))
                {
                    header += $@" {dbCode}";
                }
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                if (!string.IsNullOrWhiteSpace(header))
                {
                    header += $@" | ";
                }
                else
                {
                    header += $@"// ";
                }

                header += $@"{name}";
            }

            if (!string.IsNullOrWhiteSpace(header)) 
                result.AppendLine(header);

            // The first line is appended without a line end, which the next call adds.
            result.Append(WriteCellSinFirstLine(crystalInfo));
            
            result.AppendLine();

            // Z 0 means it was not declared, so no line is written.
            if (crystalInfo.Z != 0)
            {
                result.AppendLine($"\t" + $"Z " + $"{crystalInfo.Z}");
            }

            string x, y, z, occ, uiso;
            string label = null;

            bool occZero;
            // Without a valid space group index g keeps its default value; its ITCNumber later
            // decides whether Uanis constraints are built.
            SpaceGroupInfo g = new SpaceGroupInfo();
            if (crystalInfo.SpaceGroupIndex >= 0)
            {
                g = Symbols.SpaceGroups[crystalInfo.SpaceGroupIndex];
            }
            Objects.Atoms.WyckoffInfo[] wycks = g.WyckoffInfos;

            // Atoms that share one site are written together as a Site
            Dictionary<int, List<int>> siteGroupOf = new Dictionary<int, List<int>>();
            // Only groups of two or more atoms are recorded, and every member maps to the same
            // list object, so the loop below writes each group once, at its first member.
            foreach (List<int> group in crystalInfo.DBAtoms == null ? new List<List<int>>() : GroupSharedSites(crystalInfo.DBAtoms, formulaElements, chemicalFormula))
            {
                if (group.Count > 1)
                {
                    foreach (int atomIndex in group)
                    {
                        siteGroupOf[atomIndex] = group;
                    }
                }
            }

            // Atoms of rigid bodies keep their coordinates as they are
            HashSet<int> rigidAtoms = new HashSet<int>();
            // Origin and member indices of every rigid body. Those atoms skip Wyckoff substitution
            // and always get a written label, since the RigidBody blocks refer to atoms by label.
            foreach (DBRigidBody body in crystalInfo.RigidBodies ?? new List<DBRigidBody>())
            {
                rigidAtoms.Add(body.OriginAtom);
                foreach (DBRigidBodyMember member in (IEnumerable<DBRigidBodyMember>)body.Members ?? Array.Empty<DBRigidBodyMember>())
                {
                    rigidAtoms.Add(member.Atom);
                }
            }

            // Labels written for the atoms, by atom index; rigid bodies refer to them
            Dictionary<int, string> writtenLabels = new Dictionary<int, string>();
            // Rigid bodies are inserted before the atom lines
            int dataStart = result.Length;

            // With no atoms the bound is a null int?, the comparison is false, and the loop does
            // not run.
            for (int i = 0; i < (crystalInfo.DBAtoms?.Count); i++)
            {
                if (siteGroupOf.TryGetValue(i, out List<int> group))
                {
                    if (group[0] == i)  // the first member of the group carries the whole Site
                    {
                        AppendSiteCellSin(result, crystalInfo.DBAtoms, group, useWyckPosition, wycks, g, identifiers, usedLabels, uanisIdentifiers, formulaElements, chemicalFormula, keepZeroUiso, rigidAtoms, writtenLabels);
                    }
                    continue;
                }

                string type1;
                // The type falls back to the label and then to empty text, which ends as an
                // unrecognised-type comment line below.
                if (!string.IsNullOrWhiteSpace( crystalInfo.DBAtoms[i].Type))
                {
                    type1 = crystalInfo.DBAtoms[i].Type;
                }
                else if (!string.IsNullOrWhiteSpace(crystalInfo.DBAtoms[i].Label))
                {
                    type1 = crystalInfo.DBAtoms[i].Label;
                }
                else
                {
                    type1 = string.Empty;
                }

                WyckoffInfo wyck = null;

                bool isRigid = rigidAtoms.Contains(i);
                if (useWyckPosition && !isRigid)
                {
                    // A Wyckoff letter declared in the CIF is used first; otherwise the position
                    // is looked up from the coordinates.
                    wyck = wycks.FirstOrDefault(w => w.Letter == crystalInfo.DBAtoms[i].Wyckoff);
                    wyck ??= wyckoffServices.GetWyckoffInfo(wycks, crystalInfo.DBAtoms[i].X, crystalInfo.DBAtoms[i].Y, crystalInfo.DBAtoms[i].Z);
                }

                occZero = false;

                // A label is written only when it differs from the type or the atom is rigid, and
                // never for the placeholder -. It carries its own trailing space so it slots in
                // before the coordinates: type Fe with label Fe1 gives Fe "Fe1" and the
                // coordinates, while type O with label O gives no label.
                if (!string.IsNullOrWhiteSpace(crystalInfo.DBAtoms[i].Label))
                {
                    if (isRigid || type1 != crystalInfo.DBAtoms[i].Label)
                    {
                        if (crystalInfo.DBAtoms[i].Label != "-")
                        {
                            string labelI = UniqueLabel(crystalInfo.DBAtoms[i].Label, usedLabels);
                            usedLabels.Add(labelI);
                            label = $@"""{labelI}"" ";
                        }
                        else
                        {
                            label = $@"";
                        }
                    }
                    else
                    {
                        label = $@"";
                    }
                }
                else 
                {
                    label = $@"";
                }

                // Rigid atoms keep round-trip numbers; others may get Wyckoff text with named free
                // parameters.
                if (!isRigid)
                {
                    (x, y, z) = CellSinCoordinates(
                        crystalInfo.DBAtoms[i],
                        wyck,
                        type1,
                        useWyckPosition,
                        identifiers);
                }
                else
                {
                    (x, y, z) = RigidCoordinates(crystalInfo.DBAtoms[i]);
                }

                List<string> notInCif = new List<string>(2);
                string occComment = null;

                // Occupancy text: NaN stays NaN; a zero becomes 1, listed under Not in CIF when
                // the CIF had no value or commented Occ = 0 when it did; a negative value becomes
                // 0 with the original in the comment, for example Occ = -0.2; any other value is
                // written as is.
                if (double.IsNaN(crystalInfo.DBAtoms[i].Occ))
                {
                    occ = $"NaN";
                }
                else if (crystalInfo.DBAtoms[i].Occ == 0)
                {
                    occ = $"1";
                    if (crystalInfo.DBAtoms[i].OccNotInCif)
                    {
                        notInCif.Add("Occ");
                    }
                    else
                    {
                        occZero = true;
                    }
                }
                else if (crystalInfo.DBAtoms[i].Occ < 0)
                {
                    occ = $"0";
                    occComment = "Occ = " + crystalInfo.DBAtoms[i].Occ.ToString("G", CultureInfo.InvariantCulture);
                }
                else
                {
                    occ = $"{crystalInfo.DBAtoms[i].Occ.ToString("G", CultureInfo.InvariantCulture)}";
                }

                // An anisotropic atom gets no Uiso on its line, so its line has one field fewer
                // than an isotropic one.
                bool hasUanis = crystalInfo.DBAtoms[i].HasUanis;
                string uisoComment = null;

                // Anisotropic atoms keep their own Uanis line; Uiso would contradict it
                if (hasUanis)
                {
                    uiso = null;
                }
                else
                {
                    var bounded = CellUiso(crystalInfo.DBAtoms[i], keepZeroUiso);
                    uiso = bounded.Value;
                    uisoComment = bounded.Comment;
                    if (bounded.NotInCif) notInCif.Insert(0, "Uiso");
                }

                // Type resolution follows the order of CorrectedAtomType: the corrected name, then
                // a D or T isotope read as hydrogen, then an element found in the label. The steps
                // are spelled out here to know which route matched, for the comment.
                string sinAtomType = Objects.Atoms.AtomMethods.TryCorrectAtomName(type1);

                string elementFromLabel = null;

                // D / T are not inscription types; the CIF symbol there is an isotope label, not a neutral element
                string isotopeType = null;
                if (string.IsNullOrWhiteSpace(sinAtomType))
                {
                    string hydrogenOfIsotope = HydrogenOfIsotope(type1, TypeComesFromLabel(crystalInfo.DBAtoms[i]), chemicalFormula);
                    if (hydrogenOfIsotope != null)
                    {
                        sinAtomType = hydrogenOfIsotope;
                        isotopeType = type1;
                    }
                }

                // A label such as N2-, a CIF label not equal to the type symbol
                if (string.IsNullOrWhiteSpace(sinAtomType) && CifLabelElement.TryGetElement(type1, formulaElements, out string labelElement))
                {
                    sinAtomType = Objects.Atoms.AtomMethods.TryCorrectAtomName(labelElement);
                    if (!string.IsNullOrWhiteSpace(sinAtomType))
                    {
                        elementFromLabel = type1;
                    }
                }

                if (elementFromLabel != null || isotopeType != null)
                {
                    // element name stands in for a label with a different meaning (typed label)
                    if (string.IsNullOrEmpty(label) && !string.IsNullOrWhiteSpace(crystalInfo.DBAtoms[i].Label) && crystalInfo.DBAtoms[i].Label != "-")
                    {
                        string labelI = UniqueLabel(crystalInfo.DBAtoms[i].Label, usedLabels);
                        usedLabels.Add(labelI);
                        label = $@"""{labelI}"" ";
                    }
                }

                // No label is recorded for such an atom, so a rigid body with it as origin is
                // written as a comment only, and as a member it is reported as unlisted.
                if (string.IsNullOrWhiteSpace(sinAtomType))
                {
                    // An unknown type is kept as a comment line
                    result.AppendLine("\t" + $"// " + string.Format(CultureInfo.InvariantCulture, "Atom type not recognized: {0}", CellLabelText(type1)));
                    continue;
                }

                // writtenLabels holds the bare label, without the quotes and trailing space;
                // rigid-body lines add their own quotes.
                if (label.Length > 0)
                {
                    writtenLabels[i] = label.Trim().Trim('"');
                }

                List<string> additionalComment = new List<string>(4);
                if (elementFromLabel != null)
                {
                    additionalComment.Add("element from label " + CellLabelText(elementFromLabel));
                }
                if (isotopeType != null)
                {
                    additionalComment.Add("hydrogen isotope " + CellLabelText(isotopeType));
                }
                if (uisoComment != null)
                {
                    additionalComment.Add(uisoComment);
                }
                if (occZero)
                {
                    additionalComment.Add("Occ = 0");
                }
                if (occComment != null)
                {
                    additionalComment.Add(occComment);
                }

                // The notes join in this order: element from label, isotope, Uiso and occupancy
                // notes under In CIF, then Not in CIF.
                string comment = CellAtomComment(additionalComment, notInCif);

                // The charge of a type that lost it by the correction is written as a separate Nox line
                int? noxLost = NoxLostByTypeCorrection(type1, sinAtomType);

                // From here type1 holds the resolved element, used on the line and as a fallback
                // for the Uanis identifier.
                type1 = sinAtomType;

                if (hasUanis)
                {
                    // Constrained Uanis parameters need Wyckoff mode, a known Wyckoff position and
                    // a resolved space group. The identifier is the label, or the type, followed
                    // by the 1-based atom index, so label Fe1 at index 0 reserves Fe11 unless
                    // taken. Otherwise the six values are written plainly, missing ones as 0.
                    AdpConstraints constraints = useWyckPosition && wyck != null && g.ITCNumber != 0 ? CrystallographyExtensions.GetAdpConstraints(wyck, g) : null;
                    string uanisBody;
                    if (constraints != null)
                    {
                        var anisotropy = crystalInfo.DBAtoms[i];
                        double[] rawUanis = new[] { anisotropy.U11 ?? 0, anisotropy.U22 ?? 0, anisotropy.U33 ?? 0, anisotropy.U12 ?? 0, anisotropy.U13 ?? 0, anisotropy.U23 ?? 0 };
                        string labelForName = anisotropy.Label.IsNotNullOrWhiteSpace() ? anisotropy.Label : type1;
                        string identifier = uanisIdentifiers.Reserve(labelForName + (i + 1));
                        uanisBody = UanisServices.BuildUanisParametersText(rawUanis, constraints, identifier);
                    }
                    else
                    {
                        uanisBody = FormatUanis(crystalInfo.DBAtoms[i]);
                    }
                    // Line order is fixed: atom line, optional Nox line, then Uanis.
                    result.AppendLine($"\t" + $"{type1} {label}{x} {y} {z} {occ}{comment}");
                    if (noxLost != null) result.AppendLine($"\t\t" + $"Nox " + noxLost.Value.ToString(CultureInfo.InvariantCulture));
                    result.AppendLine($"\t\t" + $"Uanis " + uanisBody);
                }
                else
                {
                    result.AppendLine($"\t" + $"{type1} {label}{x} {y} {z} {occ} {uiso}{comment}");
                    if (noxLost != null) result.AppendLine($"\t\t" + $"Nox " + noxLost.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            // Inserted at dataStart, so rigid bodies follow the Cell and Z lines but precede every
            // atom line.
            if (crystalInfo.RigidBodies?.Count > 0)
            {
                result.Insert(dataStart, RigidBodiesCellSin(crystalInfo.RigidBodies, writtenLabels, crystalInfo));
            }

            return result.ToString();
        }

        // Coordinates of a Cell line: the Wyckoff text with named free parameters in Wyckoff-position mode,
        // else the CIF values.
        private static (string X, string Y, string Z) CellSinCoordinates(DBAtom atom, WyckoffInfo wyck, string type, bool useWyckPosition, List<string> identifiers)
        {
            // In Wyckoff mode each free parameter letter in the position text is renamed to the
            // letter plus the element, so for an element Fe x becomes xFe before UpdateIdentifier
            // checks it against identifiers; the result is then recorded there. The rename is also
            // applied in the other two coordinates, since a position such as x,x,z shares one
            // parameter.
            string x = null;
            string y = null;
            string z = null;
            if (useWyckPosition && wyck != null && atom.X.IsNotNaN() && atom.Y.IsNotNaN() && atom.Z.IsNotNaN())
            {
                (x, y, z) = wyckoffServices.GetPelreniaTextFromWyckoff(wyck, atom.X, atom.Y, atom.Z);

                string renamedX = null, renamedY = null, renamedZ = null;

                if (x.IsNotNullOrWhiteSpace() && x.Contains('x'))
                {
                    renamedX = $"x" + AtomTypeToElemment(type?.Trim('"', ' '));
                    renamedX = pelreniaTextServices.UpdateIdentifier(renamedX, identifiers);
                    x = x.Replace("x", renamedX);
                    identifiers.Add(renamedX);
                    if (y.Contains('x'))
                    {
                        y = y.Replace("x", renamedX);
                    }
                    if (z.Contains('x'))
                    {
                        z = z.Replace("x", renamedX);
                    }
                }
                if (y.IsNotNullOrWhiteSpace() && y.Contains('y'))
                {
                    renamedY = $"y" + AtomTypeToElemment(type?.Trim('"', ' '));
                    renamedY = pelreniaTextServices.UpdateIdentifier(renamedY, identifiers);
                    y = y.Replace("y", renamedY);
                    identifiers.Add(renamedY);
                    if (x.Contains('y'))
                    {
                        x = x.Replace("y", renamedY);
                    }
                    if (z.Contains('y'))
                    {
                        z = z.Replace("y", renamedY);
                    }
                }
                if (z.IsNotNullOrWhiteSpace() && z.Contains('z'))
                {
                    renamedZ = $"z" + AtomTypeToElemment(type?.Trim('"', ' '));
                    renamedZ = pelreniaTextServices.UpdateIdentifier(renamedZ, identifiers);
                    z = z.Replace("z", renamedZ);
                    identifiers.Add(renamedZ);
                    if (x.Contains('z'))
                    {
                        x = x.Replace("z", renamedZ);
                    }
                    if (y.Contains('z'))
                    {
                        y = y.Replace("z", renamedZ);
                    }
                }
            }

            // No Wyckoff text: the CIF value, written as a fraction where it is close to one,
            // or the CIF text where it is not a number
            if (x.IsNullOrWhiteSpace() || y.IsNullOrWhiteSpace() || z.IsNullOrWhiteSpace())
            {
                // Any missing coordinate text replaces all three with CIF values; a NaN means the
                // CIF value was not a number, so its original text is written. Identifiers
                // recorded above stay taken.
                x = double.IsNaN(atom.X) ? atom.Xstr : Objects.Atoms.AtomMethods.DoubleCloseToStringFraction(atom.X, false);
                y = double.IsNaN(atom.Y) ? atom.Ystr : Objects.Atoms.AtomMethods.DoubleCloseToStringFraction(atom.Y, false);
                z = double.IsNaN(atom.Z) ? atom.Zstr : Objects.Atoms.AtomMethods.DoubleCloseToStringFraction(atom.Z, false);
            }

            return (x, y, z);
        }

        // Groups atoms of different elements on the same position, with the same displacement and a total
        // occupancy of at most one; each group is written as one Site.
        internal static List<List<int>> GroupSharedSites(IReadOnlyList<DBAtom> atoms, IReadOnlySet<string> formulaElements = null, string chemicalFormula = null)
        {
            // Greedy and order-dependent: each atom joins the first existing group that accepts
            // it, else starts its own, and the first atom of a group fixes position and
            // displacement. For example Fe at 0,0,0 with occupancy 0.6 and Mg there with 0.4 and
            // equal Uiso form one group; a later Fe at that place starts a new group, because the
            // element repeats.
            var groups = new List<List<int>>();
            var types = atoms.Select(atom => SiteElementType(atom, formulaElements, chemicalFormula)).ToArray();

            for (int i = 0; i < atoms.Count; i++)
            {
                // An atom without an element type is never offered to a group and always stands
                // alone.
                List<int> group = types[i] == null
                    ? null
                    : groups.FirstOrDefault(g => CanJoinSite(atoms, types, g, i));
                if (group != null)
                {
                    group.Add(i);
                }
                else
                {
                    groups.Add(new List<int> { i });
                }
            }

            return groups;
        }

        // The element an atom contributes to a Site; atoms without a known element, without a positive
        // occupancy or with a charge the correction would lose are never grouped
        private static string SiteElementType(DBAtom atom, IReadOnlySet<string> formulaElements, string chemicalFormula)
        {
            string raw = !string.IsNullOrWhiteSpace(atom.Type) ? atom.Type : atom.Label;

            // Atoms whose occupancy was absent in the CIF carry 0 after parsing, so they are never
            // grouped either.
            if (string.IsNullOrWhiteSpace(raw) || !double.IsFinite(atom.Occ) || atom.Occ <= 0)
            {
                return null;
            }

            string element = CorrectedAtomType(raw, formulaElements, TypeComesFromLabel(atom), chemicalFormula);

            if (string.IsNullOrWhiteSpace(element) || NoxLostByTypeCorrection(raw, element).HasValue)
            {
                return null;
            }

            return element;
        }

        // The same element resolution Cell writing uses for a single atom line
        internal static bool ResolvesAtomType(string type)
        {
            // With no formula and fromLabel false, the isotope route accepts a bare D or T and the
            // label-element route gets no formula elements.
            return CorrectedAtomType(type, null, false, null) != null;
        }

        // The type was taken from the label: no type given, or the same text as the label
        internal static bool TypeComesFromLabel(DBAtom atom)
        {
            // GetAtoms copies the label into an empty type, so equal texts also mark a type that
            // came from the label.
            return string.IsNullOrWhiteSpace(atom.Type) || string.Equals(atom.Type, atom.Label, StringComparison.Ordinal);
        }

        private static string CorrectedAtomType(string raw, IReadOnlySet<string> formulaElements, bool fromLabel, string chemicalFormula)
        {
            // Order: the corrected name, then hydrogen for a D or T isotope, then the element read
            // from the label and corrected; null when none applies.
            string name = Objects.Atoms.AtomMethods.TryCorrectAtomName(raw);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            string hydrogenOfIsotope = HydrogenOfIsotope(raw, fromLabel, chemicalFormula);
            if (hydrogenOfIsotope != null)
            {
                return hydrogenOfIsotope;
            }

            if (!CifLabelElement.TryGetElement(raw, formulaElements, out string element))
            {
                return null;
            }

            return Objects.Atoms.AtomMethods.TryCorrectAtomName(element);
        }

        // D and T are not inscription element types; the CIF symbol there is an isotope label.
        // As a type it is the whole isotope, as a label it qualifies a hydrogen the formula actually carries.
        internal static string HydrogenOfIsotope(string type, bool fromLabel = false, string chemicalFormula = null)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return null;
            }

            // The neutral element of the trimmed, unquoted text decides; only D or T continue, and
            // both give H.
            string neutral = Objects.Atoms.AtomMethods.GetNeutralElement(type.Trim().Trim('"', '\'')).ToUpperInvariant();
            if (neutral != "D" && neutral != "T")
            {
                return null;
            }

            // From a label, the formula must contain the isotope symbol not followed by a
            // lower-case letter: formula C2 H3 D accepts D, while Dy2 O3 does not, since y
            // follows. A label with no formula is never read as an isotope.
            if (fromLabel && (chemicalFormula == null || !System.Text.RegularExpressions.Regex.IsMatch(chemicalFormula, neutral + @"(?![a-z])")))
            {
                return null;
            }

            return "H";
        }

        private static bool CanJoinSite(IReadOnlyList<DBAtom> atoms, string[] types, List<int> group, int candidate)
        {
            // Checks in order: the group's first atom has a type and no member shares the
            // candidate's element; each coordinate agrees with the first atom; both are
            // anisotropic or both isotropic; displacements agree; the occupancies still fit.
            DBAtom first = atoms[group[0]];
            DBAtom atom = atoms[candidate];

            if (types[group[0]] == null || group.Any(k => types[k] == types[candidate]))
            {
                return false;
            }

            if (!SameSiteCoordinate(first.X, first.Xstr, atom.X, atom.Xstr)
                || !SameSiteCoordinate(first.Y, first.Ystr, atom.Y, atom.Ystr)
                || !SameSiteCoordinate(first.Z, first.Zstr, atom.Z, atom.Zstr))
            {
                return false;
            }

            // An anisotropic atom never shares a Site with an isotropic one.
            if (first.HasUanis != atom.HasUanis)
            {
                return false;
            }

            if (first.HasUanis)
            {
                // Missing tensor components count as 0, and each of the six must agree within
                // 1e-6.
                var firstU = new double?[] { first.U11, first.U22, first.U33, first.U12, first.U13, first.U23 };
                var atomU = new double?[] { atom.U11, atom.U22, atom.U33, atom.U12, atom.U13, atom.U23 };
                for (int k = 0; k < 6; k++)
                {
                    if (System.Math.Abs((firstU[k] ?? 0.0) - (atomU[k] ?? 0.0)) > SiteDisplacementTolerance)
                    {
                        return false;
                    }
                }
            }
            else if (double.IsNaN(first.Uiso) == false || double.IsNaN(atom.Uiso) == false)
            {
                // Two NaN Uiso values match because this branch is skipped; one NaN and one number
                // fail, because the difference is NaN and the test is false.
                if (!(System.Math.Abs(first.Uiso - atom.Uiso) <= SiteDisplacementTolerance))
                {
                    return false;
                }
            }

            // For example 0.6 and 0.4 sum to 1.0 and join; 0.6 and 0.5 give 1.1 and do not.
            return group.Sum(k => atoms[k].Occ) + atom.Occ <= 1.0 + SiteOccupancyTolerance;
        }

        private static bool SameSiteCoordinate(double a, string aText, double b, string bText)
        {
            // Non-numeric coordinates match only when both are non-numeric with the same trimmed
            // text. Numbers are compared directly without wrapping across the cell edge, so 0.9995
            // and 0.0005 count as different positions.
            if (double.IsNaN(a) || double.IsNaN(b))
            {
                return double.IsNaN(a) && double.IsNaN(b) && string.Equals(aText?.Trim(), bText?.Trim(), StringComparison.Ordinal);
            }
            return System.Math.Abs(a - b) <= SitePositionTolerance;
        }

        // A group of atoms on one position as a Site line with one line per element;
        // the element fractions are named parameters, the last one takes the rest.
        private static void AppendSiteCellSin(StringBuilder result, IReadOnlyList<DBAtom> atoms, List<int> group, bool useWyckPosition, WyckoffInfo[] wycks, SpaceGroupInfo spaceGroupInfo, List<string> identifiers, HashSet<string> usedLabels, UanisIdentifierRegistry uanisIdentifiers, IReadOnlySet<string> formulaElements, string chemicalFormula, bool keepZeroUiso, IReadOnlySet<int> rigidAtoms = null, Dictionary<int, string> writtenLabels = null)
        {
            // The first atom of the group supplies type, Wyckoff position, label, coordinates and
            // displacement for the whole Site; the group counts as rigid when any member is.
            DBAtom first = atoms[group[0]];
            string type = !string.IsNullOrWhiteSpace(first.Type) ? first.Type : first.Label;
            bool isRigid = rigidAtoms != null && group.Any(rigidAtoms.Contains);

            WyckoffInfo wyck = null;
            if (useWyckPosition && !isRigid)
            {
                wyck = wycks.FirstOrDefault(w => w.Letter == first.Wyckoff)
                    ?? wyckoffServices.GetWyckoffInfo(wycks, first.X, first.Y, first.Z);
            }

            string label = string.Empty;
            if (!string.IsNullOrWhiteSpace(first.Label))
            {
                // The label rule matches the single-atom path, and every member records the one
                // written label so rigid bodies can name any of them.
                if (isRigid || type != first.Label)
                {
                    if (first.Label != "-")
                    {
                        string labelI = UniqueLabel(first.Label, usedLabels);
                        usedLabels.Add(labelI);
                        label = $@"""{labelI}"" ";
                        if (writtenLabels != null)
                        {
                            foreach (int member in group)
                            {
                                writtenLabels[member] = labelI;
                            }
                        }
                    }
                }
            }

            (string x, string y, string z) = isRigid
                ? RigidCoordinates(first)
                : CellSinCoordinates(first, wyck, type, useWyckPosition, identifiers);
            // A total occupancy within 0.001 of 1 is written as 1, for example 0.9995; otherwise
            // the sum itself, such as 0.8.
            double occupancy = group.Sum(k => atoms[k].Occ);
            string occ = System.Math.Abs(occupancy - 1.0) < SiteOccupancyTolerance ? "1" : occupancy.ToString("G", CultureInfo.InvariantCulture);
            // The Site comment lists each member's label, or its type when unlabelled, after In
            // CIF; a Uiso note is appended to the same list.
            List<string> siteAtoms = group.Select(k => CellLabelText(!string.IsNullOrWhiteSpace(atoms[k].Label) ? atoms[k].Label : atoms[k].Type)).ToList();

            if (first.HasUanis)
            {
                result.AppendLine($"\tSite {label}{x} {y} {z} {occ}{CellAtomComment(siteAtoms, new List<string>())}");
            }
            else
            {
                // A Site's Uiso comes from its first atom; CanJoinSite already required the
                // members to agree.
                var bounded = CellUiso(first, keepZeroUiso);
                string uiso = bounded.Value;
                string uisoComment = bounded.Comment;
                if (uisoComment != null)
                {
                    siteAtoms.Add(uisoComment);
                }
                result.AppendLine($"\tSite {label}{x} {y} {z} {occ} {uiso}{CellAtomComment(siteAtoms, bounded.NotInCif ? new List<string> { "Uiso" } : new List<string>())}");
            }

            // Each element but the last gets a named fraction of the total, and the last takes the
            // rest. Fe 0.25 and Mg 0.25 give a Site occupancy of 0.5 and the lines Fe (fFe = 0.5)
            // and Mg (1 - fFe), with fFe possibly renamed by UpdateIdentifier if taken.
            List<string> occupants = new List<string>();
            foreach (int k in group)
            {
                // Grouping already required this to resolve, so element is not null here.
                string element = CorrectedAtomType(!string.IsNullOrWhiteSpace(atoms[k].Type) ? atoms[k].Type : atoms[k].Label, formulaElements, TypeComesFromLabel(atoms[k]), chemicalFormula);
                string mixed;
                if (k == group[group.Count - 1])
                {
                    mixed = "(1 - " + string.Join(" - ", occupants) + ")";
                }
                else
                {
                    string fraction = pelreniaTextServices.UpdateIdentifier("f" + AtomTypeToElemment(element), identifiers);
                    identifiers.Add(fraction);
                    occupants.Add(fraction);
                    mixed = "(" + fraction + " = " + (atoms[k].Occ / occupancy).ToString("G", CultureInfo.InvariantCulture) + ")";
                }
                result.AppendLine($"\t\t{element} {mixed}");
            }

            // Uanis follows the element lines, with the same constraint rule as a single atom; the
            // identifier uses the first member's label, or its corrected type, and its 1-based
            // index.
            if (first.HasUanis)
            {
                AdpConstraints constraints = useWyckPosition && wyck != null && spaceGroupInfo.ITCNumber != 0
                    ? CrystallographyExtensions.GetAdpConstraints(wyck, spaceGroupInfo)
                    : null;
                string uanisBody;
                if (constraints != null)
                {
                    double[] rawUanis = new[] { first.U11 ?? 0, first.U22 ?? 0, first.U33 ?? 0, first.U12 ?? 0, first.U13 ?? 0, first.U23 ?? 0 };
                    string labelForName = first.Label.IsNotNullOrWhiteSpace() ? first.Label : Objects.Atoms.AtomMethods.TryCorrectAtomName(type);
                    string identifier = uanisIdentifiers.Reserve(labelForName + (group[0] + 1));
                    uanisBody = UanisServices.BuildUanisParametersText(rawUanis, constraints, identifier);
                }
                else
                {
                    uanisBody = FormatUanis(first);
                }
                result.AppendLine($"\t\tUanis {uanisBody}");
            }
        }

        // Coordinates of a rigid-body atom as they are, without Wyckoff construction
        private static (string X, string Y, string Z) RigidCoordinates(DBAtom atom)
        {
            // NaN coordinates come out as the text NaN.
            return (RigidNumber(atom.X), RigidNumber(atom.Y), RigidNumber(atom.Z));
        }

        // Round-trip number text
        private static string RigidNumber(double value)
        {
            // R gives text that parses back to the same double.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }

        // RigidBody blocks of a Cell; the Origin refers to the written label of the origin atom,
        // a body whose origin has no label is written as a comment only
        private static string RigidBodiesCellSin(IReadOnlyList<DBRigidBody> bodies, IReadOnlyDictionary<int, string> writtenLabels, DBCrystallographic crystalInfo)
        {
            // Per body: RigidBody, Origin, Rotation and Shift lines always, Distortion when it has
            // values, ReferenceCell only with exactly six values, then the members.
            var sb = new StringBuilder();
            foreach (DBRigidBody body in bodies)
            {
                if (!writtenLabels.TryGetValue(body.OriginAtom, out string originLabel))
                {
                    // The atom is named by its 1-based number, since it has no label to name it
                    // by.
                    sb.AppendLine($"\t" + $"// The RigidBody \"{CellLabelText(body.Name)}\" is not written: its Origin, the atom number {(body.OriginAtom + 1).ToString(CultureInfo.InvariantCulture)}, has no label");
                    continue;
                }

                sb.AppendLine($"\t" + $"RigidBody \"{body.Name}\"");
                sb.AppendLine($"\t\t" + $"Origin \"{originLabel}\"");
                sb.AppendLine($"\t\t" + $"Rotation " + string.Join(" ", body.Rotation.Select(RigidNumber)));
                sb.AppendLine($"\t\t" + $"Shift " + string.Join(" ", body.Shift.Select(RigidNumber)));

                double[] distortion = body.Distortion;
                if (distortion != null && distortion.Length > 0)
                {
                    sb.AppendLine($"\t\t" + $"Distortion " + string.Join(" ", distortion.Select(RigidNumber)));
                }

                double[] referenceCell = body.ReferenceCell;
                if (referenceCell != null && referenceCell.Length == 6)
                {
                    sb.AppendLine($"\t\t" + $"ReferenceCell " + string.Join(" ", referenceCell.Select(RigidNumber)));
                }

                AppendGroupMembers(sb, body, writtenLabels, crystalInfo);
            }

            return sb.ToString();
        }

        // Members line of a rigid body, plus a MemberImage line for each member whose symmetry operation
        // is not the nearest image to the origin, and a comment for each member without a label
        private static void AppendGroupMembers(StringBuilder sb, DBRigidBody body, IReadOnlyDictionary<int, string> writtenLabels, DBCrystallographic crystalInfo)
        {
            // Returns early when there are no members or no atoms, since the origin coordinates
            // are needed. Each labelled member is listed; its declared symmetry operation is
            // compared with the image the nearest-image search picks, and a MemberImage line keeps
            // the declared operation where they differ, where it cannot be parsed, or where the
            // search reports a conflict.
            IReadOnlyList<DBRigidBodyMember> members = body.Members;
            if (members == null || members.Count == 0 || crystalInfo.DBAtoms == null)
            {
                return;
            }

            var memberLabels = new List<string>(members.Count);
            var images = new List<(string Member, string Symmetry)>();
            var unwritten = new List<int>();

            // Without a valid space group index no space group operations are built, and the
            // fallback list from ItaSymmetryOperations is used.
            bool hasSpace = crystalInfo.SpaceGroupIndex >= 0 && crystalInfo.SpaceGroupIndex < Symbols.SpaceGroups.Length;
            SpaceGroupOperations spaceGroupOps = hasSpace
                ? SpaceGroupOperations.FromSpaceGroup(Symbols.SpaceGroups[crystalInfo.SpaceGroupIndex])
                : null;
            IReadOnlyList<SymmetryOperation> itaOps = hasSpace
                ? RigidBodySymmetry.ItaOperations(Symbols.SpaceGroups[crystalInfo.SpaceGroupIndex])
                : ItaSymmetryOperations.Default.For(-1);
            DBAtom originAtom = crystalInfo.DBAtoms[body.OriginAtom];
            double[] originFrac = new[] { originAtom.X, originAtom.Y, originAtom.Z };
            // Operations that leave the origin in place; the nearest-image search uses them.
            IReadOnlyList<SymmetryOperation> stabilizer = RigidBodySymmetry.Stabilizer(spaceGroupOps, originFrac);
            // The member coordinates live in the body's reference cell; without one, in the Cell's own
            double[] referenceCell = body.ReferenceCell;
            // Distances for the nearest image use the body's reference cell when it has six
            // values, else the Cell's lattice.
            var iMetricReference = CrystallographyMethods.BuildMetric((ReadOnlySpan<double>)(referenceCell != null && referenceCell.Length == 6 ? referenceCell : crystalInfo.Lattice));

            SymmetryOperation rotation = null;
            int[] shift = null;
            foreach (DBRigidBodyMember member in members)
            {
                if (!writtenLabels.TryGetValue(member.Atom, out string memberLabel))
                {
                    unwritten.Add(member.Atom);
                    continue;
                }

                memberLabels.Add(memberLabel);

                DBAtom memberAtom = crystalInfo.DBAtoms[member.Atom];
                double[] memberFrac = new[] { memberAtom.X, memberAtom.Y, memberAtom.Z };
                // A blank symmetry is written as 1_555 when a MemberImage line is needed.
                string memberOp = string.IsNullOrWhiteSpace(member.Symmetry) ? "1_555" : member.Symmetry;

                if (!RigidBodySymmetry.TryOperation(itaOps, member.Symmetry, ref rotation, ref shift))
                {
                    images.Add((memberLabel, memberOp));
                    continue;
                }

                // Declared image: the operation applied to the member coordinates plus its integer
                // translation; with no rotation set, the member coordinates themselves.
                double[] image = memberFrac;
                if (rotation != null)
                {
                    (double x, double y, double z) = rotation.ApplyToPointRaw(memberFrac[0], memberFrac[1], memberFrac[2]);
                    image = new[] { x + shift[0], y + shift[1], z + shift[2] };
                }

                NearestImageResult resolved = RigidBodySymmetry.ResolveNearestImage(
                    spaceGroupOps,
                    itaOps,
                    stabilizer,
                    originFrac,
                    memberFrac,
                    iMetricReference);

                // Images are compared within 1e-6 per axis, so a declared image one cell away from
                // the nearest one still gets a MemberImage line.
                if (resolved.Status == NearestImageStatus.Conflict || !SamePosition(resolved.Image, image))
                {
                    images.Add((memberLabel, memberOp));
                }
            }

            if (memberLabels.Count > 0)
            {
                // Members first, then MemberImage lines, then comments for unlabelled members;
                // labels are quoted.
                sb.AppendLine($"\t" + $"\t" + $"Members " + string.Join(" ", memberLabels.Select(l => $"\"{l}\"")));
            }
            foreach ((string member, string memberOp) in images)
            {
                sb.AppendLine($"\t" + $"\t" + $"MemberImage \"{member}\" \"{memberOp}\"");
            }
            foreach (int index in unwritten)
            {
                sb.AppendLine($"\t" + $"\t" + $"// The atom number {(index + 1).ToString(CultureInfo.InvariantCulture)} is not listed in Members: it has no label");
            }
        }

        private static bool SamePosition(double[] a, double[] b)
        {
            // No wrapping: positions differing by a whole cell are different.
            return System.Math.Abs(a[0] - b[0]) < SiteDisplacementTolerance
                && System.Math.Abs(a[1] - b[1]) < SiteDisplacementTolerance
                && System.Math.Abs(a[2] - b[2]) < SiteDisplacementTolerance;
        }

        public static string WriteCellSinFirstLine(DBCrystallographic crystalInfo)
        {
            // Writes Cell, the quoted symbol, then only the free lattice parameters of the lattice
            // system. With no space group but a lattice index, the enum name of the lattice stands
            // in the quotes; without the lattice array only the quoted name is written.
            StringBuilder result = new StringBuilder();

            result.Append("Cell \"");

            SpaceGroupInfo sg = new SpaceGroupInfo();

            Symbols.Lattice lattice;
            if (crystalInfo.SpaceGroupIndex >= 0)
            {
                result.Append(Symbols.SpaceGroups[crystalInfo.SpaceGroupIndex].HermannMauguin);
                
                lattice = Symbols.SpaceGroups[crystalInfo.SpaceGroupIndex].Lattice;

                sg = Symbols.SpaceGroups[crystalInfo.SpaceGroupIndex];
            }
            else if (crystalInfo.LatticeIndex >= 0)
            {
                lattice = (Symbols.Lattice)(byte)crystalInfo.LatticeIndex;
                result.Append($"{System.Enum.GetName(typeof(Symbols.Lattice), crystalInfo.LatticeIndex)}");
            }
            else
            {
                return result.ToString();
            }

            result.Append("\"");

            if (crystalInfo.Lattice == null)
            {
                return result.ToString();
            }

            // Cubic writes a; hexagonal and tetragonal a and c; rhombohedral a and alpha;
            // orthorhombic a, b and c; triclinic all six. The indices follow SetCell: 0 to 2 are
            // a, b, c and 3 to 5 are alpha, beta, gamma.
            switch (lattice)
            {
                case Symbols.Lattice.Cubic:
                    {
                        result.Append(" " + $"{crystalInfo.Lattice[0].ToString("G", CultureInfo.InvariantCulture)}");
                        break;
                    }
                case Symbols.Lattice.Hexagonal:
                case Symbols.Lattice.Tetragonal:
                    {
                        result.Append(" " + $"{crystalInfo.Lattice[0].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[2].ToString("G", CultureInfo.InvariantCulture)}");
                        break;
                    }
                case Symbols.Lattice.Rhombohedral:
                    {
                        result.Append(" " + $"{crystalInfo.Lattice[0].ToString("G", CultureInfo.InvariantCulture)}");

                        result.Append(" " + $"{crystalInfo.Lattice[3].ToString("G", CultureInfo.InvariantCulture)}");
                        break;
                    }
                case Symbols.Lattice.Orthorhombic:
                    {
                        result.Append(" " + $"{crystalInfo.Lattice[0].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[1].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[2].ToString("G", CultureInfo.InvariantCulture)}");

                        break;
                    }
                case Symbols.Lattice.Monoclinic:
                    {
                        result.Append(" " + $"{crystalInfo.Lattice[0].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[1].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[2].ToString("G", CultureInfo.InvariantCulture)}");

                        // The monoclinic angle follows the axis choice: 0 writes beta, 1 gamma and
                        // 2 alpha, and a NaN angle is left out. For example a 5, b 6, c 7 and beta
                        // 101 with axis choice 0 give the three lengths, then 101.
                        byte axisChoice = SGMethods.AxisChoice(sg);

                        if (axisChoice == 0 && !double.IsNaN(crystalInfo.Lattice[4]))
                        {
                            result.Append(" " + $"{crystalInfo.Lattice[4].ToString("G", CultureInfo.InvariantCulture)}");
                        }
                        if (axisChoice == 1 && !double.IsNaN(crystalInfo.Lattice[5]))
                        {
                            result.Append(" " + $"{crystalInfo.Lattice[5].ToString("G", CultureInfo.InvariantCulture)}");
                        }
                        if (axisChoice == 2 && !double.IsNaN(crystalInfo.Lattice[3]))
                        {
                            result.Append(" " + $"{crystalInfo.Lattice[3].ToString("G", CultureInfo.InvariantCulture)}");
                        }

                        break;
                    }
                case Symbols.Lattice.Triclinic:
                    {
                        result.Append(" " + $"{crystalInfo.Lattice[0].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[1].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[2].ToString("G", CultureInfo.InvariantCulture)}");

                        result.Append(" " + $"{crystalInfo.Lattice[3].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[4].ToString("G", CultureInfo.InvariantCulture)}");
                        result.Append(" " + $"{crystalInfo.Lattice[5].ToString("G", CultureInfo.InvariantCulture)}");

                        break;
                    }
                default: break;
            }

            return result.ToString();
        }

        private static double[] NormalizeLattice(double[] raw, Symbols.Lattice lattice)
        {
            // Fills all six values from those the lattice system keeps free and derives the rest;
            // a missing free value stays 0. For example a tetragonal cell with a 4 and c 9 becomes
            // 4, 4, 9, 90, 90, 90.
            double[] result = new double[6];

            switch (lattice)
            {
                case Symbols.Lattice.Cubic:
                    if (!double.IsNaN(raw[0])) result[0] = raw[0];

                    result[1] = result[2] = result[0];

                    result[3] = result[4] = result[5] = 90;
                    break;
                case Symbols.Lattice.Hexagonal:
                case Symbols.Lattice.Tetragonal:
                    if (!double.IsNaN(raw[0])) result[0] = raw[0];
                    if (!double.IsNaN(raw[2])) result[2] = raw[2];

                    result[1] = result[0];

                    result[3] = result[4] = 90;
                    result[5] = lattice == Symbols.Lattice.Hexagonal ? 120 : 90;

                    break;
                case Symbols.Lattice.Rhombohedral:
                    if (!double.IsNaN(raw[0])) result[0] = raw[0];
                    if (!double.IsNaN(raw[3])) result[3] = raw[3];

                    result[1] = result[2] = result[0];

                    result[4] = result[5] = result[3];
                    break;
                case Symbols.Lattice.Orthorhombic:
                    if (!double.IsNaN(raw[0])) result[0] = raw[0];
                    if (!double.IsNaN(raw[1])) result[1] = raw[1];
                    if (!double.IsNaN(raw[2])) result[2] = raw[2];

                    result[3] = result[4] = result[5] = 90;
                    break;
                case Symbols.Lattice.Monoclinic:
                    if (!double.IsNaN(raw[0])) result[0] = raw[0];
                    if (!double.IsNaN(raw[1])) result[1] = raw[1];
                    if (!double.IsNaN(raw[2])) result[2] = raw[2];

                    // Monoclinic keeps one non-right angle, tried as beta, then gamma, then alpha,
                    // with the others set to 90. The gamma and alpha steps run only when beta
                    // ended at 90: beta 101 gives 90, 101, 90; beta 90 with gamma 95 gives 90, 90,
                    // 95. A missing beta leaves 0 there, which stops at the first test.
                    if (!double.IsNaN(raw[4]))
                    {
                        result[4] = raw[4];
                        result[3] = result[5] = 90;
                    }

                    if (result[4] != 90) { break; }

                    if (!double.IsNaN(raw[5]))
                    {
                        result[5] = raw[5];
                        result[3] = result[4] = 90;
                    }

                    if (result[5] != 90) { break; }

                    if (!double.IsNaN(raw[3]))
                    {
                        result[3] = raw[3];
                        result[4] = result[5] = 90;
                    }
                    break;
                default:
                    // Triclinic and any other system copy each parsed value, leaving missing ones
                    // at 0.
                    for (int i = 0; i < 6; ++i)
                    {
                        if (!double.IsNaN(raw[i]))
                        {
                            result[i] = raw[i];
                        }
                    }
                    break;
            }

            return result;
        }

        private static void SetCell(string raw, double[] cell, int index, bool[] slotBad)
        {
            // The first parsed value for a slot wins; a failed parse marks the slot bad until a
            // later entry for it parses.
            if (!double.IsNaN(cell[index]))
            {
                return;
            }

            if (GetValueNumber(raw, out double value))
            {
                cell[index] = value;
                slotBad[index] = false;
                return;
            }

            slotBad[index] = true;
        }

        private static string EntryValue(Match m)
        {
            // A plain value is unquoted and flattened by GetValueString. A multi-line text field
            // has its line breaks turned into spaces and runs of spaces collapsed, so a, a line
            // break, two spaces and b become a b. With neither, the result is empty text.
            if (m.Groups["Value"].Success && m.Groups["Value"].Value.Length > 0)
            {
                return GetValueString(m);
            }
            if (m.Groups["Text"].Success && m.Groups["Text"].Value.Length > 0)
            {
                string text = m.Groups["Text"].Value.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                while (text.Contains("  "))
                {
                    text = text.Replace("  ", " ");
                }
                return text.Trim();
            }
            return string.Empty;
        }

        // The charge declared by the raw type that the corrected type no longer carries, or null
        private static int? NoxLostByTypeCorrection(string rawType, string correctedType)
        {
            // For example a raw O2- gives -2; when the corrected type declares no charge the -2 is
            // returned, and when it still declares one, null. A raw type with no charge, or charge
            // 0, gives null.
            int? rawNox = DeclaredNoxOfType(rawType);
            if (rawNox == null || rawNox == 0)
            {
                return null;
            }

            if (DeclaredNoxOfType(correctedType) != null)
            {
                return null;
            }

            return rawNox;
        }

        // The signed charge of an atom type such as Fe3+ or O2-, read after the sign order is normalized
        private static int? DeclaredNoxOfType(string atomType)
        {
            if (string.IsNullOrWhiteSpace(atomType))
            {
                return null;
            }

            string normalized = Basic.Atoms.CorrectNOXSignOrder(atomType, true);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return null;
            }

            // The charge needs both its digits and its sign from the AtomNox pattern; a minus sign
            // makes it negative, so digits 2 with sign minus give -2.
            Match nox = RegExCif.AtomNox.Match(normalized);
            if (!nox.Success || nox.Groups["Nox"].Length == 0 || nox.Groups["Sign"].Length == 0)
            {
                return null;
            }

            if (!int.TryParse(nox.Groups["Nox"].Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int noxValue))
            {
                return null;
            }

            return nox.Groups["Sign"].Value == "-" ? -noxValue : noxValue;
        }

        // Element symbol of an atom type or label: an element declared by the formula wins, then the symbol
        // part of a typed symbol, else the text without trailing digits and signs
        private static string AtomTypeToElemment(string atomType, IReadOnlySet<string> formulaElements = null)
        {
            if (string.IsNullOrWhiteSpace(atomType))
            {
                return null;
            }

            // A formula-declared element wins, then the SymbolAtom part of the AtomNox pattern.
            // The last step drops trailing digits and signs, so Ca2+ becomes Ca and an all-digit
            // text becomes empty.
            if (CifLabelElement.TryGetElement(atomType, formulaElements, out string known))
            {
                return known;
            }

            Match mType = RegExCif.AtomNox.Match(atomType);
            if (mType.Success && mType.Groups["SymbolAtom"].Length > 0)
            {
                return mType.Groups["SymbolAtom"].Value;
            }

            string type = atomType.Substring(0);
            while (type.Length > 0 && (type[^1] == '+' || type[^1] == '-' || char.IsDigit(type[^1])))
            {
                type = type.Remove(type.Length - 1, 1);
            }
            return type;
        }

        private static DBReference GetReference(Match parLoop)
        {
            // A loop is read as a table stored row by row, so row i, column j is value i times the
            // tag count plus j. A value count that is not a multiple of the tag count gives null.
            var tagCaptures = parLoop.Groups["Tag"].Captures;
            var valueCaptures = parLoop.Groups["Value"].Captures;
            int numberTag = tagCaptures.Count;
            int numberValue = valueCaptures.Count;

            if (numberValue % numberTag != 0) return null;

            int numberLine = numberValue / numberTag;
            string[] tags = new string[numberTag];
            string[][] values = new string[numberLine][];

            for (int i = 0; i < numberTag; i++)
            {
                tags[i] = tagCaptures[i].Value;
            }

            for (int i = 0; i < numberLine; i++)
            {
                values[i] = new string[numberTag];

                for (int j = 0; j < numberTag; j++)
                {
                    values[i][j] = valueCaptures[i * numberTag + j].Value;
                }
            }

            List<DBReference> references = null;

            // Each row that holds any reference tag yields a reference, but only the first such
            // row is returned. An unparsable number is stored as 0, which the caller treats as
            // unset.
            for (int i = 0; i < values.Length; i++)
            {
                DBReference reference = null;

                for (int j = 0; j < numberTag; j++)
                {
                    switch (tags[j].ToLowerInvariant())
                    {
                        case "_publ_section_title":
                            {
                                (reference ?? (reference = new DBReference())).Title = values[i][j];
                                continue;
                            }

                        case "_journal_name_full":
                        case "_citation_journal_full":
                            {
                                (reference ?? (reference = new DBReference())).Journal = values[i][j];
                                continue;
                            }

                        case "_journal_page_first":
                        case "_citation_page_first":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    (reference ?? (reference = new DBReference())).PageStart = 0;
                                    continue;
                                }

                                (reference ?? (reference = new DBReference())).PageStart = (int)n;
                                continue;
                            }

                        case "_journal_volume":
                        case "_citation_journal_volume":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    (reference ?? (reference = new DBReference())).Volume = 0;
                                    continue;
                                }

                                (reference ?? (reference = new DBReference())).Volume = (int)n;
                                continue;
                            }

                        case "_journal_year":
                        case "_citation_year":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    (reference ?? (reference = new DBReference())).Year = 0;
                                    continue;
                                }

                                (reference ?? (reference = new DBReference())).Year = (int)n;
                                continue;
                            }
                    }
                }

                if (reference != null)
                {
                    (references ?? (references = new List<DBReference>())).Add(reference);
                }
            }

            if ((references?.Count ?? 0) == 0) return null;

            return references[0];
        }

        // Author names of one CIF loop, one per line
        private static string GetAuthors(Match parLoop)
        {
            var tagCaptures = parLoop.Groups["Tag"].Captures;
            var valueCaptures = parLoop.Groups["Value"].Captures;
            int numberTag = tagCaptures.Count;
            int numberValue = valueCaptures.Count;

            // Authors come from the _publ_author_name column of every row, joined by CRLF with
            // none before the first, so three rows give three lines.
            if (numberTag == 0 || numberValue % numberTag != 0) return null;

            string[] tags = new string[numberTag];
            string result;
            int numberLine;
            string[][] values;
            for (int i = 0; i < numberTag; i++)
            {
                tags[i] = tagCaptures[i].Value.ToLowerInvariant();
            }

            if (Array.IndexOf(tags, "_publ_author_name") < 0) return null;

            result = string.Empty;
            numberLine = numberValue / numberTag;
            values = new string[numberLine][];
            for (int i = 0; i < numberLine; i++)
            {
                values[i] = new string[numberTag];
                for (int j = 0; j < numberTag; j++)
                {
                    values[i][j] = valueCaptures[i * numberTag + j].Value;
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                for (int j = 0; j < numberTag; j++)
                {
                    if (tags[j] == "_publ_author_name")
                    {
                        result += (i == 0 ? "" : "\r\n") + values[i][j];
                    }
                }
            }

            return result;
        }

        private static List<DBAtom> GetAtoms(Match parLoop)
        {
            var tagCaptures = parLoop.Groups["Tag"].Captures;
            var valueCaptures = parLoop.Groups["Value"].Captures;
            int numberTag = tagCaptures.Count;
            int numberValue = valueCaptures.Count;

            // Recognised only when the loop has a label or type column and at least one fractional
            // coordinate column.
            if (numberTag == 0 || numberValue % numberTag != 0) return null;

            string[] tags = new string[numberTag];
            bool site = false, xyz = false;
            for (int i = 0; i < numberTag; i++)
            {
                tags[i] = tagCaptures[i].Value.ToLowerInvariant();

                if (tags[i] == @"_atom_site_type_symbol" || tags[i] == @"_atom_site_label")
                {
                    site = true;
                    continue;
                }
                
                if (tags[i] == @"_atom_site_fract_x" || tags[i] == @"_atom_site_fract_y" || tags[i] == @"_atom_site_fract_z")
                {
                    xyz = true;
                }
            }

            if (!site || !xyz) return null;

            var result = new List<DBAtom>();
            int numberLine = numberValue / numberTag;
            string[][] values = new string[numberLine][];

            for (int j = 0; j < numberLine; j++)
            {
                values[j] = new string[numberTag];
                for (int k = 0; k < numberTag; k++)
                {
                    values[j][k] = valueCaptures[j * numberTag + k].Value;
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Occupancy and Uiso start as NaN so an absent column stays visible to the caller,
                // which turns NaN into 0 plus a NotInCif flag.
                result.Add(new DBAtom { Occ = double.NaN, Uiso = double.NaN });
                
                for (int j = 0; j < numberTag; j++)
                {
                    switch (tags[j])
                    {
                        case @"_atom_site_label": result[i].Label = values[i][j]; continue;
                        case @"_atom_site_type_symbol":
                            {
                                result[i].Type = values[i][j];
                                continue;
                            }
                        case @"_atom_site_symmetry_multiplicity":
                            {
                                // An unparsable multiplicity is stored as 0.
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    result[i].Multiplicity = 0;
                                    continue;
                                }
                                result[i].Multiplicity = (int)n;
                                continue;
                             }
                        case @"_atom_site_wyckoff_symbol":
                            {
                                // Only the first character of the trimmed Wyckoff symbol is kept.
                                result[i].Wyckoff = values[i][j].Trim(' ', '\t', '\r', '\n')[0];
                                continue;
                            }
                        case @"_atom_site_fract_x":
                            {
                                // An unparsable coordinate becomes NaN, with the CIF text kept in
                                // Xstr, Ystr or Zstr; the Cell writer and the site grouping use
                                // that text.
                                if (!GetValueNumber(values[i][j], out double n)) 
                                {
                                    result[i].X = double.NaN;
                                    result[i].Xstr = values[i][j];
                                    continue;
                                }
                                result[i].X = n;
                                continue;
                            }
                        case @"_atom_site_fract_y":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    result[i].Y = double.NaN; 
                                    result[i].Ystr = values[i][j];
                                    continue;
                                }
                                result[i].Y = n;
                                continue;
                            }
                        case @"_atom_site_fract_z":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    result[i].Z = double.NaN;
                                    result[i].Zstr = values[i][j];
                                    continue;
                                }
                                result[i].Z = n;
                                continue;
                            }
                        case "_atom_site_b_iso":
                        case "_atom_site_b_iso_or_equiv":
                        case "_atom_site_b":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    result[i].Uiso = double.NaN;
                                    continue;
                                }

                                // B is converted to U by dividing by 8 pi squared, about 78.957,
                                // so B 1.0 gives U of about 0.01267. Where a loop has both B and U
                                // columns, the later column wins.
                                result[i].Uiso = n / (8 * System.Math.Pow(System.Math.PI, 2));
                                continue;
                            }
                        case "_atom_site_u_iso":
                        case "_atom_site_u_iso_or_equiv":
                        case "_atom_site_u":
                            {
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    result[i].Uiso = double.NaN;
                                    continue;
                                }

                                result[i].Uiso = n;
                                continue;
                            }
                        case "_atom_site_occupancy":
                            {
                                // Occupancy is stored as read, with no range check; the Cell
                                // writer handles zero and negative values.
                                if (!GetValueNumber(values[i][j], out double n))
                                {
                                    result[i].Occ = double.NaN;
                                    continue;
                                }

                                result[i].Occ = n;
                                continue;
                            }
                    }
                }

                // Without a type symbol the label stands in as the type
                if (string.IsNullOrWhiteSpace(result[i].Type)
                    && !string.IsNullOrWhiteSpace(result[i].Label))
                {
                    result[i].Type = result[i].Label;
                }
            }

            return result;
        }

        private static void AlignAtomsToSymmetryOperations(SpaceGroupInfo spaceGroup, List<SymmetryOperation> symops, List<DBAtom> atoms, List<string> errors)
        {
            // Needs operations from the CIF, atoms, and a resolved space group.
            if (symops == null || symops.Count == 0 || atoms == null || atoms.Count == 0 || spaceGroup.ITCNumber == 0 || spaceGroup.Index < 0)
            {
                return;
            }

            // The operations of the declared space group, compared against the CIF's own list.
            IReadOnlyList<SymmetryOperation> declaredOps = SpaceGroupOperations.FromSpaceGroup(spaceGroup).Operations;

            if (!SpaceGroupOperations.TryFindOriginShift(symops, declaredOps, out double[] shift))
            {
                return; // set genuinely does not conform; leave verbatim
            }

            if (System.Math.Abs(shift[0]) < 1e-9 && System.Math.Abs(shift[1]) < 1e-9 && System.Math.Abs(shift[2]) < 1e-9)
            {
                return; // already in the declared origin convention
            }

            // Brings a coordinate into the range from 0 up to 1: 1.15 becomes 0.15 and -0.1
            // becomes 0.9; a NaN coordinate stays NaN.
            double Wrap(double x)
            {
                return x - System.Math.Floor(x);
            }

            // Every atom moves by the same shift; for example x 0.9 with a shift of 0.25 becomes
            // 0.15.
            foreach (DBAtom a in atoms)
            {
                a.X = Wrap(a.X + shift[0]);
                a.Y = Wrap(a.Y + shift[1]);
                a.Z = Wrap(a.Z + shift[2]);
            }
        }

        private static List<SymmetryOperation> GetSymmetryOperations(Match parLoop)
        {
            var tagCaptures = parLoop.Groups["Tag"].Captures;
            var valueCaptures = parLoop.Groups["Value"].Captures;
            int numberTag = tagCaptures.Count;
            int numberValue = valueCaptures.Count;

            if (numberTag == 0 || numberValue % numberTag != 0) return null;

            int idxOp = -1;
            for (int i = 0; i < numberTag; i++)
            {
                string t = tagCaptures[i].Value.ToLowerInvariant();
                // Three tag spellings are accepted, and the operation column is the last matching
                // tag.
                if (t == "_symmetry_equiv_pos_as_xyz" || t == "_space_group_symop_operation_xyz" || t == "_space_group_symop.operation_xyz")
                {
                    idxOp = i;
                }
            }

            if (idxOp < 0) return null;

            var result = new List<SymmetryOperation>(numberValue / numberTag);
            SymmetryOperation op = null;
            for (int r = 0; r < numberValue / numberTag; r++)
            {
                // One unparsable row rejects the whole loop, so it is not taken as a symmetry
                // loop.
                if (!SymmetryOperation.TryParseXyz(valueCaptures[r * numberTag + idxOp].Value, ref op)) return null;
                result.Add(op);
            }
            return result;
        }

        // Anisotropic displacements by atom label from an _atom_site_aniso_* loop; B values are converted to U.
        // Null when the loop is not anisotropic or has no complete row.
        private static Dictionary<string, double[]> GetAnisoUanis(Match parLoop)
        {
            var tagCaptures = parLoop.Groups["Tag"].Captures;
            var valueCaptures = parLoop.Groups["Value"].Captures;
            int numberTag = tagCaptures.Count;
            int numberValue = valueCaptures.Count;

            if (numberTag == 0 || numberValue % numberTag != 0) return null;

            var tags = new string[numberTag];
            for (int i = 0; i < numberTag; i++) tags[i] = tagCaptures[i].Value.ToLowerInvariant();

            // Only a loop with an aniso label column is read; without one the loop is left to the
            // reference readers.
            bool hasLabel = Array.IndexOf(tags, "_atom_site_aniso_label") >= 0;
            if (!hasLabel) return null;

            int numberRow = numberValue / numberTag;
            var result = new Dictionary<string, double[]>(numberRow, StringComparer.OrdinalIgnoreCase);
            for (int r = 0; r < numberRow; r++)
            {
                string label = null;
                double[] row = new double[] { double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, double.NaN };
                for (int c = 0; c < numberTag; c++)
                {
                    string raw = valueCaptures[r * numberTag + c].Value;
                    switch (tags[c])
                    {
                        case "_atom_site_aniso_label": label = raw.Trim(); break;
                        // U values are taken as is and B values scaled by 1 over 8 pi squared; the
                        // columns map to U11, U22, U33, U12, U13, U23 in that order.
                        case "_atom_site_aniso_u_11": row[0] = ParseUij(raw, 1.0); break;
                        case "_atom_site_aniso_u_22": row[1] = ParseUij(raw, 1.0); break;
                        case "_atom_site_aniso_u_33": row[2] = ParseUij(raw, 1.0); break;
                        case "_atom_site_aniso_u_12": row[3] = ParseUij(raw, 1.0); break;
                        case "_atom_site_aniso_u_13": row[4] = ParseUij(raw, 1.0); break;
                        case "_atom_site_aniso_u_23": row[5] = ParseUij(raw, 1.0); break;
                        case "_atom_site_aniso_b_11": row[0] = ParseUij(raw, 1.0 / (8.0 * System.Math.PI * System.Math.PI)); break;
                        case "_atom_site_aniso_b_22": row[1] = ParseUij(raw, 1.0 / (8.0 * System.Math.PI * System.Math.PI)); break;
                        case "_atom_site_aniso_b_33": row[2] = ParseUij(raw, 1.0 / (8.0 * System.Math.PI * System.Math.PI)); break;
                        case "_atom_site_aniso_b_12": row[3] = ParseUij(raw, 1.0 / (8.0 * System.Math.PI * System.Math.PI)); break;
                        case "_atom_site_aniso_b_13": row[4] = ParseUij(raw, 1.0 / (8.0 * System.Math.PI * System.Math.PI)); break;
                        case "_atom_site_aniso_b_23": row[5] = ParseUij(raw, 1.0 / (8.0 * System.Math.PI * System.Math.PI)); break;
                    }
                }

                // Rows without a label or with a missing diagonal value are dropped; a missing
                // off-diagonal value becomes 0.
                if (string.IsNullOrWhiteSpace(label)) continue;
                if (double.IsNaN(row[0]) || double.IsNaN(row[1]) || double.IsNaN(row[2])) continue;
                if (double.IsNaN(row[3])) row[3] = 0.0;
                if (double.IsNaN(row[4])) row[4] = 0.0;
                if (double.IsNaN(row[5])) row[5] = 0.0;

                result[label] = row;
            }

            return result.Count > 0 ? result : null;
        }

        private static double ParseUij(string value, double factor)
        {
            // NaN marks an unparsable value, which the row checks treat as missing.
            if (!GetValueNumber(value, out double n)) return double.NaN;
            return n * factor;
        }

        // Sylvester's criterion on the leading minors. The six-value order is U11,U22,U33,U12,U13,U23.
        // A tensor with a missing value is accepted.
        internal static bool IsPositiveDefinite(double[] u)
        {
            if (u.Any(double.IsNaN))
            {
                return true;
            }

            // The symmetric tensor has rows U11 U12 U13, U12 U22 U23 and U13 U23 U33. A diagonal
            // of 0.01 with zero off-diagonals gives 0.01, 1e-4 and 1e-6, all positive; U11 and U22
            // of 0.01 with U12 of 0.02 give a second minor of -3e-4 and fail.
            double u11 = u[0];
            double minor2 = u[0] * u[1] - u[3] * u[3];
            double det = u[0] * (u[1] * u[2] - u[5] * u[5])
                       - u[3] * (u[3] * u[2] - u[5] * u[4])
                       + u[4] * (u[3] * u[5] - u[1] * u[4]);
            return u11 > 0.0 && minor2 > 0.0 && det > 0.0;
        }

        private static void ApplyAnisoToAtoms(List<DBAtom> atoms, Dictionary<string, double[]> anisoByLabel)
        {
            // Atoms are matched by trimmed label, case-insensitively through the dictionary
            // comparer; a tensor that is not positive definite is skipped, leaving that atom
            // isotropic.
            if (atoms == null || anisoByLabel == null || anisoByLabel.Count == 0) return;

            for (int i = 0; i < atoms.Count; i++)
            {
                string label = atoms[i]?.Label?.Trim();
                if (string.IsNullOrWhiteSpace(label)) continue;
                if (!anisoByLabel.TryGetValue(label, out double[] u)) continue;
                if (!IsPositiveDefinite(u)) continue;

                atoms[i].U11 = u[0];
                atoms[i].U22 = u[1];
                atoms[i].U33 = u[2];
                atoms[i].U12 = u[3];
                atoms[i].U13 = u[4];
                atoms[i].U23 = u[5];
            }
        }

        public static string GetValueString(Match parM)
        {
            string result = parM.Groups["Value"].Value.Trim();

            // Matching outer quotes of either kind are removed as many times as they nest, so a
            // value in single quotes inside double quotes loses both; line breaks then become
            // spaces.
            while (result.Length >= 2 && ((result[0] == '\'' && result[result.Length - 1] == '\'') || (result[0] == '"' && result[result.Length - 1] == '"')))
            {
                result = result.Remove(0, 1);
                result = result.Remove(result.Length - 1, 1);
            }

            return result.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ").Replace("  ", " ").Trim();
        }

        public static bool GetValueNumber(string par, out double number)
        {
            // The Numeric pattern picks the number text out of the raw value before conversion; a
            // conversion giving NaN counts as failure, and number is NaN whenever false is
            // returned.
            var mPar = RegExCif.Numeric.Match(par);

            if (mPar.Success)
            {
                number = AtomMethods.StringDecimalToDoubleExatly(mPar.Groups["Value"].Value);

                if (!double.IsNaN(number))
                {
                    return true;
                }
            }

            number = double.NaN;

            return false;
        }

        /// <summary>Declared density in Mg/m^3; with several data blocks only the single block with atom sites is read.</summary>
        public static bool TryGetDeclaredDensity(string cifText, out double density)
        {
            density = double.NaN;

            if (string.IsNullOrWhiteSpace(cifText))
            {
                return false;
            }

            // The added line break gives the last line the same ending as the others.
            string text = RegExCif.Comment.Replace(RegExCif.EndLine.Replace(cifText, "\n"), string.Empty) + "\n";

            List<string> blocks = SplitDataBlocks(text);
            // With several blocks, exactly one must have atom sites, otherwise no density is read.
            if (blocks.Count > 1)
            {
                List<string> atomic = blocks.FindAll(b => b.Contains("_atom_site_fract_x", StringComparison.OrdinalIgnoreCase));
                if (atomic.Count != 1)
                {
                    return false;
                }
                text = atomic[0] + "\n";
            }

            // The DensityDiffrn pattern is tried before Density; the first positive finite value
            // is returned.
            foreach (Regex pattern in new[] { RegExCif.DensityDiffrn, RegExCif.Density })
            {
                Match match = pattern.Match(text);
                if (match.Success && GetValueNumber(match.Groups["Value"].Value, out double value)
                    && double.IsFinite(value) && value > 0)
                {
                    density = value;
                    return true;
                }
            }

            return false;
        }

        /// <summary>Measurement temperature in kelvin of the first data block that declares one:
        /// _diffrn_ambient_temperature, else _cell_measurement_temperature. Null when neither is declared.</summary>
        public static double? ReadMeasurementTemperature(string cifText)
        {
            if (string.IsNullOrWhiteSpace(cifText))
            {
                return null;
            }

            var text = RegExCif.Comment.Replace(RegExCif.EndLine.Replace(cifText, "\n"), string.Empty);

            // Blocks are read in order and the first with either temperature ends the search,
            // ambient preferred, as GetCrystalInfoFromCIF does within one block.
            foreach (Match dataBlock in RegExCif.DataBlock.Matches(text))
            {
                double? diffrn = null;
                double? measurement = null;

                foreach (Match row in RegExCif.Entry.Matches(dataBlock.Value))
                {
                    string label = row.Groups["Tag"].Value.ToLowerInvariant();

                    if (label == "_diffrn_ambient_temperature")
                    {
                        diffrn ??= ParseTemperature(row.Groups["Value"].Value);
                    }
                    else if (label == "_cell_measurement_temperature")
                    {
                        measurement ??= ParseTemperature(row.Groups["Value"].Value);
                    }
                }

                if (diffrn.HasValue || measurement.HasValue)
                {
                    return diffrn ?? measurement;
                }
            }

            return null;
        }

        private static double? ParseTemperature(string raw)
        {
            // Zero, negative and non-finite values count as absent.
            return GetValueNumber(raw, out double value) && double.IsFinite(value) && value > 0 ? value : (double?)null;
        }

        private static readonly Regex DataBlockStart = new Regex(@"^data_\S*", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        private static List<string> SplitDataBlocks(string text)
        {
            // Each block runs from its data_ line to the next one or to the end; any text before
            // the first data_ line is dropped.
            List<int> starts = DataBlockStart.Matches(text).Select(m => m.Index).ToList();
            var blocks = new List<string>(starts.Count);
            for (int i = 0; i < starts.Count; i++)
            {
                blocks.Add(text.Substring(starts[i], (i + 1 < starts.Count ? starts[i + 1] : text.Length) - starts[i]));
            }
            return blocks;
        }

        #region WrtieCifFromResult

        /// <summary>
        /// Writes one data block for a refined phase: names and formula, Z, volume and density when
        /// nonzero, the six cell values, the temperature when known, the space group symbols and an
        /// eight-column atom site loop. Void sites get only a note, and a trailing comment block
        /// explains how the B values relate to the U parts.
        /// </summary>
        public static string WrtieCIFFromResult(ResultsPhase resultsPhase, string experimentalLabel, ResultsExperimental experimental = null)
        {
            var result = new StringBuilder();

            result.AppendLine($"# This file was generated by Brivirel/Pelrenia software - {DateTime.Now.ToString("d", CultureInfo.InvariantCulture)}");
            // The block name is the phase label in camel case, prefixed by the experimental label
            // and an underscore when one is given.
            result.AppendLine($"data_{(experimentalLabel.IsNullOrWhiteSpace() ? string.Empty : $"{experimentalLabel.TextWithWhiteSpaceToCamelCaseStrict()}_")}{resultsPhase.Label.TextWithWhiteSpaceToCamelCaseStrict()}");

            if (!resultsPhase.Label.IsNullOrWhiteSpace())
            {
                result.AppendLine($"_chemical_name_systematic {TextValueWithSpace(resultsPhase.Label)}");
            }
            else
            {
                result.AppendLine($"_chemical_name_systematic unnamed");
            }

            if (!resultsPhase.Composition.IsNullOrWhiteSpace())
            {
                result.AppendLine($"_chemical_formula_structural {TextValueWithSpace(resultsPhase.Composition)}");
            }

            if (resultsPhase.Z != 0)
            {
                result.AppendLine($"_cell_formula_units_Z {resultsPhase.Z}");
            }

            if (resultsPhase.Cell.Volume.Value != 0)
            {
                result.AppendLine($"_cell_volume {CifNumber(resultsPhase.Cell.Volume)}");
            }

            if (resultsPhase.Cell.Density.Value != 0)
            {
                result.AppendLine($"_cell_density {CifNumber(resultsPhase.Cell.Density)}");
            }
            result.AppendLine($"_cell_length_a {CifNumber(resultsPhase.Cell.A)}");
            result.AppendLine($"_cell_length_b {CifNumber(resultsPhase.Cell.B)}");
            result.AppendLine($"_cell_length_c {CifNumber(resultsPhase.Cell.C)}");

            result.AppendLine($"_cell_angle_alpha {CifNumber(resultsPhase.Cell.Alpha)}");
            result.AppendLine($"_cell_angle_beta {CifNumber(resultsPhase.Cell.Beta)}");
            result.AppendLine($"_cell_angle_gamma {CifNumber(resultsPhase.Cell.Gamma)}");

            // The temperature of the experiment - omitted when it is unknown or not a temperature;
            // a declared esd is written compact
            if (experimental?.MeasurementTemperatureK is double temperature && double.IsFinite(temperature) && temperature > 0)
            {
                // With a positive finite esd the NumberESD text is used; otherwise at most two
                // decimals, so 293.156 becomes 293.16. The same text goes into both temperature
                // tags, so readers preferring either one agree.
                string number = double.IsFinite(experimental.MeasurementTemperatureEsd) && experimental.MeasurementTemperatureEsd > 0
                    ? new NumberESD(temperature, experimental.MeasurementTemperatureEsd).NumberText
                    : temperature.ToString("0.##", CultureInfo.InvariantCulture);
                result.AppendLine($"_cell_measurement_temperature {number}");
                result.AppendLine($"_diffrn_ambient_temperature {number}");
            }

            result.AppendLine($"_symmetry_space_group_name_H-M {TextValueWithSpace(resultsPhase.Cell.SGHM)}");
            result.AppendLine($"_symmetry_space_group_name_Hall {TextValueWithSpace(resultsPhase.Cell.SGHall)}");
            result.AppendLine($"_symmetry_space_group_IT_number {resultsPhase.Cell.SGNum}");
            result.AppendLine($"loop_ ");
            result.AppendLine($"_atom_site_type_symbol");
            result.AppendLine($"_atom_site_label");
            result.AppendLine($"_atom_site_symmetry_multiplicity");
            result.AppendLine($"_atom_site_fract_x");
            result.AppendLine($"_atom_site_fract_y");
            result.AppendLine($"_atom_site_fract_z");
            result.AppendLine($"_atom_site_occupancy");
            result.AppendLine($"_atom_site_B_iso_or_equiv");

            List<ResultsAtom> atoms = resultsPhase.Cell.Atoms;
            // Labels of ordinary atoms are reserved first, so generated Site labels avoid them;
            // CifAtomLabel adds each generated label to this set.
            var namedLabels = new HashSet<string>(atoms.Where(a => !a.IsSiteElement && !a.Label.IsNullOrWhiteSpace()).Select(a => a.Label), StringComparer.Ordinal);

            for (int ii = 0; ii < resultsPhase.Cell.Atoms.Count; ii++)
            {
                // The B column is 8 pi squared times the total U when known, else times the atom's
                // Uiso; for example U 0.01 gives B of about 0.79.
                result.AppendLine($"{resultsPhase.Cell.Atoms[ii].Type.FirstLetterToUpperStric()} {CifAtomLabel(atoms, ii, namedLabels)} {resultsPhase.Cell.Atoms[ii].Multiplicity} {CifNumber(resultsPhase.Cell.Atoms[ii].X)} {CifNumber(resultsPhase.Cell.Atoms[ii].Y)} {CifNumber(resultsPhase.Cell.Atoms[ii].Z)} {CifNumber(resultsPhase.Cell.Atoms[ii].Occupation)} {CifNumber(BisoFromUiso(UForCif(resultsPhase.Cell.Atoms[ii])))}");
            }

            if (resultsPhase.Cell.Voids?.Count > 0)
            {
                result.AppendLine($"# The void sites (Va) of the inscription are not written: other programs do not know them.");
            }

            AppendUDecompositionComment(result, atoms, experimental);

            return result.ToString();
        }

        // The total U of an atom when known, else the atom line's Uiso
        private static NumberESD UForCif(ResultsAtom atom)
        {
            return atom.UTotal.HasValue ? atom.UTotal : atom.Uiso;
        }

        // _atom_site_B_iso_or_equiv is 8 pi^2 times the TOTAL U - the atom line plus the experimental's USystematic.
        // The core dictionary has no tag for the parts, so they go into a comment block of the data block.
        private static void AppendUDecompositionComment(StringBuilder result, List<ResultsAtom> atoms, ResultsExperimental experimental)
        {
            // The block is written only when a finite systematic U exists or some atom has a
            // decomposition.
            bool hasSystematic = experimental?.USystematic is double me && double.IsFinite(me);
            var decomposed = atoms.Where(a => a.HasUDecomposition).ToList();

            if (!hasSystematic && decomposed.Count == 0)
            {
                return;
            }

            result.AppendLine("#");
            result.AppendLine("# Decomposition of U declared in the Pelrenia inscription, A^2. The core CIF dictionary has no tag for it:");
            result.AppendLine("# _atom_site_B_iso_or_equiv above is 8 pi^2 times the TOTAL U (the atom line plus USystematic), the U that");
            result.AppendLine("# reproduces the intensities.");

            if (hasSystematic)
            {
                string number = double.IsFinite(experimental.USystematicEsd) && experimental.USystematicEsd > 0
                    ? new NumberESD(experimental.USystematic.Value, experimental.USystematicEsd).NumberText
                    : experimental.USystematic.Value.ToString("G6", CultureInfo.InvariantCulture);
                result.AppendLine($"# USystematic of the experimental: {number}");
            }

            if (decomposed.Count == 0)
            {
                return;
            }

            result.AppendLine($"# label U_line U_static U_static_correlated theta_D_K (Uanis rows: the parts as U11 U22 U33 U12 U13 U23)");

            // A fresh set replays the same label sequence as the atom loop, since CifAtomLabel is
            // called for every atom in the same order before the skip, so the comment labels match
            // the loop labels.
            var namedLabels = new HashSet<string>(atoms.Where(a => !a.IsSiteElement && !a.Label.IsNullOrWhiteSpace()).Select(a => a.Label), StringComparer.Ordinal);
            // Missing parts are written as a dot.
            string Part(NumberESD number) => number.HasValue ? CifNumber(number).NumberText : ".";

            for (int ii = 0; ii < atoms.Count; ii++)
            {
                string label = CifAtomLabel(atoms, ii, namedLabels);
                ResultsAtom atom = atoms[ii];

                if (!atom.HasUDecomposition)
                {
                    continue;
                }

                // Anisotropic parts are written as six values each through fl, or as a dot when
                // absent.
                if (atom.UanisStatic != null || atom.UanisStaticCorrelated != null)
                {
                    result.AppendLine($"# {label} U_static {fl(atom.UanisStatic)} U_static_correlated {fl(atom.UanisStaticCorrelated)}");
                    continue;
                }

                result.AppendLine($"# {label} {Part(atom.Uiso)} {Part(atom.UStatic)} {Part(atom.UStaticCorrelated)} {Part(atom.DebyeTemperature)}");
            }
        }

        private static NumberESD CifNumber(NumberESD number)
        {
            // Every number written to the CIF passes through here with NaN given as the corrected
            // esd.
            return number.WithCorrectedEsd(double.NaN);
        }

        // Biso = 8 pi^2 Uiso, with the esds scaled by the same factor
        private static NumberESD BisoFromUiso(NumberESD uiso)
        {
            // 8 pi squared is about 78.957; value, esd and corrected esd are all scaled, and the
            // format and text are carried over.
            double factor = 8.0 * System.Math.Pow(System.Math.PI, 2);
            return new NumberESD(uiso.Value * factor, uiso.ESD * factor, uiso.StringFormat, uiso.Text) { ESDCorrected = uiso.ESDCorrected * factor, HasValue = uiso.HasValue };
        }

        // Site atoms share one label - the element is appended, so each atom_site_label stays unique in the block
        private static string CifAtomLabel(List<ResultsAtom> atoms, int index, HashSet<string> usedLabels)
        {
            ResultsAtom atom = atoms[index];
            // An atom is a site mate only when at least one other site element shares its
            // SiteIndex.
            bool siteMate = atom.IsSiteElement && atoms.Count(a => a.IsSiteElement && a.SiteIndex == atom.SiteIndex) >= 2;
            if (!siteMate)
            {
                // Other atoms keep their label, quoted when it has spaces, or - when unlabelled.
                return atom.Label.IsNotNullOrWhiteSpace() ? TextValueWithSpace(atom.Label) : "-";
            }

            // Site mates get the base label, or Site plus the 1-based site index, then an
            // underscore and the element without charge signs: label M1 and element Fe give M1_Fe,
            // and a second M1_Fe becomes M1_Fe_0.
            string baseLabel = atom.Label.IsNotNullOrWhiteSpace() ? atom.Label : "Site" + (atom.SiteIndex + 1).ToString(CultureInfo.InvariantCulture);
            string element = atom.Type.FirstLetterToUpperStric().Replace("+", "").Replace("-", "");
            string candidate = UniqueLabel(baseLabel + "_" + element, usedLabels);
            usedLabels.Add(candidate);
            return TextValueWithSpace(candidate);
        }

        public static string TextValueWithSpace(string value)
        {
            // Text with a space or tab is wrapped in single quotes, so iron oxide becomes 'iron
            // oxide'; other text is returned unchanged.
            if (value.Contains(' ') || value.Contains('\t'))
            {
                return $"'{value}'";
            }
            return value;
        }

        private static string FormatUanis(DBAtom atom)
        {
            // Six values in U11, U22, U33, U12, U13, U23 order, each missing one written as 0.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} {1} {2} {3} {4} {5}",
                (atom.U11 ?? 0).ToString("G", CultureInfo.InvariantCulture),
                (atom.U22 ?? 0).ToString("G", CultureInfo.InvariantCulture),
                (atom.U33 ?? 0).ToString("G", CultureInfo.InvariantCulture),
                (atom.U12 ?? 0).ToString("G", CultureInfo.InvariantCulture),
                (atom.U13 ?? 0).ToString("G", CultureInfo.InvariantCulture),
                (atom.U23 ?? 0).ToString("G", CultureInfo.InvariantCulture));
        }

        // Compact value list for the results comment lines; "." marks an absent measurement.
        internal static string fl(double[] u)
        {
            // Six significant digits per value, separated by spaces.
            return u == null ? "." : string.Join(" ", u.Select(v => v.ToString("G6", CultureInfo.InvariantCulture)));
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Linq;
using Pelrenia.Objects.Atoms;
using Pelrenia.CIF;
using Pelrenia.Crystallography;

namespace Brivirel.Models.COD
{
    /// <summary>
    /// One database entry. The display properties are computed on every read and nothing is cached.
    /// </summary>
    public class CodEntry
    {
        /// <summary>
        /// Offset from Kelvin to Celsius: 273.15 K shows as 0.0 °C.
        /// </summary>
        private const float KelvinZeroC = 273.15f;
        
        public int File { get; set; }

        /// <summary>Cell axes / angles as recorded in the source CIF.</summary>
        public double? CellLengthA { get; set; }
        public double? CellLengthB { get; set; }
        public double? CellLengthC { get; set; }
        public float?  Alpha { get; set; }
        public float?  Beta  { get; set; }
        public float?  Gamma { get; set; }
        public float?  Vol   { get; set; }

        /// <summary>Thermal/pressure history in Kelvin / kiloPascal.</summary>
        public float? CellTemp      { get; set; }
        public float? DiffrTemp     { get; set; }
        public float? CellPressure  { get; set; }
        public float? DiffrPressure { get; set; }
        public string ThermalHist   { get; set; }
        public string PressureHist  { get; set; }
        public string CompoundSource { get; set; }

        /// <summary>Element metadata.</summary>
        public int?  NelCount      { get; set; }
        public long  ElementsMask  { get; set; }
        public long  ElementsMask2 { get; set; }

        /// <summary>Space-group. SgNumber is the canonical IT number.</summary>
        public short?   SgNumber { get; set; }
        public string   Sg       { get; set; }
        public string   SgHall   { get; set; }

        /// <summary>Compound identity.</summary>
        public string CommonName     { get; set; }
        public string ChemName       { get; set; }
        public string Mineral        { get; set; }
        public string Formula        { get; set; }
        public string FormulaCanonical { get; set; }
        public string CalcFormula    { get; set; }
        public string CellFormula    { get; set; }
        public short? Z              { get; set; }

        /// <summary>Deposit and publication info.</summary>
        public string  AcceCode { get; set; }
        public string  Authors  { get; set; }
        public string  Title    { get; set; }
        public string  Journal  { get; set; }
        public short?  Year     { get; set; }
        public short?  Volume   { get; set; }
        public string  Doi      { get; set; }
        public string  Method   { get; set; }

        /// <summary>Diffraction-source info.</summary>
        public string Radiation { get; set; }
        /// <summary>Diffractometer/source base wavelength (<c>_diffrn_source_target_wavelength_K_alpha_1</c>).</summary>
        public float? Wavelength { get; set; }
        public string RadType   { get; set; }
        public string RadSymbol { get; set; }

        /// <summary>Quality-of-fit columns.</summary>
        public float? GofAll { get; set; }
        public float? GofObs { get; set; }
        public float? GofGt  { get; set; }

        /// <summary>Curator tail: duplicate pointer, quality marker,
        /// sequence number, free-text flags.</summary>
        public int?    DuplicateOf { get; set; }
        public int?    Optimal     { get; set; }
        public string  Status      { get; set; }
        public string  Flags       { get; set; }
        public int?    SvnRevision { get; set; }
        public string OnHold { get; set; }
        public string  DataBase    { get; set; }

        public double? F2Max { get; set; }

        /// <summary>Packed peak blob.</summary>
        public byte[] Peaks { get; set; }

        /// <summary>
        /// Packed atoms blob (8 bytes per atom: element, 3 * uint16
        /// fractional coordinates at 1/65536, occupancy at 1/255, in
        /// that order). Decode with <c>CodAtomPacking.Unpack</c>. Null
        /// when the entry has no usable coordinates.
        /// </summary>
        public byte[] Atoms { get; set; }

        /// <summary>
        /// Display-only formula with cations ordered by Pauling
        /// electronegativity; the canonical Hill string stays untouched.
        /// </summary>
        public string FormulaDisplay =>
            FormulaElectronegativityOrderer.Order(Formula);

        /// <summary>
        /// Best-available display name: Mineral, then CommonName, then
        /// ChemName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Mineral))
                    return Mineral;
                if (!string.IsNullOrWhiteSpace(CommonName))
                    return CommonName;
                if (!string.IsNullOrWhiteSpace(ChemName))
                    return ChemName;
                // When all three names are blank the result is null, so callers must handle a
                // missing name.
                return null;
            }
        }

        /// <summary>Cell edges labelled a / b / c.</summary>
        public string CellLengthsDisplay =>
            FormatTriplet(CellLengthA, CellLengthB, CellLengthC, "F4");

        /// <summary>Cell angles labelled α / β / γ.</summary>
        public string CellAnglesDisplay =>
            FormatTriplet(Alpha, Beta, Gamma, "F3");

        /// <summary>
        /// Lattice type name. Uses <c>LatticeIndex</c> when the search
        /// annotated it, otherwise derives the index from <c>Sg</c>.
        /// </summary>
        public string LatticeName
        {
            get
            {
                int index = LatticeIndex;
                // LatticeIndex wins whenever it is 0 or above, even if Sg would give a different
                // lattice. The symbol is parsed only when the index is -1. An ITCNumber of 0 means
                // the parse failed, and the name then stays null.
                if (index < 0 && !string.IsNullOrWhiteSpace(Sg))
                {
                    SpaceGroupInfo sgInfo = CifMethods.GetSpaceGroupInfoFromString(Sg);
                    if (sgInfo.ITCNumber != 0)
                        index = (int)sgInfo.Lattice;
                }

                // These cases follow the CodLatticeClassifier constants and the integer order of
                // the library's lattice enum. Any other value, including -1, gives null.
                return index switch
                {
                    0 => "Cubic",
                    1 => "Hexagonal",
                    2 => "Tetragonal",
                    3 => "Rhombohedral",
                    4 => "Orthorhombic",
                    5 => "Monoclinic",
                    6 => "Triclinic",
                    _ => null
                };
            }
        }

        /// <summary>
        /// Temperature in Kelvin with °C parenthetical. Prefers
        /// diffraction-side values over cell-side; returns null when
        /// neither was recorded.
        /// </summary>
        public string TemperatureDisplay
        {
            get
            {
                // Diffraction-side values win even when the cell-side value differs. Temperature
                // and pressure are chosen separately, so they may come from different sides.
                float? t = DiffrTemp ?? CellTemp;
                if (t is not float k)
                    return null;
                float c = k - KelvinZeroC;
                return string.Create(System.Globalization.CultureInfo.InvariantCulture,
                    $"{k:F1} K ({c:F1} °C)");
            }
        }

        /// <summary>
        /// Pressure with kPa unit. Prefers diffraction-side values;
        /// returns null when neither was recorded.
        /// </summary>
        public string PressureDisplay
        {
            get
            {
                float? p = DiffrPressure ?? CellPressure;
                return p is not float v
                    ? null
                    : string.Create(System.Globalization.CultureInfo.InvariantCulture,
                        $"{v:F0} kPa");
            }
        }

        /// <summary>
        /// Radiation summary: prefers the canonical symbol, falls back
        /// through type to the raw radiation string, with the wavelength
        /// appended in angstroms in parentheses when one was recorded
        /// (<c>Cu K-ALPHA1 (1.54186 Å)</c>).
        /// </summary>
        public string RadiationDisplay
        {
            get
            {
                string label = !string.IsNullOrWhiteSpace(RadSymbol) ? RadSymbol
                    : !string.IsNullOrWhiteSpace(RadType) ? RadType
                    : !string.IsNullOrWhiteSpace(Radiation) ? Radiation
                    : null;
                // A null, zero or negative wavelength counts as not recorded. F5 shows 1.54056 as
                // "1.54056 Å".
                string wl = Wavelength is > 0f
                    ? string.Create(System.Globalization.CultureInfo.InvariantCulture,
                        $"{Wavelength.Value:F5} Å")
                    : null;
                // With no label the wavelength stands alone, e.g. "1.54056 Å". With no wavelength
                // the label shows without parentheses.
                return (label, wl) switch
                {
                    (null, null) => null,
                    (null, _) => wl,
                    (_, null) => label,
                    _ => $"{label} ({wl})"
                };
            }
        }

        /// <summary>
        /// Method description from CIF, trimmed for display; null when
        /// blank.
        /// </summary>
        public string MethodDisplay =>
            string.IsNullOrWhiteSpace(Method) ? null : Method.Trim();

        /// <summary>
        /// True when an Atoms blob holding at least one atom is present.
        /// </summary>
        public bool HasAtoms =>
            Atoms is { Length: >= CodAtomPacking.BytesPerAtom };

        /// <summary>
        /// The atom sites formatted for the detail grid. Read fresh from
        /// the blob on each access, like every other property here.
        /// Empty when <see cref="Atoms"/> is null.
        /// </summary>
        public IReadOnlyList<CodAtomDisplay> AtomsDisplay
        {
            get
            {
                // Unpack returns an empty list rather than null for missing or short blobs. Each
                // read allocates a new list, so bind it once instead of reading it inside loops.
                IReadOnlyList<CodAtom> atoms = CodAtomPacking.Unpack(Atoms);
                if (atoms.Count == 0)
                    return Array.Empty<CodAtomDisplay>();
                var list = new List<CodAtomDisplay>(atoms.Count);
                for (int i = 0; i < atoms.Count; i++)
                    list.Add(new CodAtomDisplay(atoms[i]));
                return list;
            }
        }

        private static string FormatTriplet(double? x, double? y, double? z, string fmt)
        {
            // When all three are missing the result is an empty string, unlike the other display
            // properties, which return null. A single missing value shows as a dash: "5.4310 / — /
            // 5.4310".
            if (x == null && y == null && z == null)
                return string.Empty;
            return $"{x?.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture) ?? "—"} / " +
                   $"{y?.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture) ?? "—"} / " +
                   $"{z?.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture) ?? "—"}";
        }

        /// <summary>
        /// Floats are widened to double before formatting. The widening error stays below the shown
        /// digits, so 90.1f still prints "90.100" with F3.
        /// </summary>
        private static string FormatTriplet(float? x, float? y, float? z, string fmt) =>
            FormatTriplet((double?)x, (double?)y, (double?)z, fmt);

        /// <summary>
        /// 0 = Cubic, 1 = Hexagonal, 2 = Tetragonal, 3 = Rhombohedral,
        /// 4 = Orthorhombic, 5 = Monoclinic, 6 = Triclinic, -1 = unknown.
        /// </summary>
        public int LatticeIndex { get; set; } = -1;
        
        public int PeakFormatVersion { get; set; } = 1;

        public System.Collections.Generic.ICollection<CodPeakIndex> PeakLines { get; set; }
    }
}

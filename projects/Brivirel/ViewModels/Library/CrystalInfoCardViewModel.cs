/*
 * Builds a fixed display card for one crystal record, from either a COD entry or a stored crystal
 * of the user's, turning numbers into invariant-culture text and blank text into null. Each static
 * factory fills the private-init properties once through an object initializer, and both use the
 * shared helpers for blank-to-null, NaN-aware number formatting and the year/volume line. After
 * construction no property changes. DoiUrl and HasAtoms are worked out from Doi and Atoms each
 * time they are read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brivirel.Models.COD;
using Brivirel.ViewModels.Base;
using Pelrenia.CIF;
using Pelrenia.Crystallography;

namespace Brivirel.ViewModels.Library;

public sealed class CrystalInfoCardViewModel : ViewModelBase
{
    // --- Row labels ---

    public string DatabaseLabel { get; private init; } = "Database";

    public string DatabaseIdLabel { get; private init; } = "ID";

    // --- Header ---
    public string? FormulaDisplay { get; private init; }

    public string? Mineral { get; private init; }

    public string? ChemName { get; private init; }

    public string? CommonName { get; private init; }

    // --- Crystal identity ---
    public string DatabaseId { get; private init; }

    public string? SpaceGroup { get; private init; }

    public string? Hall { get; private init; }

    public string? LatticeName { get; private init; }

    // --- Unit cell ---
    public string? CellLengths { get; private init; }

    public string? CellAngles { get; private init; }

    public string? VolumeDisplay { get; private init; }

    public string? ZDisplay { get; private init; }

    // --- Measurement ---
    public string? Temperature { get; private init; }

    public string? Pressure { get; private init; }

    public string? Radiation { get; private init; }

    public string? Method { get; private init; }

    /// <summary>
    /// Starts as an empty array, so HasAtoms reads false rather than failing when no atom list was
    /// assigned.
    /// </summary>
    public IReadOnlyList<CrystalCardAtom> Atoms { get; private init; } = Array.Empty<CrystalCardAtom>();

    public bool HasAtoms => Atoms.Count > 0;

    // --- Reference ---
    public string? Title { get; private init; }

    public string? Authors { get; private init; }

    public string? Journal { get; private init; }

    public string? ReferenceLine { get; private init; }

    public string? Doi { get; private init; }

    public string? DoiUrl
    {
        get
        {
            if (string.IsNullOrWhiteSpace(this.Doi))
            {
                return null;
            }

            string raw = this.Doi.Trim();

            // Already an absolute URL?
            if (raw.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                // Text that already starts with "http" gets no doi.org prefix; it is returned
                // unchanged, but only if it parses as an absolute URI.
                return Uri.TryCreate(raw, UriKind.Absolute, out _) ? raw : null;
            }

            // Common forms in COD / others: "10.1107/S0567740800003377" or "doi:10.1107/S0567740800003377".
            if (raw.StartsWith("doi:", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix check ignores case, so "DOI:" is also cut off by taking everything
                // after the first four characters.
                raw = raw.Substring(4).Trim();
            }

            string url = "https://doi.org/" + raw;
            return Uri.TryCreate(url, UriKind.Absolute, out _) ? url : null;
        }
    }

    public string? GoFDisplay { get; private init; }

    // --- Meta ---
    public string? Flags { get; private init; }

    public string? Status { get; private init; }

    /// <summary>
    /// Private, so instances come only from FromCod and FromCrystal.
    /// </summary>
    private CrystalInfoCardViewModel()
    {
    }

    /// <summary>
    /// A blank DataBase falls back to the "COD" and "COD ID" labels; otherwise a DataBase of "X"
    /// gives "X" and "X ID". Volume uses two decimals, so 123.456 gives "123.46 Å³", and GoF uses
    /// three decimals; a missing value leaves the field null.
    /// </summary>
    public static CrystalInfoCardViewModel FromCod(CodEntry e)
    {
        CrystalInfoCardViewModel vm = new()
        {
            FormulaDisplay = e.FormulaDisplay,
            Mineral = e.Mineral,
            ChemName = e.ChemName,
            CommonName = e.CommonName,
            DatabaseLabel = string.IsNullOrWhiteSpace(e.DataBase) ? "COD" : e.DataBase!,
            DatabaseIdLabel = string.IsNullOrWhiteSpace(e.DataBase) ? "COD ID" : $"{e.DataBase} ID",
            DatabaseId = e.File.ToString(CultureInfo.InvariantCulture),
            SpaceGroup = e.Sg,
            Hall = e.SgHall,
            LatticeName = e.LatticeName,
            CellLengths = NullIfEmpty(e.CellLengthsDisplay),
            CellAngles = NullIfEmpty(e.CellAnglesDisplay),
            VolumeDisplay = e.Vol is { } vol
                ? string.Create(CultureInfo.InvariantCulture, $"{vol:F2} Å³")
                : null,
            ZDisplay = e.Z?.ToString(CultureInfo.InvariantCulture),
            Temperature = e.TemperatureDisplay,
            Pressure = e.PressureDisplay,
            Radiation = e.RadiationDisplay,
            Method = e.MethodDisplay,
            Atoms = e.AtomsDisplay.Select(a => new CrystalCardAtom(a.Symbol, a.X, a.Y, a.Z, a.Occupation)).ToList(),
            Title = e.Title,
            Authors = e.Authors,
            Journal = e.Journal,
            ReferenceLine = BuildReferenceLine(e.Year, e.Volume),
            Doi = e.Doi,
            GoFDisplay = e.GofAll is { } gof ? gof.ToString("F3", CultureInfo.InvariantCulture) : null,
            Flags = e.Flags,
            Status = e.Status,
        };
        return vm;
    }

    /// <summary>
    /// Cell values, Z, space group and atoms all depend on DBCrystallographic; when it is null
    /// those fields stay null and Atoms stays empty.
    /// </summary>
    public static CrystalInfoCardViewModel FromCrystal(DBCrystal c)
    {
        DBCrystallographic? cry = c.DBCrystallographic;
        string? sg = null;
        // A negative index is taken to mean that no space group is set; a lookup that yields blank
        // text also leaves SpaceGroup null.
        if (cry != null && cry.SpaceGroupIndex >= 0)
        {
            string s = SGMethods.GetSpaceGroupString(cry.SpaceGroupIndex);
            sg = string.IsNullOrWhiteSpace(s) ? null : s;
        }

        List<CrystalCardAtom> atoms = new();
        if (cry?.DBAtoms != null)
        {
            foreach (DBAtom? a in cry.DBAtoms)
            {
                // Uses Label when it is not blank, then Type, then "?". Coordinates are shown with
                // four decimals and occupancy with three.
                atoms.Add(new CrystalCardAtom(
                    !string.IsNullOrWhiteSpace(a.Label) ? a.Label : a.Type ?? "?",
                    Fmt(a.X, "F4"), Fmt(a.Y, "F4"), Fmt(a.Z, "F4"), Fmt(a.Occ, "F3")));
            }
        }

        DBReference? r = c.Reference;
        // A year or volume of zero or less is passed on as null, so it is left out of
        // ReferenceLine.
        CrystalInfoCardViewModel vm = new()
        {
            FormulaDisplay = NullIfEmpty(c.ChemicalFormula),
            Mineral = NullIfEmpty(c.MineralName),
            ChemName = NullIfEmpty(c.ChemicalName),
            DatabaseLabel = "My Crystals",
            DatabaseIdLabel = "My Crystals ID",
            DatabaseId = !string.IsNullOrWhiteSpace(c.DataBaseCode) ? c.DataBaseCode : c.DBCrystalId.ToString(CultureInfo.InvariantCulture),
            SpaceGroup = sg,
            CellLengths = cry != null ? NullIfEmpty(Triplet(cry.A, cry.B, cry.C, "F4")) : null,
            CellAngles = cry != null ? NullIfEmpty(Triplet(cry.Alpha, cry.Beta, cry.Gamma, "F3")) : null,
            ZDisplay = cry != null && cry.Z > 0 ? cry.Z.ToString(CultureInfo.InvariantCulture) : null,
            Atoms = atoms,
            Title = NullIfEmpty(r?.Title),
            Authors = NullIfEmpty(r?.Authors),
            Journal = NullIfEmpty(r?.Journal),
            ReferenceLine = BuildReferenceLine(r != null && r.Year > 0 ? r.Year : null, r != null && r.Volume > 0 ? r.Volume : null),
        };
        return vm;
    }

    private static string? NullIfEmpty(string? s)
        => string.IsNullOrWhiteSpace(s) ? null : s!.Trim();

    /// <summary>
    /// NaN is shown as a dash instead of "NaN"; other values use the given format, so 1.23456 with
    /// "F4" gives "1.2346".
    /// </summary>
    private static string Fmt(double v, string fmt) => double.IsNaN(v) ? "—" : v.ToString(fmt, CultureInfo.InvariantCulture);

    /// <summary>
    /// Joins three values with " / ", for example 5.431 three times with "F4" gives "5.4310 /
    /// 5.4310 / 5.4310".
    /// </summary>
    private static string Triplet(double a, double b, double c, string fmt) => string.Concat(Fmt(a, fmt), " / ", Fmt(b, fmt), " / ", Fmt(c, fmt));

    /// <summary>
    /// Year 1998 and volume 54 give "1998 · 54". If only one is positive, that one is returned
    /// alone, and if neither is, the result is null.
    /// </summary>
    private static string? BuildReferenceLine(int? year, int? volume)
    {
        string? y = year is > 0 ? year.Value.ToString(CultureInfo.InvariantCulture) : null;
        string? v = volume is > 0 ? volume.Value.ToString(CultureInfo.InvariantCulture) : null;
        return (y, v) switch
        {
            (null, null) => null,
            ({ } a, null) => a,
            (null, { } b) => b,
            ({ } a, { } b) => a + " · " + b,
        };
    }
}

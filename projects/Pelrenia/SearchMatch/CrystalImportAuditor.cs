using Pelrenia.Analysis;
using Pelrenia.CIF;

namespace Pelrenia.SearchMatch;

/// <summary>
/// The default <see cref="ICrystalImportAuditor"/>: measures an imported crystal through the
/// crystal services and checks it for density consistency against its formula, Z and, when
/// the CIF declares one, the declared density.
/// </summary>
public sealed class CrystalImportAuditor : ICrystalImportAuditor
{
    private readonly ICrystalServices services;

    /// <summary>
    /// Measures through the given crystal services, or a fresh <see cref="CrystalServices"/>
    /// when none is injected.
    /// </summary>
    public CrystalImportAuditor(ICrystalServices? crystalServices = null)
    {
        services = crystalServices ?? new CrystalServices();
    }

    /// <inheritdoc />
    public IReadOnlyList<PlausibilityFinding> Audit(DBCrystal crystal, string? cifText, string? label = null)
    {
        // A null crystal is a caller error. A crystal with no crystallographic body simply yields
        // no findings.
        ArgumentNullException.ThrowIfNull(crystal, nameof(crystal));

        if (crystal.DBCrystallographic is null)
        {
            return Array.Empty<PlausibilityFinding>();
        }

        // A measurement that reports an error leaves nothing to audit.
        if (!string.IsNullOrWhiteSpace(services.MeasureCell(crystal, out double firstMeasure, out double secondMeasure)))
        {
            return Array.Empty<PlausibilityFinding>();
        }

        // An explicit non-blank label takes precedence. Otherwise the name is derived from the
        // crystal itself.
        string displayLabel = string.IsNullOrWhiteSpace(label) ? CifMethods.GetCrystalName(crystal) : label!;

        // The declared density is compared only when the CIF text states one. A null or
        // density-free text leaves the check to the formula, Z and the two measured values.
        double? declaredDensity = CifMethods.TryGetDeclaredDensity(cifText, out double density)
            ? density
            : (double?)null;

        return DensityConsistency.Audit(
            displayLabel,
            crystal.ChemicalFormula,
            crystal.DBCrystallographic.Z,
            firstMeasure,
            secondMeasure,
            declaredDensity);
    }
}

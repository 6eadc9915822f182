/*
 * Checks a phase's calculated density two ways: against the density its formula, Z and cell volume
 * imply, and against a density the CIF declares. It returns warning findings that name likely
 * causes, and Audit runs both checks and collects whichever fire. The formula check first looks
 * for a near-whole-number ratio, which it reports on its own, before applying the plain 10%
 * tolerance. Missing, non-positive or non-finite inputs yield no finding rather than an error.
 */
using Pelrenia.Objects.Atoms;

namespace Pelrenia.Analysis;

public static class DensityConsistency
{
    public const double FormulaTolerance = 0.10;

    /// <summary>
    /// The window scales with the integer: 0.06 around 2, 0.09 around 3, 0.12 around 4 and 0.18
    /// around 6.
    /// </summary>
    public const double RatioIntegerTolerance = 0.03;

    /// <summary>
    /// 1 is not in the list, so a ratio near 1 falls through to the plain tolerance check, and 5 is
    /// never tested.
    /// </summary>
    private static readonly int[] RatioIntegers = [2, 3, 4, 6];

    public static PlausibilityFinding? AgainstFormula(string label, string formula, int z, double volume,
        double calculated)
    {
        if (string.IsNullOrWhiteSpace(formula)) return null;
        if (!ChemicalFormulaMass.TryGetMolarMass(formula, out double molarMass) || molarMass <= 0)
        {
            return null;
        }

        if (z <= 0) return null;
        if (!(volume > 0) || !(calculated > 0)) return null;
        // The expected density is Z times molar mass over Avogadro's number and the volume. The
        // factor 10 converts g/mol per cubic ångström to g/cm3 (10^24 / 10^23). Example: NaCl with
        // Z = 4, M = 58.44 and V = 179.4 gives 2337.6 / 1080.4 ≈ 2.164 g/cm3.
        double expected = z * molarMass * 10.0 / (6.02214076 * volume);
        if (!(expected > 0)) return null;
        double ratio = calculated / expected;
        if (!double.IsFinite(ratio) || ratio <= 0) return null;
        // The factor is folded to at least 1 so a doubled and a halved cell test against the same
        // integers: ratio 0.5 and ratio 2.0 both give factor 2.
        double factor = ratio >= 1 ? ratio : 1.0 / ratio;
        // This runs before the 10% check, so a ratio of 2.03 returns density_ratio_integer rather
        // than density_vs_formula, and the first matching integer wins.
        foreach (int integer in RatioIntegers)
        {
            if (System.Math.Abs(factor - integer) <= RatioIntegerTolerance * integer)
            {
                bool cellIsBig = ratio >= 1;
                string direction = cellIsBig
                    ? Invariant($"Phase \"{label}\" has a calculated density {factor:0.###} times the {expected:0.###} g/cm3 implied by the declared formula \"{formula}\" with Z = {z}, and a ratio this close to the whole number {integer} is not what a solid solution or a partial occupancy produces.")
                    : Invariant($"Phase \"{label}\" has a calculated density {factor:0.###} times SMALLER than the {expected:0.###} g/cm3 implied by the declared formula \"{formula}\" with Z = {z}, and a ratio this close to the whole number {integer} is not what a solid solution or a partial occupancy produces.");
                string cause = cellIsBig
                    ? Invariant($"A whole-number ratio points at a multiplicity counted {integer} times over, which is what happens when an atom sits a hair off a special position and takes the general-position multiplicity, and it points equally at a Z or a declared formula written for a different number of formula units, which is not an error at all: compare the multiplicity of every site with the Wyckoff positions of the space group, then check Z.")
                    : Invariant($"A whole-number ratio the other way points at atoms missing from the cell, which is what happens when only the asymmetric unit was entered and the symmetry did not expand it, and it points equally at a Z or a declared formula written for a different number of formula units, which is not an error at all: compare the multiplicity of every site with the Wyckoff positions of the space group, then check Z.");
                return new PlausibilityFinding("warning", "density_ratio_integer", direction, cause,
                    integer, factor, label);
            }
        }

        // Here relative uses the unfolded ratio, so a ratio of 0.85 gives 15%, and a ratio of 1.5,
        // near no tested integer, gives 50%.
        double relative = System.Math.Abs(ratio - 1.0);
        if (relative <= FormulaTolerance)
        {
            return null;
        }

        return new PlausibilityFinding(
            "warning",
            "density_vs_formula",
            Invariant($"Phase \"{label}\" has a calculated density of {calculated:0.###} g/cm3 against the {expected:0.###} g/cm3 implied by the declared formula \"{formula}\" with Z = {z}: a difference of {relative * 100:0.#}%."),
            "A solid solution, partial occupancies, water not modelled or a vacant site can move the density this far with nothing being wrong, and so can a multiplicity counted twice for an atom that sits a hair off a special position, which is wrong: compare the multiplicity of every site with the Wyckoff positions of the space group, and check that the declared formula and Z describe the same cell you refined.",
            FormulaTolerance, relative, label);
    }

    public static PlausibilityFinding? AgainstDeclaredDensity(string label, double declared, double calculated)
    {
        // The negated comparisons also reject NaN, for which every ordinary comparison is false.
        if (!(declared > 0) || !double.IsFinite(declared) || !(calculated > 0) || !double.IsFinite(calculated))
        {
            return null;
        }

        // The difference is measured relative to the declared value: declared 2.00 and calculated
        // 2.30 give 15%, past the 10% limit.
        double relative = System.Math.Abs(calculated / declared - 1.0);
        if (relative <= FormulaTolerance) return null;
        return new PlausibilityFinding(
            "warning",
            "density_vs_cif",
            Invariant($"Phase \"{label}\" has a calculated density of {calculated:0.###} g/cm3 against the {declared:0.###} g/cm3 the CIF declares: a difference of {relative * 100:0.#}%."),
            "The density the CIF declares comes from the formula and the cell the authors refined: a large difference means the cell content read here is not the one they had. Look for atoms missing or doubled (a site left out, an atom a hair off a special position taking the general multiplicity, hydrogen or water not listed), then for a cell or a space group setting read differently.",
            FormulaTolerance, relative, label);
    }

    public static IReadOnlyList<PlausibilityFinding> Audit(string label, string formula, int z,
        double volume, double calculated, double? declaredDensity)
    {
        List<PlausibilityFinding> findings = new(2);
        PlausibilityFinding? byFormula = AgainstFormula(label, formula, z, volume, calculated);
        if (byFormula is not null) findings.Add(byFormula);
        // The CIF check runs only when a declared density was supplied, so the list holds zero,
        // one or two findings.
        if (declaredDensity is { } declared)
        {
            PlausibilityFinding? byCif = AgainstDeclaredDensity(label, declared, calculated);
            if (byCif is not null) findings.Add(byCif);
        }

        return findings;
    }

    private static string Invariant(FormattableString text) => FormattableString.Invariant(text);
}

/*
 * Holds the help texts for the fit, correlation, reflection, geometry and thermal indicators as
 * static entries. Each entry has a title, a one-line summary and a longer explanation. All gathers
 * every entry in a fixed order that follows the section comments. Text joins the long explanations
 * of whichever entries it is given into one block. Nothing in this file computes the quantities
 * described, so editing the wording changes no result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brivirel.Models.Results;

/// <summary>
/// As a positional record, two entries holding the same three strings compare equal. Text reads
/// only Title and Long; Short carries the one-line form.
/// </summary>
public sealed record IndicatorHelpEntry(string Title, string Short, string Long);

public static class IndicatorHelp
{
    /// <summary>
    /// Being expression-bodied, this builds a new list on every read. It reads the fields only
    /// after their initialisers have run. A static readonly field declared here instead would be
    /// initialised first, in text order, and would hold nulls. All 25 entry fields are listed, and
    /// a new entry appears here only when it is added to this list.
    /// </summary>
    public static IReadOnlyList<IndicatorHelpEntry> All =>
    [
        Chi2, Rwp, RExp, R2, Rp, Gof, DurbinWatson, EsdFactor, CorrectedEsd,
        RBragg, RF, IObs, DeltaNormalized,
        BondEsd, BondValenceSum, Gii, Baur, Coordination, ShannonDistance, Correlation, EsdLargerThanValue, Plausibility,
        Hamilton,
        ThermalCorrection, MeasurementTemperature
    ];

    /// <summary>
    /// Each entry becomes "Title: Long", and entries are separated by one blank line. So Text(Rwp,
    /// RExp) gives two paragraphs. No entries give an empty string, and a null entry throws when
    /// its Title is read.
    /// </summary>
    public static string Text(params IndicatorHelpEntry[] entries)
    {
        return string.Join(
            Environment.NewLine + Environment.NewLine,
            entries.Select(e => e.Title + ": " + e.Long));
    }

    // The fit.

    public static readonly IndicatorHelpEntry Chi2 = new(
        "χ²",
        "Reduced chi square, (Rwp/Rexp) squared: 1 means the fit is as good as the counting statistics allow.",
        "What it is: the weighted sum of squared residuals over the degrees of freedom; in this engine it equals (Rwp/Rexp) squared, while some papers and programs print Rwp/Rexp without the square, so check the convention before comparing. How to read it: 1 means the residual is what the counting statistics predict. Where it misleads: a high background or noisier data lower it without the model being better, every free parameter lowers it, and a χ² below 1 means the errors are overestimated or the model follows the noise, not an excellent refinement.");

    /// <summary>
    /// The square root makes Rwp scale with the residual itself. Halving every residual halves Rwp
    /// while it quarters the weighted sum of squares.
    /// </summary>
    public static readonly IndicatorHelpEntry Rwp = new(
        "Rwp",
        "Weighted residual over the pattern, the quantity the refinement minimises; compare it with Rexp.",
        "What it is: the square root of the weighted sum of squared residuals over the weighted sum of squared observed counts. How to read it: the closer to Rexp, the closer the fit is to what the counting statistics allow. Where it misleads: it is dominated by the strong peaks and by the background, so a sample with a high background gets a flattering Rwp without the model being any better, and no threshold separates a good fit from a wrong one.");

    /// <summary>
    /// Adding a free parameter lowers the degrees of freedom and so lowers Rexp. With Rwp
    /// unchanged, χ² = (Rwp/Rexp)² would rise, so any drop in χ² must come from a lower Rwp.
    /// </summary>
    public static readonly IndicatorHelpEntry RExp = new(
        "Rexp",
        "Expected R factor: the lowest Rwp the counting statistics allow, the floor of the fit.",
        "What it is: the square root of the degrees of freedom over the weighted sum of squared observed counts. How to read it: Rwp cannot go much below it, and χ² is (Rwp/Rexp) squared. Where it misleads: it depends only on the data and the weights, so it says nothing about the model; a wrong error column gives a wrong Rexp, and a wrong χ² with it.");

    /// <summary>
    /// This text tells the reader to judge by χ² and Rwp. Renaming those titles calls for editing
    /// this text as well.
    /// </summary>
    public static readonly IndicatorHelpEntry R2 = new(
        "r²",
        "Weighted coefficient of determination, 1 - ssr/sstot: the fraction of the pattern variation the model explains.",
        "What it is: one minus the weighted sum of squared residuals over the weighted sum of squared deviations from the weighted mean. How to read it: 1 is a perfect fit. Where it misleads: the strong peaks carry most of the variation, so it stays near 1 even when χ² is still high and the model is wrong: judge the fit by χ² and Rwp.");

    /// <summary>
    /// With observed counts 10 and 20 and computed counts 12 and 18, Rp is (2 + 2) / 30, about
    /// 0.133. No weights enter, unlike in Rwp.
    /// </summary>
    public static readonly IndicatorHelpEntry Rp = new(
        "Rp",
        "Unweighted residual over the pattern: sum of |y - yc| over sum of |y|.",
        "What it is: the residual without weights, over every observed point. How to read it: it is more sensitive to the high count regions than Rwp, so it complements it. Where it misleads: like Rwp, a high background lowers it without the model being better.");

    public static readonly IndicatorHelpEntry Gof = new(
        "GoF",
        "Goodness of fit, the square root of the reduced chi square.",
        "What it is: sqrt(chi2), which is Rwp over Rexp. How to read it: 1 means the fit is as good as the counting statistics allow. Where it misleads: below 1 the errors are probably overestimated or the model has too many free parameters, and that looks like an excellent number.");

    // The serial correlation, and the esd uncertainty it implies.

    public static readonly IndicatorHelpEntry DurbinWatson = new(
        "Durbin-Watson",
        "Serial correlation of the residual, per Experimental: near 2 is white noise, near 0 is structure.",
        "What it is: the statistic of the normalized residual between neighbouring points, computed for each Experimental and informative only: it indicates serial correlation and is not applied to any esd. The corrected esd, in square brackets, comes from the robust covariance. How to read it: near 2 the model explains the pattern and what is left is counting statistics; well below 2 the residual has structure, which points at the model (profile, background, a missing phase) and not at the parameters. Where it misleads: it says there is structure, not where it is: read the residual curve as well.");

    /// <summary>
    /// By the formula given, rho 0.5 gives sqrt(1.5 / 0.5) = sqrt(3), about 1.73. Rho 0 gives 1,
    /// and as rho nears 1 the factor grows without bound.
    /// </summary>
    public static readonly IndicatorHelpEntry EsdFactor = new(
        "AR(1) factor",
        "Informative: how much an AR(1) model of the residual would inflate the esd. Not applied to any esd.",
        "What it is: the factor sqrt((1 + rho) / (1 - rho)) of an AR(1) model, with rho estimated from the Durbin-Watson of each Experimental. It indicates serial correlation and is not applied to any esd: the corrected esd, in square brackets, comes from the robust covariance. Where it misleads: a single rho summarizes the whole pattern, and a large factor is, first of all, a sign that the profile or the background is wrong.");

    public static readonly IndicatorHelpEntry CorrectedEsd = new(
        "corrected esd",
        "Esd from the robust covariance, which allows for serial correlation of the residual.",
        "What it is: least squares assumes independent points, and powder points are not independent, so the esd comes out too small. The corrected esd comes from the robust (Newey-West HAC) covariance of the refined parameters and is propagated to every derived quantity; values are shown as value(esd)[corrected esd], the least-squares esd kept and the corrected one in square brackets, rounding following the first. Where it misleads: it corrects the size of the error, not its cause. A corrected esd much larger than the least-squares one is, first of all, a sign that the profile or the background is wrong.");

    // The Rietveld partition of the observed intensity, against the model.

    public static readonly IndicatorHelpEntry RBragg = new(
        "R-Bragg",
        "Structure residual of one phase, from the Rietveld partition of the observed intensity.",
        "What it is: sum of |Iobs - Icalc| over sum of Iobs for that phase. How to read it: it isolates the question \"does the crystallographic model reproduce the intensities?\", away from background and profile, and it is per phase, so a well modelled major phase no longer hides a wrong minor one. Where it misleads: the partition uses the model itself to split overlapping peaks, so it is optimistic, and it is not comparable between programs without knowing the convention.");

    /// <summary>
    /// For one reflection with Iobs 100 and Icalc 81, R-Bragg takes 19 / 100 = 0.19. R-F takes (10
    /// - 9) / 10 = 0.10, which shows how the square root compresses the difference.
    /// </summary>
    public static readonly IndicatorHelpEntry RF = new(
        "R-F",
        "The same idea as R-Bragg, in structure factor amplitude instead of intensity.",
        "What it is: sum of |sqrt(F2obs) - sqrt(F2calc)| over sum of sqrt(F2obs). How to read it: the square root gives relatively more weight to the weak reflections, which carry light atoms and fine detail, so a good R-Bragg with a bad R-F points at the weak reflections. Where it misleads: same optimistic bias as Iobs, and a weak reflection overlapping a strong one has a poorly determined Iobs.");

    public static readonly IndicatorHelpEntry IObs = new(
        "Iobs",
        "Observed intensity of one reflection, by the Rietveld partition.",
        "What it is: the measured intensity minus background, split between reflections in proportion to what the model computes for each one at each point. How to read it: compare it with Icalc family by family to see where the structural model errs. Where it misleads: for overlapping reflections the split follows the model, so Iobs is pulled towards Icalc; for an isolated reflection it is almost model independent.");

    /// <summary>
    /// Iobs 110 against Icalc 100 gives a delta of 0.1. The sign shows whether the model under- or
    /// overestimates that reflection.
    /// </summary>
    public static readonly IndicatorHelpEntry DeltaNormalized = new(
        "delta",
        "(Iobs - Icalc) / Icalc for one reflection.",
        "What it is: the relative disagreement of one reflection. How to read it: sort by it to find the families the model gets wrong. Errors at low angle point at scale, absorption or preferred orientation; errors growing with angle point at the displacement parameters; errors in specific families point at position or occupancy. Where it misleads: it inherits the optimistic bias of the partition.");

    // Geometry and chemistry.

    public static readonly IndicatorHelpEntry BondEsd = new(
        "bond esd",
        "Uncertainty of a distance or an angle, propagated from the covariance.",
        "What it is: the esd of the geometry, propagated from the covariance of the coordinates and the cell, including the cross terms. How to read it: two distances are only different if the difference is well above the esd. Where it misleads: the Rietveld esd is underestimated when the residual is serially correlated, so read it next to the corrected esd. A coordinate fixed by symmetry does not contribute, and the source column says where each esd came from.");

    public static readonly IndicatorHelpEntry BondValenceSum = new(
        "bond valence sum",
        "Sum of bond strengths at a site; it should match the oxidation state written in the inscription.",
        "What it is: each bond gets a valence from its length alone (Brese and O'Keeffe 1991), and the sum over the coordination shell should be close to the oxidation state of the ion. How to read it: it is the strongest chemical test available on a powder structure, because it uses geometry and not intensity: it supports or denies a cation assignment, an oxidation state, or a site swap that barely changes Rwp. Where it misleads: it needs the ion to be written with its charge; very covalent or metallic bonds and lone pair cations deviate without a model error; hydrogen, invisible to X-rays, lowers the sum of the oxygen it is bonded to.");

    /// <summary>
    /// Two sites deviating by +0.1 and -0.1 v.u. give sqrt((0.01 + 0.01) / 2) = 0.1, right at the
    /// lower indicative value quoted.
    /// </summary>
    public static readonly IndicatorHelpEntry Gii = new(
        "GII",
        "Global instability index: the spread of the bond valence deviations over the structure.",
        "What it is: the root mean square of (V - |nox|) over the sites. How to read it: below about 0.1 the structure is unstrained; above about 0.2 it is strained or the model is wrong. Where it misleads: these are indicative values from the literature, not thresholds, and one bad site can carry the whole index.");

    /// <summary>
    /// Bonds of 2.0, 2.0, 2.2 and 2.2 have a mean of 2.1, and each deviates by 0.1. The distortion
    /// is therefore 0.1 / 2.1, about 0.048, even though the angles could still be irregular.
    /// </summary>
    public static readonly IndicatorHelpEntry Baur = new(
        "Baur distortion",
        "How uneven the bond lengths of a polyhedron are.",
        "What it is: the mean relative deviation of the bond lengths from their mean (Baur 1974). How to read it: near zero is a regular polyhedron; a large value means a distorted one, which can be real (Jahn-Teller) or a sign of a wrong position. Where it misleads: it says nothing about the angles.");

    /// <summary>
    /// With consecutive neighbour distances of 2.00 and 2.30, the ratio is 1.15, which is at least
    /// 1.13, so the shell closes before the 2.30 neighbour. With 2.00 and 2.20, the ratio is 1.10
    /// and that neighbour stays in the shell.
    /// </summary>
    public static readonly IndicatorHelpEntry Coordination = new(
        "coordination",
        "Counter-ions in the coordination shell of the site.",
        "What it is: the neighbouring sites whose bond valence reaches 0.04 v.u., the same rule seen from the cation and from the anion. Without oxidation states, a pair of different electronegativity with bond valence parameters is a bond up to the same distance; otherwise the shell closes at the first ratio of at least 1.13 between consecutive neighbour distances. A mixed neighbouring site counts once. How to read it: an unexpected coordination number is usually a wrong position or a wrong site for that ion. Where it misleads: a weak contact near 0.04 v.u., such as a hydrogen bond, counts as a bond.");

    public static readonly IndicatorHelpEntry ShannonDistance = new(
        "Shannon distance",
        "Cation and anion ionic radii added, for the coordination found.",
        "What it is: the distance expected from the tabulated ionic radii (Shannon 1976). How to read it: use it to check a site assignment or the size of a cation against the refined distance. Where it misleads: a radius is a model, not an observable: it is good for orders of magnitude and for comparing alternatives, not for the third decimal.");

    public static readonly IndicatorHelpEntry Correlation = new(
        "correlation",
        "How much two refined parameters vary together.",
        "What it is: the marginal correlation of the refined parameters, from the covariance of the last joint least squares pass or, when parameters were refined one by one, from the covariance of all refined parameters at the final point. How to read it: rho near plus or minus 1 means the data only determine a combination of the two, and the refinement can trade one for the other. Classic pairs: occupancy and Uiso of the same site, scale and overall Uiso, zero and sample displacement and cell. Where it misleads: a fixed parameter never appears here, even when it is the cause of the problem.");

    public static readonly IndicatorHelpEntry EsdLargerThanValue = new(
        "esd larger than the value",
        "The data do not determine this parameter.",
        "What it is: a refined parameter whose uncertainty is larger than its own value. How to read it: fix it or constrain it, and do not report it as a measurement. Where it misleads: nothing subtle here; it is a plain sign that the parameter is not supported by the data.");

    /// <summary>
    /// The checks listed here include χ² below 1, strong correlation, an esd larger than the value
    /// and the bond valence sum, which other entries explain. Those entries should stay consistent
    /// with this list.
    /// </summary>
    public static readonly IndicatorHelpEntry Plausibility = new(
        "plausibility",
        "Physical and chemical sanity checks on the refined result.",
        "What it is: checks that a fit can pass statistically and still fail physically: negative Uiso, occupancy outside [0, 1], a mixed site that does not add up, a contact shorter than the atoms allow, a bond valence sum far from the oxidation state, strongly correlated parameters, an esd larger than the value, a χ² below 1, a diverged run. How to read it: an error is impossible physics and a warning is only unlikely. Where it misleads: none of them proves a mistake; each one says where to look.");

    /// <summary>
    /// This text steers the reader to R-Bragg and the bond valence sums. It therefore relies on
    /// those entries keeping their titles.
    /// </summary>
    public static readonly IndicatorHelpEntry Hamilton = new(
        "Hamilton test",
        "Whether a model with more parameters is statistically better on the same data.",
        "What it is: the ratio of the Rwp of the two models against a critical value from the F distribution (Hamilton 1965). How to read it: above the critical value, the extra parameters are justified at the chosen significance. Where it misleads: the test assumes independent observations, and powder points are serially correlated, so counting points makes it permissive and almost any extra parameter passes. Prefer the effective count, and judge together with R-Bragg and the bond valence sums.");

    // The thermal corrections to the geometry.

    public static readonly IndicatorHelpEntry ThermalCorrection = new(
        "thermal motion correction",
        "Bond distances corrected for thermal motion, and the bond valence sums and GII computed with them.",
        "What it is: a refined distance joins the mean positions of two vibrating atoms, and is shorter than the mean distance between them. The correction uses the displacement parameters: riding for a light atom on a heavier one (Busing and Levy 1964), isotropic libration or a TLS fit for a rigid group such as SiO4 or PO4 (Schomaker and Trueblood 1968). The Hirshfeld difference checks whether the two atoms of a bond move together. How to read it: the spread between the group model and riding on the same bond is the model uncertainty; the differential values, which need the measurement temperature, remove only the motion beyond that at room temperature. Where it misleads: powder displacement parameters also hold absorption, roughness and static disorder, so the correction is an upper bound; and the bond valence parameters were fitted on uncorrected room temperature distances, so the corrected sum reads a few percent high even for a perfect model: compare the differential sum with the oxidation state.");

    /// <summary>
    /// A Celsius room temperature such as 25 lies inside the 1 to 3000 K range that draws the
    /// warning. That warning therefore does not catch the unit mistake this text describes.
    /// </summary>
    public static readonly IndicatorHelpEntry MeasurementTemperature = new(
        "measurement temperature",
        "The temperature at which this pattern was measured, in kelvin. It is stored in the work, not in the inscription.",
        "What it is: the temperature of the sample during the measurement, one value per Experimental, saved in the work folder. What changes with it: the thermal bond analysis is recomputed at once, without a run: the differential distance, the differential bond valence sum and GII, the apparent Debye temperature, and the Uiso plausibility range. Without it these values are left empty: room temperature is never assumed. How to enter it: type the value in kelvin and Apply; an empty value clears it, and a value outside 1 to 3000 K is accepted with a warning. A temperature declared in the inscription can only be changed there. Where it misleads: the value is what was entered, not a reading of the instrument; a temperature in degrees Celsius typed as kelvin gives wrong differential values without any error, so check the unit.");
}

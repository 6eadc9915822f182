/*
 * Holds fixed header data for the result tables and trees: each nested static class gathers the
 * columns of one table, and each field is a ColumnHeaderInfo built from a short Title and a longer
 * Text. Nothing here computes a value or depends on run state, so a column's caption and
 * explanation change only by editing its field. Every ColumnHeaderInfo field is static readonly
 * and is created once, when its own nested class is initialized, with no order between the
 * classes. Several field names recur across classes (H, K, L, Label, Flag, Note, Symmetry), so a
 * reference must name the nested class as well.
 */
namespace Brivirel.Services;

/// <summary>
/// Hover tooltips of the column headers of the trees. Every text states what the column
/// reports and how it is computed, with the units and the sign convention where they apply.
/// </summary>
public static class TreeDataGridColumnHeaders
{
    /// <summary>
    /// The columns of the tables that one measurement phase reports.
    /// </summary>
    public static class Reflections
    {
        /// <summary>
        /// The expander sentence describes the tree shape: a family split by an anisotropic profile
        /// becomes a parent row with subfamily children. Microstructure.Number describes the same
        /// parent and child rows, so a change to how families split should be reflected in both
        /// texts.
        /// </summary>
        public static readonly ColumnHeaderInfo Number = new(
            Title: "n.",
            Text:
                "Sequential number of the reflection within the phase, in the order the engine lists it. A row with an expander is a family that a directional (anisotropic) profile split into subfamilies; expand it to see each one.");

        /// <summary>
        /// H, K and L here say reflection. Microstructure says reflection family, and
        /// EquivalentReflections names one member of the family selected elsewhere. The wording
        /// should stay matched to what each table actually lists.
        /// </summary>
        public static readonly ColumnHeaderInfo H = new(
            Title: "h", Text: "Miller index h of the reflection.");

        public static readonly ColumnHeaderInfo K = new(
            Title: "k", Text: "Miller index k of the reflection.");

        public static readonly ColumnHeaderInfo L = new(
            Title: "l", Text: "Miller index l of the reflection.");

        /// <summary>
        /// TwoTheta is already corrected, and equals the Bragg angle of D plus ShiftPeak. Example:
        /// a Bragg 2θ of 30.000 degrees with a total shift of 0.015 shows 30.015 here.
        /// </summary>
        public static readonly ColumnHeaderInfo TwoTheta = new(
            Title: "2θ",
            Text:
                "Calculated peak position 2theta of the reflection, in degrees, after the zero shift and sample displacement corrections. Estimated standard deviation in parentheses when available.");

        /// <summary>
        /// By the Bragg law 2θ = 2 arcsin(λ / 2d). For λ = 1.5406 Å and d = 2.0 Å, λ / 2d = 0.385
        /// and the Bragg 2θ is about 45.3 degrees. A different wavelength moves TwoTheta but leaves
        /// this column unchanged.
        /// </summary>
        public static readonly ColumnHeaderInfo D = new(
            Title: "d",
            Text:
                "Interplanar spacing d of the reflection, in angstrom. Unlike 2theta it does not depend on the wavelength.");

        /// <summary>
        /// Zero is one constant added to every peak, while Displacement varies with angle. Both are
        /// parts of the total in ShiftPeak, and both go blank when the model writes no such term.
        /// </summary>
        public static readonly ColumnHeaderInfo Zero = new(
            Title: "zero",
            Text:
                "Contribution of the zero shift of the experimental to the position of this peak, in degrees 2theta. The same for every peak. Blank when no Zero is written in the model.");

        /// <summary>
        /// Flat sample and capillary geometry share this one column. The capillary absorption term
        /// is folded into the same number rather than shown as a separate column.
        /// </summary>
        public static readonly ColumnHeaderInfo Displacement = new(
            Title: "displacement",
            Text:
                "Contribution of the sample displacement (flat sample or capillary, with the capillary absorption term) to the position of this peak, in degrees 2theta. It changes with the angle. Blank when no displacement is written in the model.");

        /// <summary>
        /// The total here sums four parts: the reflection's own shift, the tangent shift, Zero and
        /// Displacement. Example: 0.002 + 0.001 − 0.010 + 0.020 = 0.013 degrees, which TwoTheta
        /// adds to the Bragg angle of D.
        /// </summary>
        public static readonly ColumnHeaderInfo ShiftPeak = new(
            Title: "shift",
            Text:
                "Total shift of the position of this peak, in degrees 2theta: the shift of the reflection itself, the tangent shift, the zero and the sample displacement together. 2theta is the Bragg angle of d plus this shift.");

        /// <summary>
        /// M is one factor of the product in Intensity. A family with M = 6 gives six times the
        /// intensity of a single reflection that has the same F^2 and the same correction factors.
        /// </summary>
        public static readonly ColumnHeaderInfo Multiplicity = new(
            Title: "M",
            Text:
                "Multiplicity: number of symmetry equivalent reflections in this family.");

        public static readonly ColumnHeaderInfo F = new(
            Title: "|F|",
            Text:
                "Magnitude of the structure factor F(hkl), in electrons. Blank when the phase has no atoms, as in a Pawley refinement.");

        /// <summary>
        /// These values are absolute, in electrons squared. MyCrystalReflections.F2 has the same
        /// field name but is scaled so that the strongest reflection is 1, so the two are not on
        /// one scale. |F| = 30 electrons here corresponds to 900.
        /// </summary>
        public static readonly ColumnHeaderInfo F2 = new(
            Title: "F^2",
            Text:
                "Squared structure factor F(hkl)^2, in electrons squared. Blank when the phase has no structure.");

        public static readonly ColumnHeaderInfo PreferredOrientation = new(
            Title: "PO",
            Text:
                "Preferred orientation multiplier applied to this reflection, dimensionless. 1 means no preferred orientation.");

        /// <summary>
        /// Like PreferredOrientation and Polarization, this factor enters Intensity as a plain
        /// multiplier.
        /// </summary>
        public static readonly ColumnHeaderInfo Absorption = new(
            Title: "Abs",
            Text:
                "Absorption correction factor applied to this reflection, dimensionless.");

        /// <summary>
        /// The short title Pola stands for the full Lorentz polarization factor, not polarization
        /// alone. The monochromator term is included only when the model writes a monochromator.
        /// </summary>
        public static readonly ColumnHeaderInfo Polarization = new(
            Title: "Pola",
            Text:
                "Lorentz polarization factor applied to this reflection, dimensionless, including the monochromator polarization when one is written in the model.");

        public static readonly ColumnHeaderInfo Intensity = new(
            Title: "I",
            Text:
                "Calculated integrated intensity of the reflection, the area under the peak: scale times multiplicity times F^2 times Lorentz polarization times absorption times preferred orientation. Compare with Y, which is the peak height.");

        /// <summary>
        /// This Y is a peak height and is unrelated to Atoms.Y, the fractional coordinate. Beta is
        /// area over height, so a peak with I = 270 and Beta = 0.1 degree has a height of 270 / 0.1
        /// = 2700.
        /// </summary>
        public static readonly ColumnHeaderInfo PeakHeight = new(
            Title: "Y",
            Text:
                "Calculated peak height: the maximum of this reflection profile as drawn in the pattern, in the intensity units of the pattern. Compare with I, which is the integrated area.");

        public static readonly ColumnHeaderInfo RelativeIntensity = new(
            Title: "Irel",
            Text:
                "Relative integrated intensity, in percent of the strongest reflection of the same phase, where 100 is the strongest.");

        /// <summary>
        /// The instrument contribution is inside this width, so FWHM is not the sample broadening
        /// alone.
        /// </summary>
        public static readonly ColumnHeaderInfo Fwhm = new(
            Title: "FWHM",
            Text:
                "Full width at half maximum of the total calculated profile of the reflection, instrument and sample contributions together, in degrees 2theta.");

        /// <summary>
        /// For a pure Gaussian profile the integral breadth is about 1.064 times the FWHM, and for
        /// a pure Lorentzian about 1.571 times. The ratio of Beta to FWHM therefore places the
        /// profile between those two shapes.
        /// </summary>
        public static readonly ColumnHeaderInfo Beta = new(
            Title: "Beta",
            Text:
                "Integral breadth of the total calculated profile, the area divided by the peak height, in degrees 2theta. Less sensitive to the tails than FWHM.");

        /// <summary>
        /// Partition worked at one point: if the model gives reflection A 30 counts and reflection
        /// B 10, and the measured value minus background is 48, then A receives 48 × 30/40 = 36 and
        /// B receives 12. Summing these over the covered points gives each Iobs. This proportional
        /// split is the bias that DeltaNormalized refers to.
        /// </summary>
        public static readonly ColumnHeaderInfo IObs = new(
            Title: "Iobs",
            Text:
                "Observed intensity of the reflection by the Rietveld partition: the measured intensity minus background, split between reflections in proportion to what the model computes for each one at each point. For overlapping reflections the split follows the model, so Iobs is pulled towards Icalc; for an isolated reflection it is almost model independent. Blank when the reflection has no partition, for example a user defined one or one outside the measured range. The esd in parentheses comes from the counting statistics of the points the reflection covers; it does not include the uncertainty of the background or of the split itself.");

        public static readonly ColumnHeaderInfo ICalc = new(
            Title: "Icalc",
            Text:
                "Calculated intensity of the reflection over the measured range, on the same scale as Iobs. Its esd is the relative esd of I.");

        /// <summary>
        /// Example: Iobs 110 and Icalc 100 give (110 − 100) / 100 = 0.10, ten percent more observed
        /// than calculated. A negative value means the model overshoots. Because the difference is
        /// divided by Icalc, a very weak calculated reflection can show a large delta from a small
        /// absolute difference.
        /// </summary>
        public static readonly ColumnHeaderInfo DeltaNormalized = new(
            Title: "delta",
            Text:
                "(Iobs - Icalc) / Icalc, the relative disagreement of this reflection. Sort by it to find the families the model gets wrong: errors at low angle point at scale, absorption or preferred orientation; errors growing with angle point at the displacement parameters; errors in specific families point at position or occupancy. It inherits the optimistic bias of the partition. The esd in parentheses propagates those of Iobs and Icalc.");

        /// <summary>
        /// The sign sentence here is typed out as a literal, not taken from
        /// SiteContributions.ShareSign, so editing that constant leaves this text unchanged.
        /// Example: site shares of 70, 45 and −15 percent add up to 100, and the top site is the
        /// one at 70.
        /// </summary>
        public static readonly ColumnHeaderInfo TopSite = new(
            Title: "Top site",
            Text:
                "Site with the largest contribution to |F|^2 of this reflection, with its share. The share is a signed projection: the shares of one reflection add up to 100%, a negative share is destructive interference and a share above 100% means the other sites subtract. It is also the sensitivity of the reflection to the occupancy of that site.");
    }

    /// <summary>
    /// The per reflection breakdown of |F|^2 by site, in its own tree.
    /// </summary>
    public static class SiteContributions
    {
        // One statement of the sign convention, repeated verbatim, because each header has to
        // stand on its own when read in isolation.
        internal const string ShareSign =
            "The share is a signed projection: the shares of one reflection add up to 100%, a negative share is destructive interference and a share above 100% means the other sites subtract.";

        /// <summary>
        /// When a site has no label this column falls back to the ion, and then it reads the same
        /// as the Ion column.
        /// </summary>
        public static readonly ColumnHeaderInfo Site = new(
            Title: "Site",
            Text:
                "Label of the site (the atom written in the cell), or its ion when it has no label.");

        /// <summary>
        /// The charge appears only when the model writes one, so Fe and Fe3+ can both appear as
        /// scattering types.
        /// </summary>
        public static readonly ColumnHeaderInfo Ion = new(
            Title: "Ion",
            Text:
                "Scattering type of the site, with the charge when written.");

        /// <summary>
        /// The text is built by interpolating ShareSign, so the sign rule here always matches that
        /// constant. The share of |F|^2 equals the intensity share because every other factor of
        /// Intensity is common to all sites of one reflection. Example: C values of 600, 400 and
        /// −100 over |F|^2 = 900 give about 66.7, 44.4 and −11.1 percent.
        /// </summary>
        public static readonly ColumnHeaderInfo Share = new(
            Title: "Share %",
            Text:
                $"Share of |F|^2 of this reflection that comes from this site, which is also its share of the integrated intensity of the peak. {ShareSign}");

        /// <summary>
        /// |F site| is a magnitude and carries no sign. A site with a large |F site| can still have
        /// a negative Share when its phase difference makes it interfere destructively.
        /// </summary>
        public static readonly ColumnHeaderInfo FSite = new(
            Title: "|F site|",
            Text:
                "Structure factor the site would give alone, in electrons.");

        /// <summary>
        /// C equals |F site| × |F| × cos(phase difference). With |F site| = 20, |F| = 30 and a
        /// difference of 120 degrees, C = 600 × (−0.5) = −300, a destructive share. Any difference
        /// within 90 degrees of zero gives a positive share.
        /// </summary>
        public static readonly ColumnHeaderInfo PhaseDelta = new(
            Title: "Phase diff.",
            Text:
                "Phase of the site contribution minus the phase of F, in degrees; the sign of the share follows its cosine.");

        /// <summary>
        /// F is the sum of the site contributions, so summing Re(F_site conj F) over the sites
        /// gives Re(F conj F) = |F|^2. Share is each C divided by that total, in percent.
        /// </summary>
        public static readonly ColumnHeaderInfo C = new(
            Title: "C",
            Text:
                "Signed projection Re(F_site conj F), in electrons squared. The values of one reflection add up to |F|^2.");
    }

    /// <summary>
    /// The symmetry equivalent reflections of the selected family: the expansion of its Miller
    /// indices through the space group operations and Friedel, three columns only.
    /// </summary>
    public static class EquivalentReflections
    {
        /// <summary>
        /// The three fields of this class describe one row of the expansion of the selected family.
        /// Because Friedel is included, (1 0 0) and (−1 0 0) are both members of the expansion.
        /// </summary>
        public static readonly ColumnHeaderInfo H = new(
            Title: "h", Text: "Miller index h of one symmetry equivalent reflection of the family selected in the reflections table.");

        public static readonly ColumnHeaderInfo K = new(
            Title: "k", Text: "Miller index k of one symmetry equivalent reflection of the family selected in the reflections table.");

        public static readonly ColumnHeaderInfo L = new(
            Title: "l", Text: "Miller index l of one symmetry equivalent reflection of the family selected in the reflections table.");
    }

    /// <summary>
    /// The columns of the microstructure table: size and strain per reflection family.
    /// </summary>
    public static class Microstructure
    {
        /// <summary>
        /// PhaseSummary.Size and PhaseSummary.Strain describe these same per subfamily quantities
        /// over the reflections of the phase, as a single value or as a min to max range.
        /// </summary>
        public static readonly ColumnHeaderInfo Number = new(
            Title: "n.",
            Text:
                "Sequential number of the reflection family within the phase. A row with an expander has subfamilies: a directional (anisotropic) profile broke the family apart, and each subfamily carries its own size and strain.");

        public static readonly ColumnHeaderInfo H = new(
            Title: "h", Text: "Miller index h of the reflection family.");

        public static readonly ColumnHeaderInfo K = new(
            Title: "k", Text: "Miller index k of the reflection family.");

        public static readonly ColumnHeaderInfo L = new(
            Title: "l", Text: "Miller index l of the reflection family.");

        /// <summary>
        /// Example of the shape rule: a sphere of 200 Å diameter reports 200 on every row. A non
        /// spherical closed shape reports the chord along each reflection, so its rows differ from
        /// one direction to another.
        /// </summary>
        public static readonly ColumnHeaderInfo Size = new(
            Title: "Size",
            Text:
                "Crystallite size in angstrom, as the profile model defines it. With a closed shape in VoigtianSize or VoigtianSizeDistribution it is a real size: the sphere diameter and, for the other shapes, the chord through the crystallite centre along this reflection. In WPPM it is the mean of the diameter distribution, and with no shape written or the Jarvinen shape it is a volume weighted apparent size. What it reports depends on the model, so read it next to App size rather than alone.");

        /// <summary>
        /// In WPPM this column is blank while Size is filled, so an empty App size does not mean
        /// that no size was found. Surface weighted and volume weighted values from different
        /// models do not measure the same average and are not directly comparable.
        /// </summary>
        public static readonly ColumnHeaderInfo ApparentSize = new(
            Title: "App size",
            Text:
                "Apparent crystallite size for this reflection direction, in angstrom, taken from the peak broadening. VoigtianSize defines it for every shape; the weighting differs between models, surface weighted in DoubleVoigtianSize and volume weighted in VoigtianSizeDistribution. The WPPM size distribution does not publish it per reflection, and there this column is blank while Size is filled.");

        /// <summary>
        /// The value is a plain fraction: 0.001 equals 0.1 percent. A blank cell means the model
        /// does not define this quantity, not that the strain is zero.
        /// </summary>
        public static readonly ColumnHeaderInfo StrainRms = new(
            Title: "Strain RMS",
            Text:
                "Root mean square microstrain along this reflection, dimensionless: a fraction of the lattice spacing and not a percentage, so 0.001 means one part in a thousand. Blank wherever the model does not define it, which includes VoigtianStrain outside the Lorentzian limit and any model that publishes no single value per reflection.");

        /// <summary>
        /// Strain max shares the dimensionless scale of StrainRms, so the two can be read side by
        /// side. For a Gaussian strain distribution, the integral breadth strain is about 1.25
        /// times the RMS strain.
        /// </summary>
        public static readonly ColumnHeaderInfo StrainMax = new(
            Title: "Strain max",
            Text:
                "Maximum microstrain along this reflection, the upper limit of delta d over d, from the integral breadth method. Dimensionless fraction, same scale as Strain RMS, but an upper bound and not a mean.");
    }

    /// <summary>
    /// The columns of the table of the atoms of one phase: the asymmetric unit as it was refined.
    /// </summary>
    public static class Atoms
    {
        /// <summary>
        /// Type chooses the scattering factor, while Label names the atom. Fe and Fe3+ select
        /// different scattering factors even on the same site.
        /// </summary>
        public static readonly ColumnHeaderInfo Type = new(
            Title: "Type",
            Text:
                "Element or ion whose scattering factor the atom uses, for example Fe or Fe3+.");

        /// <summary>
        /// The texts of BondDistances, BondAngles and RigidGroups name atoms by this label, which
        /// is why it has to be unique within the phase.
        /// </summary>
        public static readonly ColumnHeaderInfo Label = new(
            Title: "Label",
            Text:
                "Label of the atom as written in the model, unique within the phase.");

        /// <summary>
        /// Mult enters ElectronShare as a factor. An atom with Z = 26, occupancy 0.5 and
        /// multiplicity 4 holds 26 × 0.5 × 4 = 52 electrons of the cell.
        /// </summary>
        public static readonly ColumnHeaderInfo Multiplicity = new(
            Title: "Mult",
            Text:
                "Site multiplicity: number of symmetry equivalent positions this atom occupies in the unit cell.");

        /// <summary>
        /// In a given space group setting the Wyckoff letter determines both Mult and Symm, so
        /// these three columns always agree with one another.
        /// </summary>
        public static readonly ColumnHeaderInfo Wyckoff = new(
            Title: "Wyck",
            Text:
                "Wyckoff letter of the site the atom occupies in the space group.");

        public static readonly ColumnHeaderInfo Symmetry = new(
            Title: "Symm",
            Text:
                "Point symmetry of the site, the site symmetry in the space group.");

        /// <summary>
        /// Coordinates set by symmetry appear as exact fractions such as 1/4. Refined coordinates
        /// show value(esd), where 0.1234(5) means 0.1234 ± 0.0005, the digit in parentheses
        /// applying to the last place.
        /// </summary>
        public static readonly ColumnHeaderInfo X = new(
            Title: "x",
            Text:
                "Fractional coordinate x of the atom along a, in units of the cell edge, from 0 to 1. Shown as an exact fraction when fixed by symmetry, otherwise value with estimated standard deviation in parentheses.");

        /// <summary>
        /// This y is lower case. Reflections.PeakHeight carries the upper case title Y for an
        /// unrelated quantity.
        /// </summary>
        public static readonly ColumnHeaderInfo Y = new(
            Title: "y",
            Text:
                "Fractional coordinate y of the atom along b, in units of the cell edge, from 0 to 1. Shown as an exact fraction when fixed by symmetry, otherwise value with estimated standard deviation in parentheses.");

        /// <summary>
        /// This z is the fractional coordinate, while the Z in the ElectronShare text is the
        /// electron count of the atom.
        /// </summary>
        public static readonly ColumnHeaderInfo Z = new(
            Title: "z",
            Text:
                "Fractional coordinate z of the atom along c, in units of the cell edge, from 0 to 1. Shown as an exact fraction when fixed by symmetry, otherwise value with estimated standard deviation in parentheses.");

        /// <summary>
        /// A mixed site with two species at 0.5 each shows 0.5 on both rows here. SiteValences
        /// joins such species into a single row.
        /// </summary>
        public static readonly ColumnHeaderInfo Occupation = new(
            Title: "Occ",
            Text:
                "Site occupancy factor, where 1 means fully occupied, with estimated standard deviation when refined.");

        /// <summary>
        /// Example of the stated relation: Uiso = 0.01 Å² gives Biso = 8π² × 0.01 ≈ 0.79 Å².
        /// Anisotropic atoms leave this blank; their six U_cif components appear in
        /// AtomDisplacement.UTotal when that column is shown.
        /// </summary>
        public static readonly ColumnHeaderInfo Uiso = new(
            Title: "Uiso",
            Text:
                "Isotropic atomic displacement parameter Uiso, in angstrom squared, where Biso equals 8 pi squared times Uiso. Blank for atoms refined with anisotropic Uij.");

        /// <summary>
        /// f' and f'' depend on the radiation used, so the same atoms show different values after a
        /// change of wavelength.
        /// </summary>
        public static readonly ColumnHeaderInfo FPrime = new(
            Title: "f'",
            Text:
                "Real part f' of the anomalous scattering correction for the radiation used, in electrons.");

        public static readonly ColumnHeaderInfo FDoublePrime = new(
            Title: "f\"",
            Text:
                "Imaginary part f'' of the anomalous scattering correction for the radiation used, in electrons.");

        /// <summary>
        /// Intensity-weighted mean, worked: shares of 60 and 20 percent on reflections of intensity
        /// 300 and 100 give (60 × 300 + 20 × 100) / 400 = 50 percent. A pattern share well above
        /// ElectronShare means the site gains from interference on the strong reflections.
        /// </summary>
        public static readonly ColumnHeaderInfo PatternShare = new(
            Title: "Pattern share %",
            Text:
                "Share of the whole calculated pattern of this phase that comes from this site: the intensity-weighted mean of its share over the reflections. Compare with the electron share.");

        /// <summary>
        /// Continuing the Mult example, an atom holding 52 electrons in a cell with 208 electrons
        /// in total has an electron share of 52 / 208 = 25 percent.
        /// </summary>
        public static readonly ColumnHeaderInfo ElectronShare = new(
            Title: "Electron share %",
            Text:
                "Fraction of the electrons of the cell on this site (Z x occupancy x multiplicity), the interference-free baseline.");

        /// <summary>
        /// The "!" title is shared with SiteValences.Flag, PhaseSummary.Flag, Restraints.Flag and
        /// Plausibility.Severity. The findings this text points to are laid out by the Plausibility
        /// class.
        /// </summary>
        public static readonly ColumnHeaderInfo Flag = new(
            Title: "!",
            Text:
                "Plausibility finding about this atom, as an icon in the color of its severity (error or warning); blank means no rule fired. Point at the icon for the severity; the Plausibility tab of the main results lists what each one says.");
    }

    /// <summary>
    /// The displacement columns of the atoms table. The three U columns of the model's own
    /// expression (UStatic, UStaticCorrelated) and Theta D are shown only when some atom of the
    /// dataset declares them.
    /// </summary>
    public static class AtomDisplacement
    {
        /// <summary>
        /// Example: an isotropic U of 0.008 Å² plus a USystematic of 0.002 Å² gives a Utotal of
        /// 0.010 Å² in the Debye-Waller factor. Without a declared USystematic, Utotal would just
        /// equal the atom's own U, and the column is hidden.
        /// </summary>
        public static readonly ColumnHeaderInfo UTotal = new(
            Title: "Utotal",
            Text:
                "Total displacement parameter the Debye-Waller factor uses, in angstrom squared: the atom's U plus the USystematic of the Experimental. For anisotropic atoms, the six U_cif components U11 U22 U33 U12 U13 U23. Shown only when the model declares USystematic.");

        /// <summary>
        /// The sum runs over every UStatic(u) term in the atom's expression: terms of 0.002 and
        /// 0.001 give 0.003 Å². The correlated terms are summed separately, in UStaticCorrelated.
        /// </summary>
        public static readonly ColumnHeaderInfo UStatic = new(
            Title: "Ustatic",
            Text:
                "Random static part of the atom's U, the sum of the UStatic(u) terms of its expression, in angstrom squared. For anisotropic atoms, the six U_cif components. Shown only when some atom declares the marker.");

        public static readonly ColumnHeaderInfo UStaticCorrelated = new(
            Title: "Ustatic corr",
            Text:
                "Correlated static part of the atom's U, the sum of the UStaticCorrelated(u) terms of its expression, in angstrom squared. Shown only when some atom declares the marker.");

        /// <summary>
        /// This θD is the refined parameter of the UisoDebye term. SiteValences.DebyeTemperature is
        /// a different quantity, an apparent value derived from a displacement parameter and the
        /// measurement temperature.
        /// </summary>
        public static readonly ColumnHeaderInfo DebyeTemperature = new(
            Title: "Theta D (K)",
            Text:
                "Debye temperature of the UisoDebye term of the atom's Uiso, in kelvin, with estimated standard deviation when refined. Shown only when some atom uses UisoDebye.");
    }

    /// <summary>
    /// The equivalent positions of the selected atom: its coordinates expanded through the space
    /// group operations and the translations of the unit cell, three columns only.
    /// </summary>
    public static class AtomPositions
    {
        /// <summary>
        /// X, Y and Z of this class apply the space group operations to the coordinates of the
        /// selected Atoms row. For example, the operation −x maps 0.2 to −0.2 before any cell
        /// translation is added.
        /// </summary>
        public static readonly ColumnHeaderInfo X = new(
            Title: "x",
            Text:
                "Fractional coordinate x, along a, of one symmetry equivalent position of the atom selected in the atoms table.");

        public static readonly ColumnHeaderInfo Y = new(
            Title: "y",
            Text:
                "Fractional coordinate y, along b, of one symmetry equivalent position of the atom selected in the atoms table.");

        public static readonly ColumnHeaderInfo Z = new(
            Title: "z",
            Text:
                "Fractional coordinate z, along c, of one symmetry equivalent position of the atom selected in the atoms table.");
    }

    /// <summary>
    /// The columns of the bond distance table of a phase: the coordination shell of its atoms.
    /// </summary>
    public static class BondDistances
    {
        /// <summary>
        /// Central atoms come only from the asymmetric unit, while a neighbor can be any image.
        /// Every row therefore starts from a declared atom.
        /// </summary>
        public static readonly ColumnHeaderInfo Central = new(
            Title: "Central",
            Text:
                "Label of the central atom, taken from the asymmetric unit of the phase.");

        /// <summary>
        /// Example: O1 at 1_555 and O1 at 2_655 are two different positions with the same label.
        /// The Symmetry column is what tells such rows apart.
        /// </summary>
        public static readonly ColumnHeaderInfo Neighbor = new(
            Title: "Neighbor",
            Text:
                "Label of the neighboring atom. It may be any symmetry or lattice image of an atom within the search radius, so the same label can appear more than once with different symmetry codes.");

        /// <summary>
        /// Reading the format: 1.612(3)[5] is 1.612 Å with an esd of 0.003 and a corrected esd of
        /// 0.005. A distance with nothing refined shows plain 1.612, with no parenthesis.
        /// </summary>
        public static readonly ColumnHeaderInfo Distance = new(
            Title: "Distance (Å)",
            Text:
                "Interatomic distance between the central atom and the neighbor, in angstrom, written value(esd)[corrected esd] like the other results. The esd is propagated from the covariance of the refined parameters that enter the distance (cell edges, angles and the coordinates of the two atoms), so a refined cell alone already gives one. No parenthesis when none of them was refined: a distance between two atoms fixed by symmetry in a fixed cell has no esd, and that is not the same as an esd of zero. The square brackets hold the corrected esd, propagated the same way from the robust (Newey-West HAC) covariance, which allows for the serial correlation of the residual.");

        /// <summary>
        /// Worked codes: 2_655 applies operation 2 and then adds +1 along a. 3_546 applies
        /// operation 3, then −1 along b and +1 along c. Each digit is an offset from 5, so one
        /// digit can hold translations from −4 to +4.
        /// </summary>
        public static readonly ColumnHeaderInfo Symmetry = new(
            Title: "Symmetry",
            Text:
                "Symmetry code of the neighbor, written n_pqr as in a CIF: n is the symmetry operation of the space group, 1 based, in the International Tables order (listed under Symmetry operations in the General tab), applied to the declared coordinates of the atom; p, q, r are the lattice translations added to the result along a, b and c, where 5 means none, 6 means plus one and 4 means minus one. 1_555 is the atom at its declared coordinates. A code starting with ? did not match any operation of the list and keeps the position index.");

        /// <summary>
        /// The diagonal source leaves out the correlations between parameters, so its esd is
        /// usually the smaller one. Rows whose source is nothing refined go with a Distance shown
        /// without a parenthesis.
        /// </summary>
        public static readonly ColumnHeaderInfo EsdSource = new(
            Title: "esd from",
            Text:
                "Where the esd came from: the full covariance of the last joint pass, the covariance of all refined parameters at the final point (when some were refined one by one), only its diagonal (which ignores the correlation between parameters and usually understates the esd), or nothing refined.");

        /// <summary>
        /// Deletion acts on the pair of sites and the distance. Removing one bond hides every row
        /// with the same pair at that length, for example several O1 images around Si1 all at 1.61
        /// Å.
        /// </summary>
        public static readonly ColumnHeaderInfo Drawing = new(
            Title: "Drawing",
            Text:
                "Not drawn when the bond was deleted from the structure drawing, here or in the Structure tab. Deleting a bond takes every row of the same pair of sites at the same distance. The values in the table do not change.");
    }

    /// <summary>
    /// The columns of the angle table: one row per bond angle of the coordination shell, the
    /// middle label the central atom.
    /// </summary>
    public static class BondAngles
    {
        /// <summary>
        /// Atom 1, Central and Atom 2 read left to right as the angle Atom1–Central–Atom2, so the
        /// vertex is always the middle column.
        /// </summary>
        public static readonly ColumnHeaderInfo Atom1 = new(
            Title: "Atom 1",
            Text:
                "Label of the first neighbor atom, one end of the angle.");

        public static readonly ColumnHeaderInfo Central = new(
            Title: "Central",
            Text:
                "Label of the central atom, the vertex of the angle.");

        public static readonly ColumnHeaderInfo Atom2 = new(
            Title: "Atom 2",
            Text:
                "Label of the second neighbor atom, the other end of the angle.");

        /// <summary>
        /// Example: 109.5(2)[3] is 109.5 degrees with an esd of 0.2 and a corrected esd of 0.3, the
        /// same format as BondDistances.Distance.
        /// </summary>
        public static readonly ColumnHeaderInfo Angle = new(
            Title: "Angle (°)",
            Text:
                "Bond angle Atom 1, Central, Atom 2, measured at the central atom, in degrees, written value(esd)[corrected esd] like the other results. The esd is propagated from the covariance of the refined parameters that enter the angle; no parenthesis when none of them was refined. The square brackets hold the corrected esd, propagated the same way from the robust (Newey-West HAC) covariance, which allows for the serial correlation of the residual.");

        /// <summary>
        /// The four sources are the same as in BondDistances.EsdSource. This text, however, leaves
        /// out the remark that the diagonal usually understates the esd.
        /// </summary>
        public static readonly ColumnHeaderInfo EsdSource = new(
            Title: "esd from",
            Text:
                "Where the esd came from: the full covariance of the last joint pass, the covariance of all refined parameters at the final point (when some were refined one by one), only its diagonal, or nothing refined.");
    }

    /// <summary>
    /// The columns of the bond valence tables: Valences and GII under Structure.
    /// </summary>
    public static class SiteValences
    {
        /// <summary>
        /// Occupancy weighted average, worked: Fe3+ at 0.6 and Mg2+ at 0.4 on one position give an
        /// averaged oxidation state of 0.6 × 3 + 0.4 × 2 = 2.6.
        /// </summary>
        public static readonly ColumnHeaderInfo Site = new(
            Title: "Site",
            Text:
                "Label of the crystallographic site. A mixed site, where more than one species shares the same position, appears once with the labels joined by a plus sign, and its numbers are the occupancy weighted average: it is the site that has a bond valence, not each atom on it.");

        public static readonly ColumnHeaderInfo Ion = new(
            Title: "Ion",
            Text:
                "Ion used to look up the bond valence parameters, for example Si4+ or O2-.");

        public static readonly ColumnHeaderInfo Nox = new(
            Title: "nox",
            Text:
                "Formal oxidation state written for the site, which is what the bond valence sum is compared against.");

        /// <summary>
        /// Each bond contributes exp((R0 − d) / b), with b = 0.37 Å in the Brese and O'Keeffe
        /// parameters. Four Si–O bonds of 1.620 Å with R0 = 1.624 Å give 4 × exp(0.004 / 0.37) ≈ 4
        /// × 1.011 = 4.04 v.u.
        /// </summary>
        public static readonly ColumnHeaderInfo BondValenceSum = new(
            Title: "V",
            Text:
                "Bond valence sum over the coordination shell of the site, from the Brese and O'Keeffe parameters. It should come out close to the formal oxidation state; a large disagreement points at a wrong position, a wrong occupancy, a wrong assigned species or a cell that is off.");

        /// <summary>
        /// Worked: Si4+ with V = 4.04 gives +0.04, meaning the bonds are slightly short. O2- with V
        /// = 1.90 gives 1.90 − |−2| = −0.10, meaning the bonds are long. Without the absolute value
        /// the anion would give 3.90, and the sign would no longer carry this meaning.
        /// </summary>
        public static readonly ColumnHeaderInfo Deviation = new(
            Title: "V - |nox|",
            Text:
                "The bond valence sum minus the absolute value of the formal oxidation state, with sign. Positive means the bonds are too short for the ion written in the model, negative means they are too long. The absolute value is what makes the sign read the same way for cations and anions.");

        /// <summary>
        /// With the 0.04 v.u. cut, an Si–O contact of 2.80 Å is worth exp((1.624 − 2.80) / 0.37) ≈
        /// 0.042 v.u., just above the cut, so it counts. Longer contacts fall below the cut and
        /// drop out of CN.
        /// </summary>
        public static readonly ColumnHeaderInfo Coordination = new(
            Title: "CN",
            Text:
                "Number of neighboring sites in the coordination shell: the contacts whose bond valence reaches 0.04 v.u. Without oxidation states, the bonds between elements of different electronegativity, or else the first geometric shell.");

        public static readonly ColumnHeaderInfo MeanDistance = new(
            Title: "mean d (Å)",
            Text:
                "Mean distance to the neighbors of the coordination shell.");

        public static readonly ColumnHeaderInfo ShannonDistance = new(
            Title: "Shannon d (Å)",
            Text:
                "Distance expected from the sum of the Shannon ionic radii (1976) for this ion and coordination. Blank when the table has no entry for the pair. A mean distance far from it is worth checking together with the bond valence sum.");

        /// <summary>
        /// Worked: distances of 1.60, 1.62, 1.64 and 1.66 Å have a mean of 1.63. Their absolute
        /// deviations 0.03, 0.01, 0.01 and 0.03 average to 0.02, so the index is 0.02 / 1.63 ≈
        /// 0.012.
        /// </summary>
        public static readonly ColumnHeaderInfo BaurDistortion = new(
            Title: "Baur",
            Text:
                "Baur distortion index of the polyhedron: the mean of |d - mean d| over the mean d. Zero is a regular polyhedron.");

        /// <summary>
        /// Unlike Atoms.Flag, this text does not point to the Plausibility tab.
        /// </summary>
        public static readonly ColumnHeaderInfo Flag = new(
            Title: "!",
            Text:
                "Plausibility finding about this site, as an icon in the color of its severity (error or warning); blank means no rule fired.");

        public static readonly ColumnHeaderInfo Note = new(
            Title: "Note",
            Text:
                "What the engine could not do for this site, for example a species with no bond valence parameters in the table.");

        /// <summary>
        /// The bond valence formula stays the same and only the distances differ.
        /// PhaseSummary.GiiCorrected is built from these sums.
        /// </summary>
        public static readonly ColumnHeaderInfo BondValenceSumCorrected = new(
            Title: "V corrected",
            Text:
                "Bond valence sum with the distances corrected for thermal motion. The bond valence parameters were fitted on uncorrected distances, so this sum reads a few percent high even for a correct model.");

        /// <summary>
        /// Only the motion beyond that at 295 K is removed. A measurement made at 295 K therefore
        /// leaves nothing to remove, and ThermalBonds.Differential is the per bond counterpart of
        /// this sum.
        /// </summary>
        public static readonly ColumnHeaderInfo BondValenceSumDifferential = new(
            Title: "V differential",
            Text:
                "Bond valence sum with the distances corrected only for the thermal motion beyond that at 295 K, comparable with the formal oxidation state. Blank without the measurement temperature.");

        public static readonly ColumnHeaderInfo DebyeTemperature = new(
            Title: "θD (K)",
            Text:
                "Apparent Debye temperature of the site, from its displacement parameter and the measurement temperature. Apparent because the displacement parameter of a powder also holds static disorder and systematic errors. Blank without the measurement temperature.");
    }

    /// <summary>
    /// The columns of the thermal motion tables under Structure: the TLS rigid groups and the
    /// bond distances corrected for thermal motion.
    /// </summary>
    public static class RigidGroups
    {
        /// <summary>
        /// Pauling strength worked: Si4+ with CN 4 gives 4/4 = 1 v.u. and heads a group. Al3+ with
        /// CN 6 gives 3/6 = 0.5 and does not.
        /// </summary>
        public static readonly ColumnHeaderInfo Central = new(
            Title: "Central",
            Text:
                "Cation at the center of the rigid group, whose Pauling bond strength (nox over CN) reaches 1 v.u.");

        /// <summary>
        /// Tls needs anisotropic parameters. Isotropic data, or a failed Hirshfeld test, drop the
        /// group to IsotropicLibration, which is why Translation and Libration switch between one
        /// value and six components.
        /// </summary>
        public static readonly ColumnHeaderInfo Model = new(
            Title: "Model",
            Text:
                "Rigid body model fitted to the displacement parameters of the group: Tls with anisotropic parameters, IsotropicLibration otherwise or when the Hirshfeld test fails.");

        public static readonly ColumnHeaderInfo Members = new(
            Title: "Members",
            Text:
                "Anions of the coordination shell of the central cation, with the symmetry code when there is one.");

        /// <summary>
        /// A bridging oxygen between two SiO4 tetrahedra is a member of both groups, so it appears
        /// in Members of both rows.
        /// </summary>
        public static readonly ColumnHeaderInfo Shared = new(
            Title: "Shared",
            Text:
                "Anions that also belong to another rigid group, such as a bridging oxygen between two tetrahedra.");

        public static readonly ColumnHeaderInfo PaulingStrength = new(
            Title: "Pauling s",
            Text:
                "Pauling bond strength of the central cation: the oxidation state over the coordination number, in valence units.");

        /// <summary>
        /// The six components of T follow the order 11 22 33 12 13 23, the same order as U11 to U23
        /// in MyCrystalAtoms.
        /// </summary>
        public static readonly ColumnHeaderInfo Translation = new(
            Title: "t or T (Å²)",
            Text:
                "Translation of the group: t for isotropic libration, or the six components of T (11 22 33 12 13 23) for a TLS fit, in square angstrom.");

        /// <summary>
        /// Converting to radians squared divides by (180/π)² ≈ 3283, so 10 deg² is about 0.0030
        /// rad².
        /// </summary>
        public static readonly ColumnHeaderInfo Libration = new(
            Title: "l or L (deg²)",
            Text:
                "Libration of the group: l for isotropic libration, or the six components of L (11 22 33 12 13 23) for a TLS fit, in square degrees.");

        /// <summary>
        /// The trace of S cannot be set from the displacement data, so it is constrained to zero
        /// and only the remaining eight combinations carry information.
        /// </summary>
        public static readonly ColumnHeaderInfo Screw = new(
            Title: "S (Å·deg)",
            Text:
                "Screw correlation S of a TLS fit, by row, with zero trace. Blank for isotropic libration.");

        public static readonly ColumnHeaderInfo FitWR = new(
            Title: "wR",
            Text:
                "Weighted residual of the fit of the model to the displacement parameters of the group.");

        /// <summary>
        /// Example for atoms on general positions: five distinct anisotropic atoms give 5 × 6 = 30
        /// data. A full TLS fit has 6 + 6 + 8 = 20 parameters, since S loses one to its zero trace,
        /// so the column reads 30 against 20.
        /// </summary>
        public static readonly ColumnHeaderInfo DataParameters = new(
            Title: "Data/Params",
            Text:
                "Independent displacement components of the distinct atoms of the group against the effective parameters of the TLS fit.");

        public static readonly ColumnHeaderInfo Indeterminate = new(
            Title: "Indeterminate",
            Text:
                "TLS components the group cannot determine, for example in a planar group or with the center on a special position.");

        public static readonly ColumnHeaderInfo Note = new(
            Title: "Note",
            Text:
                "Remarks on the fit, such as a failed Hirshfeld test or anions whose displacement is below that of the cation.");
    }

    /// <summary>
    /// Per bond columns of the thermal motion tables under Structure, the counterpart of
    /// RigidGroups. Each row is one cation–anion bond, corrected by the model of its group, or by
    /// riding when it lies outside any group.
    /// </summary>
    public static class ThermalBonds
    {
        public static readonly ColumnHeaderInfo Central = new(
            Title: "Central",
            Text:
                "Cation the bond is seen from, as in the bond valence sum.");

        public static readonly ColumnHeaderInfo Neighbor = new(
            Title: "Neighbor",
            Text:
                "Anion of the coordination shell of the central cation.");

        public static readonly ColumnHeaderInfo Symmetry = new(
            Title: "Symmetry",
            Text:
                "The n_pqr code of the same bond in the bond distance table, when it is there.");

        public static readonly ColumnHeaderInfo Model = new(
            Title: "Model",
            Text:
                "Correction applied to this bond: Tls or IsotropicLibration inside a rigid group, Riding otherwise, None when a site has no displacement parameter.");

        public static readonly ColumnHeaderInfo Distance = new(
            Title: "d (Å)",
            Text:
                "Distance between the mean positions, without correction, with its esd.");

        public static readonly ColumnHeaderInfo Corrected = new(
            Title: "d corrected (Å)",
            Text:
                "Distance corrected for thermal motion by the model of this bond.");

        /// <summary>
        /// Example of the model spread: a corrected 1.628 Å and a riding 1.631 Å differ by 0.003 Å,
        /// which is the uncertainty this text assigns to a bond inside a group.
        /// </summary>
        public static readonly ColumnHeaderInfo Riding = new(
            Title: "d riding (Å)",
            Text:
                "Distance corrected by riding, for every bond: inside a rigid group the spread between this value and the corrected one is the model uncertainty.");

        /// <summary>
        /// The lighter atom rides, so in an Si–O bond O is the rider.
        /// </summary>
        public static readonly ColumnHeaderInfo Rider = new(
            Title: "Rider",
            Text:
                "Atom that rides on the other in the riding correction: the lighter one.");

        public static readonly ColumnHeaderInfo Differential = new(
            Title: "d differential (Å)",
            Text:
                "Distance corrected only for the thermal motion beyond that at 295 K, comparable with room temperature distances. Blank without the measurement temperature.");

        /// <summary>
        /// Only the displacement along the bond direction is compared. Mean square displacements of
        /// 0.0075 and 0.0090 Å² give Δ = 0.0015 Å², which is then tested against Tolerance.
        /// </summary>
        public static readonly ColumnHeaderInfo Hirshfeld = new(
            Title: "Hirshfeld Δ (Å²)",
            Text:
                "Difference between the mean square displacements of the two atoms along the bond. Two strongly bonded atoms should agree within the tolerance (Hirshfeld 1976). Blank without anisotropic parameters on both atoms.");

        /// <summary>
        /// Worked: an esd of the difference of 0.0002 gives 3 × 0.0002 = 0.0006, below the 0.001
        /// floor, so the tolerance is 0.001 and a Δ of 0.0015 fails. An esd of 0.0006 gives 0.0018,
        /// and the same Δ passes.
        /// </summary>
        public static readonly ColumnHeaderInfo Tolerance = new(
            Title: "Tolerance (Å²)",
            Text:
                "Tolerance of the Hirshfeld test: the larger of 0.001 square angstrom and three esd of the difference.");

        public static readonly ColumnHeaderInfo Note = new(
            Title: "Note",
            Text:
                "Remarks on the bond, such as a failed Hirshfeld test or a static part that behaves as correlated.");
    }

    /// <summary>
    /// The columns of the correlation tables of the main results: one row per pair of
    /// correlated parameters.
    /// </summary>
    public static class Correlations
    {
        public static readonly ColumnHeaderInfo Parameter1 = new(
            Title: "Parameter 1",
            Text:
                "Name of the first parameter of the pair, as it appears in the model.");

        public static readonly ColumnHeaderInfo Parameter2 = new(
            Title: "Parameter 2",
            Text:
                "Name of the second parameter of the pair.");

        public static readonly ColumnHeaderInfo Line1 = new(
            Title: "Line 1",
            Text:
                "Line of the model where the first parameter is defined.");

        public static readonly ColumnHeaderInfo Line2 = new(
            Title: "Line 2",
            Text:
                "Line of the model where the second parameter is defined.");

        /// <summary>
        /// Example: rho = 0.98 between a scale and an occupancy means a change in one is almost
        /// fully offset by the other. Values near 0 mean the two parameters are set independently.
        /// </summary>
        public static readonly ColumnHeaderInfo Rho = new(
            Title: "rho",
            Text:
                "Correlation coefficient of the pair, between -1 and +1. Near +/-1 the refinement cannot tell the two parameters apart: they trade off against each other, each esd is meaningless on its own, and the usual answer is to fix one of them or to refine them in separate steps.");
    }

    /// <summary>
    /// Columns of the list of parameters whose esd is larger than their value, the case that the
    /// Esd text describes.
    /// </summary>
    public static class UndeterminedParameters
    {
        public static readonly ColumnHeaderInfo Parameter = new(
            Title: "Parameter",
            Text:
                "Name of the parameter in the model.");

        public static readonly ColumnHeaderInfo Line = new(
            Title: "Line",
            Text:
                "Line of the model where the parameter is defined.");

        public static readonly ColumnHeaderInfo Value = new(
            Title: "Value",
            Text:
                "Value of the parameter at the end of the refinement.");

        /// <summary>
        /// Example: a value of 0.002 with an esd of 0.005 is listed, since 0.005 &gt; 0.002. A
        /// value of 0.2 with the same esd of 0.005 is not listed.
        /// </summary>
        public static readonly ColumnHeaderInfo Esd = new(
            Title: "esd",
            Text:
                "Estimated standard deviation of the parameter. It is listed here because it is larger than the value itself, which means the data does not determine the parameter: refining it adds a free number without adding information.");
    }

    /// <summary>
    /// The columns of the plausibility table of the general results.
    /// </summary>
    public static class Plausibility
    {
        /// <summary>
        /// The text names two levels, error and warning. PhaseSummary.Flag rolls them up per phase
        /// and shows an error as soon as any finding of the phase is an error.
        /// </summary>
        public static readonly ColumnHeaderInfo Severity = new(
            Title: "!",
            Text:
                "Severity of the finding, as an icon in its color: an error makes the result unusable as it is; a warning is worth checking before publishing.");

        public static readonly ColumnHeaderInfo Subject = new(
            Title: "Subject",
            Text:
                "What the finding is about: a phase, a site, an atom or a parameter. Blank when it is about the whole refinement.");

        public static readonly ColumnHeaderInfo Message = new(
            Title: "Finding",
            Text:
                "What was found, in one sentence.");

        public static readonly ColumnHeaderInfo Hint = new(
            Title: "What to do",
            Text:
                "The usual way out. It is a suggestion from the rule that fired, not a diagnosis of your structure.");

        /// <summary>
        /// Value is filled only when the rule has a threshold. Example: with a threshold of 3, a
        /// value of 4.2 is the number that crossed it and made the rule fire.
        /// </summary>
        public static readonly ColumnHeaderInfo Value = new(
            Title: "Value",
            Text:
                "The value that crossed the threshold of the rule, when the rule has one.");

        public static readonly ColumnHeaderInfo Threshold = new(
            Title: "Threshold",
            Text:
                "The threshold of the rule that fired.");
    }

    /// <summary>
    /// The columns of Compare models: the indicators of two refinements side by side.
    /// </summary>
    public static class CompareModels
    {
        public static readonly ColumnHeaderInfo Label = new(
            Title: "Indicator",
            Text:
                "What the row measures: a global indicator of the refinement, a structure residual of one phase, or the bond valence sum of one site.");

        public static readonly ColumnHeaderInfo First = new(
            Title: "Simpler model",
            Text:
                "Value in the model with fewer refined parameters.");

        public static readonly ColumnHeaderInfo Second = new(
            Title: "More parameters",
            Text:
                "Value in the model with more refined parameters.");

        /// <summary>
        /// Change is Second minus First, with sign: an indicator of 8.1 in the simpler model and
        /// 7.6 in the other gives −0.5.
        /// </summary>
        public static readonly ColumnHeaderInfo Note = new(
            Title: "Change",
            Text:
                "The second value minus the first, with sign. On the data identity row it says whether the two models were refined against the same data: if not, the test does not apply and neither does the comparison.");
    }

    /// <summary>
    /// The columns of the restraint table: one row per restraint line of the model, with the
    /// value it ended at, the target, the sigma and the contribution to chi squared.
    /// </summary>
    public static class Restraints
    {
        /// <summary>
        /// The flag fires when |Residual| exceeds 3. Using the Residual example, a residual of 2.5
        /// leaves it blank, while a value of 2.07 against the same target and sigma gives 3.5 and
        /// shows the icon.
        /// </summary>
        public static readonly ColumnHeaderInfo Flag = new(
            Title: "!",
            Text:
                "An error icon when the restraint ended more than 3 sigma from its target: the pattern and the restraint disagree.");

        public static readonly ColumnHeaderInfo Label = new(
            Title: "Label",
            Text:
                "Label of the restraint: the fourth value of Restraint, restraint_<line> when omitted, or bvs_<site> for a BondValenceRestraint; a BondValenceRestraintThermal adds (thermal, T K), with the Temperature of the Experimental.");

        public static readonly ColumnHeaderInfo Line = new(
            Title: "Line",
            Text:
                "Line number of the model where the restraint is written.");

        public static readonly ColumnHeaderInfo Value = new(
            Title: "Value",
            Text:
                "Value of the restrained expression at the end of the calculation.");

        public static readonly ColumnHeaderInfo Target = new(
            Title: "Target",
            Text:
                "Value the restraint pulls the expression towards.");

        public static readonly ColumnHeaderInfo Sigma = new(
            Title: "Sigma",
            Text:
                "Standard deviation of the restraint: the smaller, the stronger the pull.");

        /// <summary>
        /// Worked: a value of 2.05, a target of 2.00 and a sigma of 0.02 give (2.05 − 2.00) / 0.02
        /// = 2.5. A smaller sigma makes the same offset count for more sigmas.
        /// </summary>
        public static readonly ColumnHeaderInfo Residual = new(
            Title: "(V-T)/σ",
            Text:
                "Distance from the target in sigmas: (value - target) / sigma.");

        /// <summary>
        /// Continuing the Residual example, a RestraintWeight of 1 gives 1 × 2.5² = 6.25 added to
        /// the total χ².
        /// </summary>
        public static readonly ColumnHeaderInfo Contribution = new(
            Title: "Contribution",
            Text:
                "Share of this restraint in the total χ²: RestraintWeight × residual².");
    }

    /// <summary>
    /// The columns of the table of the phases, with the Experimental column for the per phase
    /// table of the multi experimental results.
    /// </summary>
    public static class PhaseSummary
    {
        public static readonly ColumnHeaderInfo Flag = new(
            Title: "!",
            Text:
                "Plausibility findings of the phase, as an icon: error when at least one is an error, warning when they are only warnings. The phase node lists them.");

        public static readonly ColumnHeaderInfo Experimental = new(
            Title: "Experimental",
            Text:
                "Experimental data set the phase belongs to.");

        public static readonly ColumnHeaderInfo Phase = new(
            Title: "Phase",
            Text:
                "Label of the phase in the model.");

        /// <summary>
        /// Example: 45.2(3)[6] is 45.2 percent with an esd of 0.3 and a corrected esd of 0.6.
        /// Without the robust covariance the square brackets are absent.
        /// </summary>
        public static readonly ColumnHeaderInfo Amount = new(
            Title: "Amount (%)",
            Text:
                "Relative amount of the phase, with the esd reported by the refinement. When the run has the robust covariance the corrected esd follows in square brackets, value(esd)[corrected esd]: the esd from the robust (Newey-West HAC) covariance, which allows for the serial correlation of the residual.");

        /// <summary>
        /// R-Bragg compares the partitioned Iobs with Icalc over the reflections of the phase, so
        /// it inherits the partition bias noted for Reflections.IObs.
        /// </summary>
        public static readonly ColumnHeaderInfo RBragg = new(
            Title: "R-Bragg",
            Text:
                "Bragg R factor of the phase, from the Rietveld partition of the observed intensities.");

        public static readonly ColumnHeaderInfo RF = new(
            Title: "R-F",
            Text:
                "Structure factor R factor of the phase, from the same partition as R-Bragg.");

        /// <summary>
        /// In the usual definition GII is the root mean square of V − |nox| over the sites.
        /// Deviations of 0.04 and −0.10 give sqrt((0.0016 + 0.0100) / 2) ≈ 0.076.
        /// </summary>
        public static readonly ColumnHeaderInfo Gii = new(
            Title: "GII",
            Text:
                "Global instability index of the phase, from the bond valence sums of its sites.");

        public static readonly ColumnHeaderInfo GiiCorrected = new(
            Title: "GII corrected",
            Text:
                "Global instability index from the bond valence sums with the distances corrected for thermal motion. It reads high for the same reason the corrected sums do.");

        /// <summary>
        /// A single value such as 250 means an isotropic model. A range such as 180 to 320 is the
        /// min and max over the Microstructure rows of an anisotropic model.
        /// </summary>
        public static readonly ColumnHeaderInfo Size = new(
            Title: "Size",
            Text:
                "Crystallite size over the reflections of the phase. A single value is an isotropic model; min to max is an anisotropic one.");

        public static readonly ColumnHeaderInfo Strain = new(
            Title: "Strain",
            Text:
                "Microstrain over the reflections of the phase. A single value is an isotropic model; min to max is an anisotropic one.");

        public static readonly ColumnHeaderInfo A = new(
            Title: "a (Å)",
            Text:
                "Lattice parameter a.");

        public static readonly ColumnHeaderInfo B = new(
            Title: "b (Å)",
            Text:
                "Lattice parameter b.");

        public static readonly ColumnHeaderInfo C = new(
            Title: "c (Å)",
            Text:
                "Lattice parameter c.");

        public static readonly ColumnHeaderInfo Alpha = new(
            Title: "α (°)",
            Text:
                "Lattice angle alpha.");

        public static readonly ColumnHeaderInfo Beta = new(
            Title: "β (°)",
            Text:
                "Lattice angle beta.");

        public static readonly ColumnHeaderInfo Gamma = new(
            Title: "γ (°)",
            Text:
                "Lattice angle gamma.");

        /// <summary>
        /// For a cubic cell V = a³, so a = 5.431 Å gives V ≈ 160.2 Å³.
        /// </summary>
        public static readonly ColumnHeaderInfo Volume = new(
            Title: "V (Å³)",
            Text:
                "Volume of the unit cell.");
    }

    /// <summary>
    /// The columns of the Variables tree of the General results, one row per variable of the
    /// model that the refinement solved.
    /// </summary>
    public static class Variables
    {
        public static readonly ColumnHeaderInfo Identifier = new(
            Title: "Identifier",
            Text:
                "Name of the variable in the model. An implicit (unnamed) parameter appears as <object> parameter [n], where <object> is the first word of its line (Cell, Chebyshev, Zero...) and n is the position of the number in that line.");

        public static readonly ColumnHeaderInfo Value = new(
            Title: "Value",
            Text:
                "Value of the variable after the calculation. A refined variable shows its estimated standard deviation in parentheses.");

        public static readonly ColumnHeaderInfo Line = new(
            Title: "Line",
            Text:
                "Line number of the model where the variable is defined.");

        public static readonly ColumnHeaderInfo Equation = new(
            Title: "Equation",
            Text:
                "Expression that defines the variable when it depends on other variables. Blank for a plain number.");

        public static readonly ColumnHeaderInfo Fitted = new(
            Title: "Fitted",
            Text:
                "Checked when the variable was refined as a free parameter in this calculation, unchecked when it was kept fixed.");
    }

    /// <summary>
    /// The columns of the Files tree and of the results folder selector.
    /// </summary>
    public static class Files
    {
        public static readonly ColumnHeaderInfo Icon = new(
            Title: "",
            Text:
                "File type: model, diffraction data, image, CIF, text or XML.");

        public static readonly ColumnHeaderInfo Name = new(
            Title: "Name",
            Text: "File name without the extension.");

        /// <summary>
        /// An edit in this column is a rename on disk, not only a change to what the table shows.
        /// </summary>
        public static readonly ColumnHeaderInfo Extension = new(
            Title: "Extension",
            Text:
                "File extension. Editable: changing it renames the file on disk.");

        /// <summary>
        /// With 1 kB = 1000 bytes and one decimal, 1536 bytes shows as 1.5 and 2049 bytes as 2.0.
        /// </summary>
        public static readonly ColumnHeaderInfo Size = new(
            Title: "Size (kB)",
            Text:
                "File size in kilobytes, where 1 kB is 1000 bytes, with one decimal.");

        public static readonly ColumnHeaderInfo Date = new(
            Title: "Date",
            Text:
                "Creation date and time of the file on disk, not the last modification.");
    }

    /// <summary>
    /// The columns of the COD search results table.
    /// </summary>
    public static class Cod
    {
        /// <summary>
        /// SearchMatch.Entry shows this same ID for COD matches, and MyCrystals.Code holds it for
        /// crystals imported from COD.
        /// </summary>
        public static readonly ColumnHeaderInfo CodId = new(
            Title: "COD ID",
            Text:
                "Crystallography Open Database entry number, seven digits.");

        public static readonly ColumnHeaderInfo Formula = new(
            Title: "Formula",
            Text:
                "Chemical sum formula of the entry, elements in electronegativity order.");

        public static readonly ColumnHeaderInfo Name = new(
            Title: "Name",
            Text:
                "Name of the compound: mineral name, else common name, else chemical name, whichever the entry provides.");

        public static readonly ColumnHeaderInfo SpaceGroup = new(
            Title: "Space group",
            Text:
                "Space group in Hermann Mauguin notation, as written in the CIF.");

        /// <summary>
        /// Both parts come from the symbol: the first letter gives the centering, as F in Fm-3m,
        /// and the symmetry part gives the crystal system, cubic for Fm-3m.
        /// </summary>
        public static readonly ColumnHeaderInfo Lattice = new(
            Title: "Lattice",
            Text:
                "Lattice type, crystal system and centering, derived from the space group symbol.");

        public static readonly ColumnHeaderInfo A = new(
            Title: "a (Å)",
            Text:
                "Unit cell edge a, in angstrom.");

        public static readonly ColumnHeaderInfo B = new(
            Title: "b (Å)",
            Text:
                "Unit cell edge b, in angstrom.");

        public static readonly ColumnHeaderInfo C = new(
            Title: "c (Å)",
            Text:
                "Unit cell edge c, in angstrom.");

        /// <summary>
        /// Alpha lies opposite edge a, between b and c. A cubic or orthorhombic cell shows 90 for
        /// all three angles.
        /// </summary>
        public static readonly ColumnHeaderInfo Alpha = new(
            Title: "α",
            Text:
                "Unit cell angle alpha, between the edges b and c, in degrees.");

        public static readonly ColumnHeaderInfo Beta = new(
            Title: "β",
            Text:
                "Unit cell angle beta, between the edges a and c, in degrees.");

        public static readonly ColumnHeaderInfo Gamma = new(
            Title: "γ",
            Text:
                "Unit cell angle gamma, between the edges a and b, in degrees.");

        /// <summary>
        /// V = abc × sqrt(1 − cos²α − cos²β − cos²γ + 2 cosα cosβ cosγ), which reduces to abc when
        /// all three angles are 90 degrees.
        /// </summary>
        public static readonly ColumnHeaderInfo Volume = new(
            Title: "Vol (Å³)",
            Text:
                "Unit cell volume, in cubic angstrom.");

        public static readonly ColumnHeaderInfo Year = new(
            Title: "Year",
            Text:
                "Year of the publication that reported the structure.");

        public static readonly ColumnHeaderInfo Journal = new(
            Title: "Journal",
            Text:
                "Journal of the publication that reported the structure.");
    }

    /// <summary>
    /// The columns of the My Crystals table of the Crystal Viewer.
    /// </summary>
    public static class MyCrystals
    {
        /// <summary>
        /// This local ID is distinct from Code, which is the identifier used by the source
        /// database. SearchMatch.Entry shows this ID for My Crystals matches.
        /// </summary>
        public static readonly ColumnHeaderInfo Id = new(
            Title: "ID",
            Text:
                "Internal identifier of the crystal in your local My Crystals database.");

        public static readonly ColumnHeaderInfo Database = new(
            Title: "Database",
            Text:
                "Source database the crystal was imported from, for example COD. Blank when the crystal was created by hand.");

        public static readonly ColumnHeaderInfo Code = new(
            Title: "Code",
            Text:
                "Identifier of the entry in the source database, for example the COD ID. Blank when the crystal was created by hand.");

        public static readonly ColumnHeaderInfo Name = new(
            Title: "Name",
            Text:
                "Mineral name when known, otherwise the chemical name.");

        public static readonly ColumnHeaderInfo Composition = new(
            Title: "Composition",
            Text:
                "Chemical formula, elements in electronegativity order.");

        public static readonly ColumnHeaderInfo Lattice = new(
            Title: "Lattice",
            Text:
                "Lattice type, crystal system and centering, of the unit cell.");

        public static readonly ColumnHeaderInfo SpaceGroup = new(
            Title: "Space group",
            Text:
                "Space group in Hermann Mauguin notation.");
    }

    /// <summary>
    /// The columns of the Atoms table of the Crystal Viewer: the asymmetric unit of the crystal.
    /// </summary>
    public static class MyCrystalAtoms
    {
        public static readonly ColumnHeaderInfo Atom = new(
            Title: "Atom",
            Text:
                "Element or ion symbol of the atom, which selects the scattering factor.");

        public static readonly ColumnHeaderInfo Label = new(
            Title: "Label",
            Text:
                "Label of the atom, unique within the crystal.");

        /// <summary>
        /// Choosing a letter moves the atom to that special position, so X, Y and Z can change with
        /// it, since a special position fixes some of the coordinates.
        /// </summary>
        public static readonly ColumnHeaderInfo Wyckoff = new(
            Title: "Wyck",
            Text:
                "Wyckoff letter of the site. Editable: changing it moves the atom to that special position.");

        public static readonly ColumnHeaderInfo Multiplicity = new(
            Title: "Mult",
            Text:
                "Site multiplicity: number of equivalent positions in the unit cell.");

        public static readonly ColumnHeaderInfo Symmetry = new(
            Title: "Symm",
            Text:
                "Point symmetry of the site in the space group.");

        public static readonly ColumnHeaderInfo X = new(
            Title: "X",
            Text:
                "Fractional coordinate x along a, in units of the cell edge, from 0 to 1.");

        public static readonly ColumnHeaderInfo Y = new(
            Title: "Y",
            Text:
                "Fractional coordinate y along b, in units of the cell edge, from 0 to 1.");

        public static readonly ColumnHeaderInfo Z = new(
            Title: "Z",
            Text:
                "Fractional coordinate z along c, in units of the cell edge, from 0 to 1.");

        public static readonly ColumnHeaderInfo Occupation = new(
            Title: "Occ",
            Text:
                "Site occupancy factor, where 1 means fully occupied.");

        public static readonly ColumnHeaderInfo Uiso = new(
            Title: "Uiso",
            Text:
                "Isotropic atomic displacement parameter Uiso, in angstrom squared.");

        /// <summary>
        /// For an orthogonal cell the equivalent isotropic value is the mean of U11, U22 and U33:
        /// values of 0.010, 0.012 and 0.014 give 0.012 Å².
        /// </summary>
        public static readonly ColumnHeaderInfo U11 = new(
            Title: "U11",
            Text:
                "Anisotropic displacement parameter U11, the component of the Uij tensor along a, in angstrom squared. Blank for an isotropic atom.");

        public static readonly ColumnHeaderInfo U22 = new(
            Title: "U22",
            Text:
                "Anisotropic displacement parameter U22, the component of the Uij tensor along b, in angstrom squared. Blank for an isotropic atom.");

        public static readonly ColumnHeaderInfo U33 = new(
            Title: "U33",
            Text:
                "Anisotropic displacement parameter U33, the component of the Uij tensor along c, in angstrom squared. Blank for an isotropic atom.");

        public static readonly ColumnHeaderInfo U12 = new(
            Title: "U12",
            Text:
                "Anisotropic displacement parameter U12, the off diagonal component of the Uij tensor in the ab plane, in angstrom squared. Blank for an isotropic atom.");

        public static readonly ColumnHeaderInfo U13 = new(
            Title: "U13",
            Text:
                "Anisotropic displacement parameter U13, the off diagonal component of the Uij tensor in the ac plane, in angstrom squared. Blank for an isotropic atom.");

        public static readonly ColumnHeaderInfo U23 = new(
            Title: "U23",
            Text:
                "Anisotropic displacement parameter U23, the off diagonal component of the Uij tensor in the bc plane, in angstrom squared. Blank for an isotropic atom.");
    }

    /// <summary>
    /// The columns of the Calculated Reflections table of the Crystal Viewer: the reflections of
    /// the structure factor list, before any instrument effect.
    /// </summary>
    public static class MyCrystalReflections
    {
        public static readonly ColumnHeaderInfo H = new(
            Title: "h",
            Text: "Miller index h of the reflection.");

        public static readonly ColumnHeaderInfo K = new(
            Title: "k",
            Text: "Miller index k of the reflection.");

        public static readonly ColumnHeaderInfo L = new(
            Title: "l",
            Text: "Miller index l of the reflection.");

        public static readonly ColumnHeaderInfo D = new(
            Title: "d",
            Text:
                "Interplanar spacing d of the reflection, in angstrom.");

        /// <summary>
        /// Example of the scaling: structure factors squared of 900 and 450 on an absolute scale
        /// show 1 and 0.5 here.
        /// </summary>
        public static readonly ColumnHeaderInfo F2 = new(
            Title: "|F|^2",
            Text:
                "Squared structure factor relative to the strongest reflection of the crystal, where 1 is the strongest. Structure only: no Lorentz polarization, multiplicity or absorption is applied.");
    }

    /// <summary>
    /// The columns of the Phase Search matches: the searched database, the entry, the description
    /// and the two numbers that rank a match, the figure of merit and its coverage term.
    /// </summary>
    public static class SearchMatch
    {
        public static readonly ColumnHeaderInfo Database = new(
            Title: "Database",
            Text:
                "Database the phase comes from: COD or My Crystals.");

        public static readonly ColumnHeaderInfo Entry = new(
            Title: "Entry",
            Text:
                "Identifier of the phase in its own database: the COD ID, or the My Crystals ID.");

        public static readonly ColumnHeaderInfo Name = new(
            Title: "Name",
            Text:
                "Name of the phase, mineral, common or chemical, as stored in the database.");

        public static readonly ColumnHeaderInfo Formula = new(
            Title: "Formula",
            Text: "Chemical formula of the phase.");

        public static readonly ColumnHeaderInfo SpaceGroup = new(
            Title: "Space group",
            Text:
                "Space group of the phase in Hermann Mauguin notation.");

        /// <summary>
        /// Because the five factors multiply, one weak factor drags the whole figure down: 0.9 ×
        /// 0.9 × 0.9 × 0.9 × 0.5 ≈ 0.33, and any factor of 0 makes the FoM 0.
        /// </summary>
        public static readonly ColumnHeaderInfo FigureOfMerit = new(
            Title: "FoM",
            Text:
                "Figure of merit of the match against the detected peaks, dimensionless, where higher is better. It multiplies five factors: coverage, peak position quality, intensity quality, how much of the measured intensity the phase explains, and a penalty for strong lines of the phase that were not observed. For a chosen phase it is the value it had as a candidate.");

        /// <summary>
        /// Coverage is one of the five factors of FigureOfMerit. A phase whose observed peaks
        /// explain 80 percent of its line intensity has Cov. 0.8, and that 0.8 multiplies into FoM.
        /// </summary>
        public static readonly ColumnHeaderInfo Coverage = new(
            Title: "Cov.",
            Text:
                "Coverage: the fraction, from 0 to 1, of the line intensity of the phase that is explained by peaks actually observed in the measured pattern.");
    }
}

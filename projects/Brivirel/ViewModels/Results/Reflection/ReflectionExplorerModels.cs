using Pelrenia.CIF;
using ReactiveUI;
using Pelrenia.Results;
using Viewer3D;

namespace Brivirel.ViewModels.Results.Reflection
{
    /// <summary>A page of the reflection explorer tab, complete with its title.</summary>
    public abstract class ReflectionExplorerPage
    {
        /// <param name="explorer">Explorer whose shared state the page uses.</param>
        /// <param name="title">The page title.</param>
        protected ReflectionExplorerPage(ReflectionExplorerViewModel explorer, string title)
        {
            // Neither value is checked for null here, and both are read-only once set.
            Explorer = explorer;
            Title = title;
        }

        /// <summary>
        /// Every page shares this explorer instead of keeping its own state, so a change a page
        /// makes to it is seen by the other pages.
        /// </summary>
        public ReflectionExplorerViewModel Explorer { get; }
        public string Title { get; }
    }

    /// <summary>Page I: pick a reflection, view the planes it belongs to.</summary>
    public sealed class ReflectionPlanesPage : ReflectionExplorerPage
    {
        /// <summary>
        /// The title is a fixed literal that each subclass passes to the base. Renaming a page
        /// means editing the string here.
        /// </summary>
        public ReflectionPlanesPage(ReflectionExplorerViewModel explorer) : base(explorer, "Planes")
        {
        }
    }

    /// <summary>Page II: vectors, phase angles and the Argand diagram.</summary>
    public sealed class ReflectionStructureFactorPage : ReflectionExplorerPage
    {
        /// <summary>
        /// This follows the same pattern as the planes page: the only state is the shared explorer
        /// and the fixed title.
        /// </summary>
        public ReflectionStructureFactorPage(ReflectionExplorerViewModel explorer) : base(explorer, "Structure factor")
        {
        }
    }

    /// <summary>Page III: pick two planes, watch the plane angle react.</summary>
    public sealed class ReflectionReciprocalSpacePage : ReflectionExplorerPage
    {
        public ReflectionReciprocalSpacePage(ReflectionExplorerViewModel explorer) : base(explorer, "Reciprocal space")
        {
        }
    }

    /// <summary>Page IV: drag the two-theta fit, re-read y and the orders of diffraction.</summary>
    public sealed class ReflectionBraggLawPage : ReflectionExplorerPage
    {
        /// <summary>
        /// The Bragg's-law page's spread-width estimate relies on USystematic from the explorer
        /// input. When that value is null, no U is known for the pattern.
        /// </summary>
        public ReflectionBraggLawPage(ReflectionExplorerViewModel explorer) : base(explorer, "Bragg's law")
        {
        }
    }

    /// <summary>One tick of a selector — a reflection the user can pick.</summary>
    public sealed record ReflectionChoice(
        string PhaseLabel,
        int H, int K, int L,
        double? D = null,
        double? TwoThetaFit = null,
        double? FAbs = null,
        double? IRelative = null,
        string Origin = "the fit"
        )
    {
        /// <summary>What the comboboxes show; FIT reflections carry d, peak-searched ones do not.</summary>
        public string Text => D is { } d
            ? string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1} {2} {3}), d = {4:F4} Å", PhaseLabel, H, K, L, d)
            : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1} {2} {3})", PhaseLabel, H, K, L);
        
        /// <summary>A description of the reflection's origin.</summary>
        public string FitText => string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "From {0}: 2θ = {1}, relative intensity {2}.",
            Origin,
            TwoThetaFit is { } twoTheta ? twoTheta.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + "°" : "–",
            IRelative is { } iRel ? iRel.ToString("F1", System.Globalization.CultureInfo.InvariantCulture) : "–");
    }

    /// <summary>
    /// Everything the reflection explorer tab starts with: the results, the wavelength, the
    /// reflections to offer, which of them is selected and, if known, U = FWHM² of the pattern —
    /// which Pelrenia does not store but which builds the Bragg's-law page's spread-width estimate.
    /// </summary>
    /// <param name="Choices">The reflections to offer, in order.</param>
    /// <param name="SelectedIndex">The index into <paramref name="Choices"/> of the reflection open first.</param>
    /// <param name="USystematic">The pattern's U, or <c>null</c> if unknown.</param>
    /// <param name="InitialBlock">Which block is opened at start.</param>
    public sealed record ReflectionExplorerInput(
        ResultsCell Cell,
        double Lambda,
        System.Collections.Generic.IReadOnlyList<ReflectionChoice> Choices,
        int SelectedIndex,
        double? USystematic = null,
        int InitialBlock = 1);

    /// <summary>
    /// One plane of the stack of the plane at order 1, for the planes page's table.
    /// <c>IsShown</c> is the visibility checkmark the page lets the user flip.
    /// </summary>
    public sealed partial class PlaneMemberOption : ReactiveObject
    {
        /// <summary>
        /// The constructor is internal, so rows can only be made inside this assembly. The colour
        /// is fixed when the row is built; to recolour a plane, build a new row.
        /// </summary>
        internal PlaneMemberOption(PlaneSet set, Rgba color)
        {
            Set = set;
            Color = color;
        }

        /// <summary>
        /// H, K and L read through to this set on every access rather than being copied, so the row
        /// always shows the indices of the set it was built with.
        /// </summary>
        internal PlaneSet Set { get; }
        public int H => Set.H;
        public int K => Set.K;
        public int L => Set.L;

        /// <summary>
        /// Invariant culture keeps the label the same in every locale. For example, H = 1, K = −1,
        /// L = 0 prints as "(1 -1 0)".
        /// </summary>
        public string Label => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0} {1} {2})", H, K, L);

        public Rgba Color { get; }

        /// <summary>
        /// Rows start visible. The source generator turns this field into an IsShown property that
        /// raises change notifications, so a view bound to it redraws when the checkmark flips.
        /// </summary>
        [ReactiveUI.SourceGenerators.Reactive]
        private bool isShown = true;
    }

    /// <summary>
    /// One site's share of the reflection's structure factor, for the Argand diagram's side list:
    /// F_x = N_x exp(iκ) e^{−B'/d²}, with κ = 2π(H x + K y + L z).
    /// <c>Re</c> and <c>Im</c> are the two legs <c>N e^{−B'/d²} cos κ</c> and
    /// <c>N e^{−B'/d²} sin κ</c>; <c>PlaneFraction</c> is the site's height along the reflection
    /// plane, the fraction the dot and marker sit at along the row.
    /// </summary>
    public sealed record ArgandTerm(
        string Label,
        string Element,
        double Re,
        double Im,
        double PlaneFraction,
        Rgba Color)
    {
        /// <summary>The label beside the diagram: site (element): Re  Im, plane fraction.</summary>
        public string Text =>
            string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1}): {2:F2} {3} {4:F2}i, {5:F3} d from the plane",
                Label, Element, Shown(Re), Shown(Im) < 0 ? "-" : "+", System.Math.Abs(Shown(Im)), System.Math.Abs(PlaneFraction));

        /// <summary>
        /// The value rounded to two decimals, with the sign noise taken off a rounded zero,
        /// so that it prints as "0.00" rather than "-0.00".
        /// </summary>
        private static double Shown(double v) => System.Math.Round(v, 2) + 0.0;
    }
}

/*
 * Presents one phase's results to the view. Pass-through properties return defaults when no result
 * is set, and the text properties format values with units or corrected uncertainties. The result
 * hooks rebuild the findings, Profiles and POrientation lists and forward the analysis and result
 * to the cell and composition child view models. The two Has flags are pushed through subjects
 * onto the main-thread scheduler after each rebuild.
 */
using BaseLibrary.Numbers;
using DynamicData;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Analysis;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brivirel.ViewModels.Results;

public partial class ResultsPhaseGeneralViewModel : ResultsViewModelBase<ResultsPhase>
{
    public string Label
    {
        get
        {
            if (Results is { })
                return Results.Label;
            return string.Empty;
        }
    }

    /// <summary>
    /// The getters here share one pattern: a null Results yields an empty string, zero or a default
    /// NumberESD.
    /// </summary>
    public NumberESD Percentage
    {
        get
        {
            if (Results is { })
                return Results.Percentage;
            return new();
        }
    }

    public int Z
    {
        get
        {
            if (Results is { })
                return Results.Z;
            return default;
        }
    }

    public NumberESD Scale
    {
        get
        {
            if (Results is { })
                return Results.Scale;
            return new();
        }
    }

    public string Composition
    {
        get
        {
            if (Results is { })
                return Results.Composition;
            return string.Empty;
        }
    }

    public NumberESD MassAttenuationCoefficient
    {
        get
        {
            if (Results is { })
                return Results.MassAttenuationCoefficient;
            return new();
        }
    }

    public NumberESD PeaksArea
    {
        get
        {
            if (Results is { })
                return Results.PeaksArea;
            return new();
        }
    }

    /// <summary>
    /// Each text combines the value and its uncertainty through Formatting, then appends the unit.
    /// </summary>
    public string PercentageText=> Formatting.WithUnit(Formatting.ValueEsd(Percentage), "%");
    public string RietveldRelativeAmountText=> Formatting.WithUnit(Formatting.ValueEsd(RietveldRelativeAmount), "%");
    public string MassAttenuationCoefficientText=> Formatting.WithUnit(Formatting.ValueEsd(MassAttenuationCoefficient), "cm²/g");

    // "Relative Amount" when there is no Rietveld value; "Amount" when the pattern was refined.
    public string AmountLabel => HasRietveldRelativeAmount ? "Amount" : "Relative Amount";
    public string AmountCorrectedLabel => AmountLabel + " (corrected esd)";

    public bool IsInternalStandard => Results?.IsInternalStandard ?? false;

    public string InternalStandardText
    {
        get
        {
            if (!IsInternalStandard)
                return string.Empty;
            // Results is non-null here because IsInternalStandard is false without it; each number
            // goes through ResultsNumberText.Finite.
            return ResultsNumberText.Finite(Results.InternalStandardWeightPercent, "G") + " wt% added, crystallinity " +
                ResultsNumberText.Finite(Results.InternalStandardCrystallinity, "G");
        }
    }

    public NumberESD RietveldRelativeAmount
    {
        get
        {
            if (Results is { })
                return Results.RietveldRelativeAmount;
            return new();
        }
    }

    /// <summary>
    /// True only when a result exists and its RietveldRelativeAmount has a value; this also
    /// switches AmountLabel.
    /// </summary>
    public bool HasRietveldRelativeAmount => Results?.RietveldRelativeAmount.HasValue ?? false;
    /// <summary>
    /// Profiles and POrientation are plain lists with no change notification of their own; the flag
    /// pushed after each rebuild is the signal the view can observe.
    /// </summary>
    public List<ResultsObjectsGeneralViewModel> Profiles { get; } = [];
    private readonly Subject<bool> changeHasProfiles = new();
    /// <summary>
    /// Starts as a default helper holding false; the constructor replaces it through ToProperty.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> hasProfiles = ObservableAsPropertyHelper<bool>.Default();
    public bool HasProfiles => hasProfiles.Value;
    public List<ResultsObjectsGeneralViewModel> POrientation { get; } = [];
    private readonly Subject<bool> changeHasPOrientation = new();
    private readonly ObservableAsPropertyHelper<bool> hasPOrientation = ObservableAsPropertyHelper<bool>.Default();
    public bool HasPOrientation => hasPOrientation.Value;
    [Reactive] public partial ResultsCellViewModel CellVM { get; set; } = new();
    [Reactive] public partial ResultsCompositionDistributionViewModel CompositionVM { get; set; } = new();
    public bool HasCompositionDistribution => Results?.CompositionDistribution is { };

    /// <summary>
    /// A missing result becomes NaN, which Formatting.RFactor receives as it is and which makes
    /// HasRBragg report false.
    /// </summary>
    public string RBraggText => Formatting.RFactor(Results?.RBragg ?? double.NaN);

    public string RFText => Formatting.RFactor(Results?.RF ?? double.NaN);
    public int ReflectionsInRBragg => Results?.ReflectionsInRBragg ?? 0;
    public bool HasRBragg => double.IsFinite(Results?.RBragg ?? double.NaN);
    public string RBraggNote => Results?.RBraggNote ?? string.Empty;
    /// <summary>
    /// Empty unless the value, its corrected uncertainty and the analysis's correction flag are all
    /// present.
    /// </summary>
    public string PercentageCorrectedText => WithCorrectedEsd(Results?.Percentage, "F2");
    public string ScaleCorrectedText => WithCorrectedEsd(Results?.Scale, "G4");

    public bool HasEsdCorrection => Analysis?.HasEsdCorrection ?? false;

    public string CorrectedEsdMethod
    {
        get
        {
            if (!HasEsdCorrection)
                return string.Empty;
            // Analysis is non-null here, since HasEsdCorrection is false when it is null.
            return Analysis.RobustEsdMethod;
        }
    }

    public ObservableCollection<PlausibilityItem> Findings { get; } = [];

    public bool HasFindings => Findings.Count > 0;

    public IndicatorHelpEntry HelpRBragg => IndicatorHelp.RBragg;
    public IndicatorHelpEntry HelpRF => IndicatorHelp.RF;
    public IndicatorHelpEntry HelpCorrectedEsd => IndicatorHelp.CorrectedEsd;

    private string WithCorrectedEsd(NumberESD? number, string format)
    {
        // Four guards each return empty: no number, no value, no corrected esd, or an analysis
        // that is missing or has no correction.
        if (number is not { } value || !value.HasValue || !ResultsNumberText.HasCorrectedEsd(value) || !(Analysis?.HasEsdCorrection ?? false))
            return string.Empty;
        return ResultsNumberText.WithEsd(value.Value, value.ESDCorrected, format);
    }

    public ResultsPhaseGeneralViewModel()
    {
        // ObserveOn moves each pushed flag to the main thread before the property changes, so code
        // reading it right after ChangedResults may still see the old value.
        changeHasProfiles.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(HasProfiles), out hasProfiles);
        changeHasPOrientation.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(HasPOrientation), out hasPOrientation);
    }

    protected override void BeforeSetResult() { }

    /// <summary>
    /// Only the composition view model takes the theme.
    /// </summary>
    internal override void ChangeTheme(bool isDark) => CompositionVM.ChangeTheme(isDark);

    protected override void AfterSetResult()
    {
        // Each child gets the analysis before its results. CellVM also receives the findings
        // filtered to this phase's label, using an empty label when there is no result.
        CellVM.SetAnalysis(Analysis);
        CellVM.SetPhaseFindings(Results?.Label, Analysis?.ForPhase(Results?.Label ?? string.Empty));
        CellVM.SetResults(Results?.Cell);
        CompositionVM.SetAnalysis(Analysis);
        CompositionVM.SetPhaseLabel(Results?.Label);
        CompositionVM.SetResults(Results?.CompositionDistribution);
    }

    /// <summary>
    /// A null result clears every list and pushes the flag properties false.
    /// </summary>
    protected override void ChangedResults()
    {
        if (Results is null)
        {
            ClearAll();
            return;
        }

        // Findings are rebuilt from the analysis for this phase's label; with no analysis the list
        // stays empty.
        Findings.Clear();
        foreach (var finding in Analysis?.ForPhase(Results.Label ?? string.Empty) ?? [])
            Findings.Add(PlausibilityItem.From(finding));

        // The helper clears and refills the list, but leaves it as it was when ProfilesObjects is
        // null; the flag is then computed from that list.
        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(Profiles, Results.ProfilesObjects, null, null, null, true, false);
        changeHasProfiles.OnNext(Profiles.Count > 0);
        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(POrientation, Results.POrientation, null, null, null, true, false);
        changeHasPOrientation.OnNext(POrientation.Count > 0);
    }

    /// <summary>
    /// Clearing and a null result both end in ClearAll.
    /// </summary>
    protected override void ClearResults() => ClearAll();

    private void ClearAll()
    {
        Findings.Clear();
        Profiles.Clear();
        changeHasProfiles.OnNext(false);
        POrientation.Clear();
        changeHasPOrientation.OnNext(false);
    }
}

/*
 * Presents one set of experimental results. Value properties fall back to empty numbers or text
 * while no results are loaded. The ChangedResults override rebuilds the radiation, profile and ASF
 * user lists and pushes each list's emptiness through a subject. Each subject is observed on the
 * main thread into a read-only flag. The same override computes crystallinity, refills the
 * temperature field and rebuilds both pie charts; null results clear everything instead. The
 * temperature command parses the field and hands the kelvin value to a delegate the owner assigns.
 * The chart save path is pushed again after a result is set, after the pool is set and when the
 * run state changes.
 */
using System.Globalization;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.Numbers;
using LiveChartsCore.Measure;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using Brivirel.Business.Reporting;
using Brivirel.Business.Results;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Chart;
using Brivirel.ViewModels.LiveCharts;
using Brivirel.ViewModels.Works;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.Basic;
using Pelrenia.Results;
using Pelrenia.Objects.Atoms;
using Pelrenia.Workspace;
using Pelrenia.Results.Text;
using Pelrenia.Runs;
using Brivirel.Models.Results;
using SkiaSharp;
using Unit = ReactiveUI.Primitives.RxVoid;

namespace Brivirel.ViewModels.Results;

public partial class ResultsExperimentalViewModel : ResultsDataViewModelBase<ResultsExperimental>
{
    /// <summary>
    /// Filled once by the static constructor from the RGB triples in BrivirelStatic; index i here
    /// matches index i of the source table.
    /// </summary>
    protected static SKColor[] ColorsLight;
    protected static SKColor[] ColorsDark;

    /// <summary>
    /// Each change subject feeds its ObservableAsPropertyHelper through ToProperty; Default() makes
    /// the flag read false until the first push from ChangedResults or ClearAll.
    /// </summary>
    private Subject<bool> changeHasRadiations;
    private ObservableAsPropertyHelper<bool> hasRadiations = ObservableAsPropertyHelper<bool>.Default();
    public bool HasRadiations => hasRadiations.Value;
    public ObservableCollection<ResultsObjectsGeneralViewModel> Radiations { get; }

    private Subject<bool> changeHasProfiles;
    private ObservableAsPropertyHelper<bool> hasProfiles = ObservableAsPropertyHelper<bool>.Default();
    public bool HasProfiles => hasProfiles.Value;
    public ObservableCollection<ResultsObjectsGeneralViewModel> Profiles { get; }

    private Subject<bool> changeHasASFUser;
    private ObservableAsPropertyHelper<bool> hasASFUser = ObservableAsPropertyHelper<bool>.Default();
    public bool HasASFUser => hasASFUser.Value;
    public ObservableCollection<ResultsObjectsGeneralViewModel> ASFUser { get; }


    /// <summary>
    /// An empty NumberESD stands in when there are no results, so bindings and the text properties
    /// below never dereference null.
    /// </summary>
    public NumberESD TheoreticalMassAttenuation { 
        get
        {
            if(Results is not null)
            {
                return Results!.TheoreticalMassAttenuation;
            }

            return new NumberESD();
        }
    }

    public NumberESD TheoreticalDensity
    {
        get
        {
            if (Results is not null)
            {
                return Results!.TheoreticalDensity;
            }

            return new NumberESD();
        }
    }

    public NumberESD PeaksArea
    {
        get
        {
            if (Results is not null)
            {
                return Results!.CrystallineArea;
            }

            return new NumberESD();
        }
    }
    public NumberESD BackgroundArea
    {
        get
        {
            if (Results is not null)
            {
                return Results!.BackgroundArea;
            }

            return new NumberESD();
        }
    }
    public NumberESD NonCrystallineAmount
    {
        get
        {
            if (Results is not null)
            {
                return Results!.NonCrystallineAmount;
            }

            return new NumberESD();
        }
    }

    /// <summary>
    /// Comparing with true turns the null from a missing Results into false.
    /// </summary>
    public bool HasNonCrystallineAmount => Results?.NonCrystallineAmount.HasValue == true;

    public string TheoreticalDensityText
    {
        get
        {
            return Formatting.WithUnit(Formatting.ValueEsd(TheoreticalDensity), "g/cm³");
        }
    }
    public string TheoreticalMassAttenuationText
    {
        get
        {
            return Formatting.WithUnit(Formatting.ValueEsd(TheoreticalMassAttenuation), "cm²/g");
        }
    }
    public string NonCrystallineAmountText
    {
        get
        {
            return Formatting.WithUnit(Formatting.ValueEsd(NonCrystallineAmount), "%");
        }
    }
    /// <summary>
    /// Crystallinety is set in ChangedResults as the crystalline share of the total area, then
    /// formatted with two decimals and a percent unit.
    /// </summary>
    public string CrystallinetyText
    {
        get
        {
            return Formatting.WithUnit(ResultsNumberText.Finite(Crystallinety, "0.00"), "%");
        }
    }

    // Work note about the internal standard.
    public string InternalStandardNote => Results?.InternalStandardNote ?? string.Empty;
    public bool HasInternalStandardNote => !string.IsNullOrEmpty(Results?.InternalStandardNote);

    /// <summary>
    /// The serial correlation of the fitting residue: Durbin-Watson <c>d</c>, the lag-one serial
    /// correlation <c>rho</c> and the factor of the estimated standard deviations. They read
    /// <c>NaN</c>/<c>0</c> when they are not known.
    /// </summary>
    public string DurbinWatsonText => ResultsNumberText.Finite(Results?.DurbinWatson ?? double.NaN, "N3");
    /// <summary>
    /// Missing results flow in as NaN, the same as an unknown value, so one formatting path covers
    /// both.
    /// </summary>
    public string SerialRhoText => ResultsNumberText.Finite(Results?.SerialRho ?? double.NaN, "N3");
    public string SerialFactorText => ResultsNumberText.Finite(Results?.SerialFactor ?? double.NaN, "N2");
    public int SerialPoints => Results?.SerialPoints ?? 0;
    /// <summary>
    /// True only when results exist and Durbin-Watson d is a finite number; NaN or infinity hides
    /// the block.
    /// </summary>
    public bool HasSerialCorrelation => double.IsFinite(Results?.DurbinWatson ?? double.NaN);
    public IndicatorHelpEntry HelpDurbinWatson => IndicatorHelp.DurbinWatson;
    public IndicatorHelpEntry HelpEsdFactor => IndicatorHelp.EsdFactor;

    // The temperature the diffraction measurement was performed at. The user may change it here
    // unless the model declared it.
    [Reactive]
    public partial string MeasurementTemperatureText { get; set; }

    [Reactive]
    public partial string MeasurementTemperatureMessage { get; private set; }

    /// <summary>
    /// This is the same predicate the command's can-execute stream uses in the constructor; change
    /// both together or the field and the button disagree.
    /// </summary>
    public bool IsMeasurementTemperatureEditable => Results is not null
        && Results.MeasurementTemperatureSource != MeasurementTemperatureSource.Pelrenia;

    /// <summary>Where the measurement temperature comes from.</summary>
    public string MeasurementTemperatureSourceText => Results?.MeasurementTemperatureK is null
        ? "not given"
        : global::Pelrenia.Results.MeasurementTemperatureSourceText.ToText(Results.MeasurementTemperatureSource);

    public IndicatorHelpEntry HelpMeasurementTemperature => IndicatorHelp.MeasurementTemperature;

    /// <summary>
    /// The help of the temperature, or the value the model declared when the temperature comes from the model.
    /// </summary>
    public string MeasurementTemperatureToolTip =>
        Results is not null && Results.MeasurementTemperatureSource == MeasurementTemperatureSource.Pelrenia
        ? $"Declared in the model: {(global::Pelrenia.Results.MeasurementTemperatureSourceText.Describe(Results))}. "
            + "Edit it in the Temperature of the Experimental."
        : HelpMeasurementTemperature.Long;

    // The entry shows the standard deviation only for a value the model declared.
    private static string MeasurementTemperatureFieldText(ResultsExperimental results)
    {
        // Matching on double? makes a null temperature yield an empty field.
        if (results.MeasurementTemperatureK is not double temperature)
        {
            return string.Empty;
        }

        double esd = results.MeasurementTemperatureEsd;
        // The ESD form is used only for a model-declared value with a finite, positive ESD. For
        // example, 293.15 with ESD 0 gives "293.15", formatted with the invariant culture. If
        // NumberText comes back null, the plain invariant text is used.
        return results.MeasurementTemperatureSource == MeasurementTemperatureSource.Pelrenia
            && double.IsFinite(esd) && esd > 0
            ? new NumberESD(temperature, esd).NumberText ?? temperature.ToString(CultureInfo.InvariantCulture)
            : temperature.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Applies a measurement temperature to the results with the given label, and answers with
    /// the error it could not apply, or <c>null</c>.
    /// </summary>
    internal Func<string, double?, Task<string?>>? ApplyMeasurementTemperature { get; set; }

    /// <summary>
    /// Built in the constructor and enabled only while results exist and the temperature is not
    /// model-declared.
    /// </summary>
    public ReactiveCommand<Unit, Unit> ApplyMeasurementTemperatureCommand { get; }

    private async Task ApplyMeasurementTemperatureAsync()
    {
        // Does nothing when there are no results or the owner has not assigned the apply delegate.
        if (Results is null || ApplyMeasurementTemperature is null)
        {
            return;
        }

        MeasurementTemperatureParse parsed = MeasurementTemperatureInput.Parse(MeasurementTemperatureText);
        if (!parsed.IsAccepted)
        {
            // Rejected input shows the parser's error and never reaches the delegate.
            MeasurementTemperatureMessage = parsed.Error!;
            return;
        }

        // Clears the previous message, or shows the parser's warning; a later error from the
        // delegate replaces it.
        MeasurementTemperatureMessage = parsed.Warning ?? string.Empty;

        // A null label is passed as an empty string; the delegate answers null on success, so the
        // warning stays shown.
        string? error = await ApplyMeasurementTemperature(Results.Label ?? string.Empty, parsed.Kelvin);
        if (error is not null)
        {
            MeasurementTemperatureMessage = error;
        }
    }

    /// <summary>
    /// Lets the owner report an outcome that arrives outside the command.
    /// </summary>
    internal void ShowMeasurementTemperatureMessage(string message)
        => MeasurementTemperatureMessage = message;

    /// <summary>
    /// Written only in ChangedResults.
    /// </summary>
    public double Crystallinety
    { 
        get; 
        private set;
    }

    /// <summary>
    /// The chart collections are replaced with new instances on each change or clear, not edited in
    /// place.
    /// </summary>
    public ObservableCollection<string> PhaseLabels { get; private set; }
    public ObservableCollection<double> PhaseSeries
    {
        get;
        private set;
    }
    public string PhaseTitle => "Mass percentage of phases";

    public ObservableCollection<double> AreaSeries
    {
        get;
        private set;
    }
    public ObservableCollection<string> AreaLabels { get; private set; }
    public string AreaTitle => "Percentage of areas";

    private Subject<string?> changeFilePathToSaveChart;
    private ObservableAsPropertyHelper<string?> filePathToSaveChart = ObservableAsPropertyHelper<string?>.Default();
    public string? FilePathToSaveChart => filePathToSaveChart.Value;

    /// <summary>
    /// Joins the active work folder with the work title; with no title, Path.Combine with an empty
    /// string returns the folder alone. With no active folder the result is null.
    /// </summary>
    private string? _filePathToSaveChart
    {
        get
        {
            if(AppState?.FolderWorkActive is not null)
            {
                return Path.Combine(AppState.FolderWorkActive, AppState.WorkActiveTitle ?? "");
            }

            return null;
        }
    }

    [Reactive]
    public partial bool IsDarkTheme { get; set; }


    /// <summary>
    /// The loop runs over the light table's length and fills the dark table at the same index,
    /// reading entries 0, 1 and 2 as red, green and blue.
    /// </summary>
    static ResultsExperimentalViewModel()
    {
        ColorsLight = new SKColor[BrivirelStatic.ChartColorsLight.Length];
        ColorsDark = new SKColor[BrivirelStatic.ChartColorsDark.Length];

        for (int i = 0; i < BrivirelStatic.ChartColorsLight.Length; i++)
        {
            ColorsLight[i] = new SKColor(BrivirelStatic.ChartColorsLight[i][0], BrivirelStatic.ChartColorsLight[i][1], BrivirelStatic.ChartColorsLight[i][2]);
            ColorsDark[i] = new SKColor(BrivirelStatic.ChartColorsDark[i][0], BrivirelStatic.ChartColorsDark[i][1], BrivirelStatic.ChartColorsDark[i][2]);
        }
    }

    public ResultsExperimentalViewModel()
    {
        Radiations = [];
        changeHasRadiations = new Subject<bool>();
        // ObserveOn moves pushes from any thread onto the main thread before the bound flag
        // changes.
        changeHasRadiations.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(HasRadiations), out hasRadiations);

        Profiles = [];
        changeHasProfiles = new Subject<bool>();
        changeHasProfiles.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(HasProfiles), out hasProfiles);

        ASFUser = [];
        changeHasASFUser = new Subject<bool>();
        changeHasASFUser.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(HasASFUser), out hasASFUser);


        // Starts the reactive text properties empty rather than null for the bound fields.
        MeasurementTemperatureText = string.Empty;
        MeasurementTemperatureMessage = string.Empty;
        ApplyMeasurementTemperatureCommand = TrackCommand(ReactiveCommand.CreateFromTask(ApplyMeasurementTemperatureAsync,
            this.WhenAnyValueUnsafe(x => x.Results).Select(r => r is not null && r.MeasurementTemperatureSource != MeasurementTemperatureSource.Pelrenia)));

        changeFilePathToSaveChart = new Subject<string?>();
        changeFilePathToSaveChart.ObserveOn(RxSchedulers.MainThreadScheduler).ToProperty(this, nameof(FilePathToSaveChart), out filePathToSaveChart);
    }


    internal override void ChangeTheme(bool isDark)
    {
        IsDarkTheme = isDark;
    }

    protected override void AfterSetResult()
    {
        base.AfterSetResult();

        // The save path depends on the active work, so it is pushed again after every result
        // assignment.
        changeFilePathToSaveChart.OnNext(_filePathToSaveChart);
    }

    protected override async Task AfterSetPool()
    {
        await base.AfterSetPool();
        changeFilePathToSaveChart.OnNext(_filePathToSaveChart);
    }

    protected override async Task PelreniaRunningChanged()
    {
        await base.PelreniaRunningChanged();

        // Pushes only while the path is still null or has drifted from the current work, avoiding
        // repeated notifications.
        if (FilePathToSaveChart is null || FilePathToSaveChart != _filePathToSaveChart)
        {
            changeFilePathToSaveChart.OnNext(_filePathToSaveChart);
        }
    }

    protected override void ChangedResults()
    {
        // Null results clear everything and return before base.ChangedResults runs, so the base
        // never sees the null.
        if (Results is null)
        {
            ClearAll();
            return;
        }

        base.ChangedResults();

        // Only radiations get the custom label table; profiles and ASF user lists use the default
        // labels.
        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(Radiations, Results!.Radiations, radiationLabels);
        changeHasRadiations.OnNext(Radiations.Count > 0);

        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(Profiles, Results!.Profiles);
        changeHasProfiles.OnNext(Profiles.Count > 0);

        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(ASFUser, Results!.ASFUser);
        changeHasASFUser.OnNext(ASFUser.Count > 0);


        // Example: crystalline area 30 and background area 70 give 30 / 100 × 100 = 30.
        Crystallinety = Results!.CrystallineArea.Value / (Results.CrystallineArea.Value + Results.BackgroundArea.Value) * 100;

        // The model may declare the measurement temperature; the user may also set one here.
        MeasurementTemperatureText = MeasurementTemperatureFieldText(Results);
        MeasurementTemperatureMessage = string.Empty;

        // Both charts read Results, so they are built only after the null check above.
        ProcessPhaseChart();

        ProcessAreaChart();
    }

    private void ProcessPhaseChart()
    {
        PieSlices slices = ResultsPieChartBuilder.Phases(Results);
        PhaseLabels = new ObservableCollection<string>(slices.Labels);
        PhaseSeries = new ObservableCollection<double>(slices.Values);
    }

    private void ProcessAreaChart()
    {
        PieSlices slices = ResultsPieChartBuilder.Areas(Results);
        // When the builder returns no slices, both collections are replaced with empty ones.
        if (slices.Values.Count > 0)
        {
            AreaLabels = new ObservableCollection<string>(slices.Labels);
            AreaSeries = new ObservableCollection<double>(slices.Values);
        }
        else
        {
            AreaLabels = new ObservableCollection<string>();
            AreaSeries = new ObservableCollection<double>();
        }
    }

    /// <summary>
    /// Clearing results and clearing everything reset the same state here.
    /// </summary>
    protected override void ClearResults()
    {
        ClearAll();
    }

    /// <summary>
    /// Each list is emptied before its flag is pushed false, so a bound view never shows a visible
    /// section with stale items.
    /// </summary>
    protected override void ClearAll()
    {
        base.ClearAll();

        Radiations.Clear();
        changeHasRadiations.OnNext(false);
        Profiles.Clear();
        changeHasProfiles.OnNext(false);
        ASFUser.Clear();
        changeHasASFUser.OnNext(false);

        PhaseSeries = new ObservableCollection<double>();
        PhaseLabels = new ObservableCollection<string>();
        AreaSeries = new ObservableCollection<double>();
        AreaLabels = new ObservableCollection<string>();

        MeasurementTemperatureText = string.Empty;
        MeasurementTemperatureMessage = string.Empty;
    }

    /// <summary>
    /// Label metadata for radiation rows: the key, the symbol shown and its unit (wavelength in
    /// ångström, intensity without a unit).
    /// </summary>
    private static ResultLabelInfoModel[] radiationLabels =
    [
        new ResultLabelInfoModel("lambdaRad", "λ", "Å", ""),
        new ResultLabelInfoModel("intRad", "I", "", "")
    ];
}

/// <summary>
/// Where a results export writes to: beside the work path, with the description when there is one,
/// fitted in length and made available by FileMethods.
/// </summary>
internal static class ResultsExportFileName
{
    /// <summary>
    /// With a blank description the name is the work path plus the extension. Otherwise the path's
    /// extension is dropped and " - " plus the description, with forbidden file characters cut, is
    /// inserted before the new extension. For example, works/job.x with "run 1" and csv gives
    /// works/job - run 1.csv. That name is then fitted to 150 characters and passed to
    /// FileNameAvailable.
    /// </summary>
    internal static string For(string workPath, string? description, string extension)
        => FileMethods.FileNameAvailable(FileMethods.FitFileNameLength(string.IsNullOrWhiteSpace(description)
                ? $"{workPath}.{extension}"
                : Path.Combine(Path.GetDirectoryName(workPath)!, Path.GetFileNameWithoutExtension(workPath)
                    + " - " + FileMethods.CutCharacterFileForbiden(description, false) + "." + extension), 150), null);
}

using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using BaseLibrary.Collections;

using ReactiveUI.Binding;
using ReactiveUI;

using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Generic class for results data.
/// </summary>
public class ResultsDataViewModel : ResultsDataViewModelBase<ResultsData>
{
    /// <inheritdoc />
    protected override void ClearResults()
    {
    }
}

/// <summary>
/// Base section for results data.
/// </summary>
/// <typeparam name="T">Specific data type.</typeparam>
public class ResultsDataViewModelBase<T> : ResultsViewModelBase<T> where T : ResultsData
{
    /// <summary>
    /// Label of the file.
    /// </summary>
    public string Label => this.Results?.Label ?? string.Empty;

    /// <summary>
    /// Files used to create the results.
    /// </summary>
    public ObservableCollection<string> Files { get; } = [];

    /// <summary>
    /// Default total of experimental points of the data range, may not be measured values
    /// if refinement doesn't use all available data.
    /// </summary>
    public int TotalExperimentalPoints => this.Results?.Points ?? 0;

    /// <summary>
    /// The subject that signals the files changed.
    /// </summary>
    private readonly Subject<bool> changeHasFiles = new();

    /// <summary>
    /// Properties list.
    /// </summary>
    public ObservableCollection<ResultsObjectsGeneralViewModel> Properties { get; } = [];

    /// <summary>
    /// Functions list.
    /// </summary>
    public ObservableCollection<ResultsObjectsGeneralViewModel> Functions { get; } = [];

    /// <summary>
    /// Objects that aren't the main header.
    /// </summary>
    public ObservableCollection<ResultsObjectsGeneralViewModel> UniqueChildren { get; } = [];

    /// <summary>
    /// The X-Ray radiation properties.
    /// </summary>
    private static ResultLabelInfoModel[] radiationLabels =
    [
        new ResultLabelInfoModel("lambdaRad", "λ", "Å"),
        new ResultLabelInfoModel("intRad", "I")
    ];

    /// <summary>
    /// Verifications if has some file in the [Files] property and indicates the result.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> hasFiles = ObservableAsPropertyHelper<bool>.Default();

    /// <summary>
    /// Verifications if has some file in the [Files] property and indicates the result.
    /// </summary>
    public bool HasFiles => this.hasFiles.Value;

    #region Create Ancestors Views
    /// <summary>
    /// Properties specific to each object type.
    /// </summary>
    private static ResultLabelInfoModel[] propsLabels =
    [
	    new ResultLabelInfoModel("Zero", "Zero", "°2θ"),
	    new ResultLabelInfoModel("Displacement", string.Empty, string.Empty, "in fraction of diffractometer radius"),
	    new ResultLabelInfoModel("Polarization", string.Empty, string.Empty, "in fraction of polarization"),
	    new ResultLabelInfoModel("MonochromatorTwoTheta", "Monochromator Angle", "°2θ"),
	    new ResultLabelInfoModel("IncidentAngle", string.Empty, "°"),
	    new ResultLabelInfoModel("SpecimenThickness", string.Empty, string.Empty, "effective linear absorption(mm⁻¹) multiply capillary radius(mm) or speciment thickness(mm)")
    ];
    #endregion

    /// <summary>
    /// Creates a new instance of ResultsDataViewModelBase{T}.
    /// </summary>
	public ResultsDataViewModelBase()
        : base()
    {
	    // This replaces the Default helper set at the field initialiser. Until changeHasFiles
	    // emits for the first time, HasFiles reads the initial value of false.
	    this.hasFiles = new ObservableAsPropertyHelper<bool>(observable: this.changeHasFiles.ObserveOn(RxSchedulers.MainThreadScheduler),
	                                                         onChanged: _ => this.RaisePropertyChanged(nameof(this.HasFiles)),
	                                                         onChanging: _ => this.RaisePropertyChanging(nameof(this.HasFiles)),
	                                                         initialValue: false);
    }

    /// <inheritdoc />
    protected override void BeforeSetResult()
    {
    }

    /// <inheritdoc />
    protected override void ChangedResults()
    {
        if (this.Results is null)
        {
            this.ClearAll();
            return;
        }

        // Results is already typed as T, which derives from ResultsData, so this cast only ever
        // gives null when Results itself is null.
        var setResults = this.Results as ResultsData;
        if (setResults is not null)
            setResults.Files.CloneTo(this.Files);

        // HasFiles is published through the subject and observed on the main thread, so the flag
        // can reach the view after this method has returned.
        this.changeHasFiles.OnNext(this.Files.Count > 0);

        // All three lists are rebuilt from the new Results on every change; propsLabels supplies
        // the display name, unit and description for each instrument property it knows.
        ResultsObjectsGeneralViewModelMethods.CreatePropertiesViewModelList(this.Properties, this.Results, propsLabels);
        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(this.Functions, this.Results.Functions);
        ResultsObjectsGeneralViewModelMethods.CreateViewModelList(this.UniqueChildren, this.Results.UniqueChildren, null, null, null, true, true);
    }

    /// <inheritdoc />
    protected override void ClearResults()
    {
        this.ClearAll();
    }

    /// <summary>
    /// Clear all viewmodels.
    /// </summary>
    protected virtual void ClearAll()
    {
        this.Files.Clear();
        this.changeHasFiles.OnNext(false);
        this.Properties.Clear();
        this.Functions.Clear();
        this.UniqueChildren.Clear();
    }
}

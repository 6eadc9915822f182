using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive.Linq;

using BaseLibrary;

using Brivirel.Models.Basic;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;

using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using Pelrenia.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Aba Correlation of the Results panel: the parameter correlation matrix (|rho| above a threshold) of the
/// last run, a hint at the bottom describes the status flags of the run, and a panel at the right lists the
/// parameters whose variance the engine left out of the covariance or never determined. The matrix comes from
/// the normal matrix of the last joint least squares pass; a run that ends at the interpretation from the
/// restored joint pass, such as Interpret, has none, and the page says so.
/// </summary>
public partial class ResultsCorrelationViewModel : ViewModelPageViewInterface
{
	/// <summary>
	/// The threshold of |rho| above which a pair is shown: only the strong correlations buzz in the terminal
	/// after a step, here the same filter drives the list bellow the matrix.
	/// </summary>
	[Reactive]
	public partial double Threshold { get; set; } = 0.9d;

	/// <summary>
	/// Readable threshold for the matrix header, the two digits the numbox shows.
	/// </summary>
	public string ThresholdText => ResultsNumberText.Finite(Threshold, "0.00");

	/// <summary>
	/// True when the last run left a correlation matrix to show, hides the matrix and the filter otherwise.
	/// </summary>
	[Reactive]
	public partial bool HasCorrelation { get; private set; }

	/// <summary>
	/// Sentence about what the last run did with the covariance. For a run that ended at the interpretation there
	/// is no matrix to stand for it, so the page says the run has none instead of filling the matrix with dashes.
	/// </summary>
	[Reactive]
	public partial string Status { get; private set; } = "No correlation matrix for this run: it comes from the last joint least squares pass, which an Interpret does not do. Run a Step or a Walk.";

	/// <summary>
	/// The pairs at or above the threshold, in the engine order (I, then J): each row carries the two parameter
	/// labels and lines and the value of rho.
	/// </summary>
	public ObservableCollection<CorrelationPairToShow> Pairs { get; } = new ObservableCollection<CorrelationPairToShow>();

	/// <summary>
	/// The parameters that left the joint covariance or came out without a determined variance, in the order
	/// the engine lists them: the label, the line in the input, the value and the variance the engine held.
	/// </summary>
	public ObservableCollection<CorrelationParameterToShow> UndeterminedParameters { get; } = new ObservableCollection<CorrelationParameterToShow>();

	/// <summary>
	/// Entry with the title and the body of the Correlation indicator's help, read by the CommentsPanel on the
	/// page.
	/// </summary>
	public IndicatorHelpEntry HelpCorrelation => IndicatorHelp.Correlation;

	/// <summary>
	/// How many parameters the matrix has: the title of the panel of the parameters without a determined variance
	/// says out of how many this list comes.
	/// </summary>
	[Reactive]
	private partial int ParameterCount { get; set; }

	/// <summary>
	/// The matrix of the last run, kept to fill the pairs when the threshold changes: a threshold above the largest
	/// |rho| of the last run filters everything out.
	/// </summary>
	private ResultsCorrelation? correlation;

	/// <summary>
	/// Creates a new instance of ResultsCorrelationViewModel.
	/// </summary>
	public ResultsCorrelationViewModel()
	{
		// FillPairs rebuilds an ObservableCollection that the view is bound to, so it is
		// marshalled onto the main thread scheduler; WhenAnyValue also emits the current value on
		// subscribe, which runs one FillPairs against a null matrix and leaves the list empty.
		this.WhenAnyValue(x => x.Threshold)
		    .ObserveOn(RxSchedulers.MainThreadScheduler)
		    .Subscribe(_ => this.FillPairs());
		// ThresholdText is computed from Threshold and has no notification of its own, so it is
		// raised here each time Threshold changes, and once more at construction.
		this.WhenAnyValue(x => x.Threshold)
		    .Subscribe(_ => this.RaisePropertyChanged(nameof(ThresholdText)));
	}

	/// <summary>
	/// Shows the matrix of a run, writing the status line of the run and filling the pairs of the threshold. The
	/// undetermined parameters come from the same correlation, no matter the threshold. The label of the matrix
	/// comes from the object the run refined, BuildFromResults fills it whenever the search ran.
	/// </summary>
	/// <param name="results">
	/// The correlation of the run, or null and the page says the run has no matrix.
	/// </param>
	internal void SetCorrelation(ResultsCorrelation? results)
	{
		 // The matrix is stored before FillPairs runs because FillPairs reads this field and not
		 // the argument; later threshold changes refilter this same matrix.
		 this.correlation = results;
		 // A correlation with zero parameters counts as no matrix, matching BuildStatus, which
		 // returns the "no matrix" sentence for both null and empty.
		 this.HasCorrelation = results is not null && results.Parameters.Count > 0;
		 this.ParameterCount = results?.Parameters.Count ?? 0;
		 this.Status = BuildStatus(results);
		 this.FillPairs();
		 // Unlike the pairs, this list does not depend on the threshold and is rebuilt only when a
		 // new run's correlation arrives.
		 this.FillUndetermined(results);
	}

	/// <summary>
	/// Sentence that reads which flags the matrix came with, mirroring the engine reporter: how many parameters
	/// got out of the joint covariance, how many came out undetermined, and the high correlation limit the run
	/// was refined at. A full final point has none of that: the sentence then says the variance of every
	/// parameter came straight out of the normal matrix, and a parameter with no effect in the range asked for
	/// has no variance to report.
	/// </summary>
	private static string BuildStatus(ResultsCorrelation? results)
	{
		 // Null and an empty parameter list give the same sentence as the initial Status, so
		 // clearing the run puts the page back into its starting text.
		 if (results is null || results.Parameters.Count == 0)
		 {
			 return "No correlation matrix for this run: it comes from the last joint least squares pass, which an Interpret does not do. Run a Step or a Walk.";
		 }

		 List<string> status = new List<string>();
		 if (!string.IsNullOrWhiteSpace(results.Source))
		 {
			 status.Add(results.Source);
		 }

		 // A full final point takes its own wording: the parameters outside the covariance there
		 // have no effect on the pattern, rather than having been frozen in the last pass.
		 if (results.FullFinalPoint)
		 {
			 return BuildFullStatus(results, status);
		 }

		 status.Add(string.Format(CultureInfo.InvariantCulture, "{0} parameters in the joint covariance.", results.Parameters.Count(p => p.InJointCovariance)));
		 int outside = results.Parameters.Count(p => !p.InJointCovariance);
		 if (outside > 0)
		 {
			 status.Add(Sentence(outside, "1 parameter was frozen in that pass and carries only its own variance, with no covariance against the others.", "{0} parameters were frozen in that pass and carry only their own variance, with no covariance against the others."));
		 }

		 // A non-finite limit, such as NaN or infinity, means no limit was reported, so the
		 // sentence is left out entirely.
		 if (double.IsFinite(results.HighCorrelationLimit))
		 {
			 status.Add(string.Format(CultureInfo.InvariantCulture, "The engine froze parameters above |rho| = {0:0.###} during the refinement (HighCorrelationLimit).", results.HighCorrelationLimit));
		 }

		 if (results.UndeterminedVarianceCount > 0)
		 {
			 status.Add(Sentence(results.UndeterminedVarianceCount, "1 parameter came out with an undetermined variance: the esd of this run is not reliable. Run a Step, which recomputes the whole Jacobian.", "{0} parameters came out with an undetermined variance: the esd of this run is not reliable. Run a Step, which recomputes the whole Jacobian."));
		 }

		 // The sentences are joined with single spaces, and Source, when present, always comes
		 // first.
		 return string.Join(" ", status);
	}

	/// <summary>
	/// Reading of a restored point: its variances came straight out of the normal matrix at the refinement's last
	/// pass, and a parameter with no effect in the range asked for has no variance to report and no correlation
	/// with the others.
	/// </summary>
	private static string BuildFullStatus(ResultsCorrelation results, List<string> status)
	{
		 status.Add(string.Format(CultureInfo.InvariantCulture, "{0} parameters in the covariance.", results.Parameters.Count(p => p.InJointCovariance)));
		 int outside = results.Parameters.Count(p => !p.InJointCovariance);
		 if (outside > 0)
		 {
			 status.Add(Sentence(outside, "1 parameter does not change the pattern and has no esd.", "{0} parameters do not change the pattern and have no esd."));
		 }

		 if (double.IsFinite(results.HighCorrelationLimit))
		 {
			 status.Add(string.Format(CultureInfo.InvariantCulture, "The engine froze parameters above |rho| = {0:0.###} during the refinement (HighCorrelationLimit).", results.HighCorrelationLimit));
		 }

		 if (results.UndeterminedVarianceCount > 0)
		 {
			 status.Add(Sentence(results.UndeterminedVarianceCount, "1 parameter is not determined by the data: it leaves the pattern unchanged, so it has no esd. Fix it or add a restraint.", "{0} parameters are not determined by the data: a combination of them leaves the pattern unchanged, so they have no esd. Fix one of them or add a restraint."));
		 }

		 return string.Join(" ", status);
	}

	/// <summary>
	/// Picks the singular or the plural sentence of a counted fact of the matrix status.
	/// </summary>
	private static string Sentence(int count, string singular, string pluralFormat)
	 => count == 1 ? singular : string.Format(CultureInfo.InvariantCulture, pluralFormat, count);

	/// <summary>
	/// Fills the pairs of the threshold: the pairs at or above it, in the engine order, none when the run has no
	/// matrix. The threshold goes through the same sanitation the engine uses, a value outside [0, 1] or not a
	/// number falls back to the default.
	/// </summary>
	private void FillPairs()
	{
		 this.Pairs.Clear();
		 if (this.correlation is null)
		 {
			 return;
		 }

		 // The bound threshold can be NaN or infinite, or lie outside [0, 1]. Non-finite values
		 // fall back to the 0.9 default and finite ones are clamped, so 1.3 filters at 1.0 and
		 // -0.2 filters at 0.0, which shows every pair.
		 double threshold = double.IsFinite(this.Threshold) ? Math.Clamp(this.Threshold, 0d, 1d) : 0.9d;
		 foreach (ResultsCorrelationPair pair in this.correlation.PairsAtOrAbove(threshold))
		 {
			 ResultsCorrelationParameter first = this.correlation.Parameters[pair.I];
			 ResultsCorrelationParameter second = this.correlation.Parameters[pair.J];
			 this.Pairs.Add(new CorrelationPairToShow(first.Label, first.Line, second.Label, second.Line, pair.Rho));
		 }
	}

	/// <summary>
	/// Fills the parameters out of the joint covariance or with an undetermined variance, the engine index order:
	/// the literal sqa, the value the engine held and that variance instead of 1.0, and the line the search left
	/// the parameter in.
	/// </summary>
	private void FillUndetermined(ResultsCorrelation? results)
	{
		 this.UndeterminedParameters.Clear();
		 if (results is null)
		 {
			 return;
		 }

		 foreach (int index in results.EsdLargerThanValue)
		 {
			 // Indices outside Parameters are skipped quietly instead of throwing, so a stale or
			 // negative index in EsdLargerThanValue simply produces no row.
			 if (index >= 0 && index < results.Parameters.Count)
			 {
				 ResultsCorrelationParameter parameter = results.Parameters[index];
				 this.UndeterminedParameters.Add(new CorrelationParameterToShow(parameter.Label, parameter.Line, parameter.Value, parameter.Esd, parameter.EsdCorrected));
			 }
		 }
	}
}

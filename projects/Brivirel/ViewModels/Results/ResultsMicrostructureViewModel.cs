/*
 * Lists the microstructure values of the selected phase's reflections. ChangedResults empties the
 * list first, then adds rows only when at least one reflection has a size, apparent size, RMS
 * strain or max strain that is neither NaN nor zero. Otherwise the list stays empty, and null
 * results also leave it empty.
 */
using System.Collections.ObjectModel;
using System.Linq;
using BaseLibrary.Numbers;
using DynamicData;
using Brivirel.Models.Results;
using ReactiveUI;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Results
{
    /// <summary>
    /// Microstructure shown in the results tree, one row per reflection of the selected <see cref="ResultsPhase"/>.
    /// </summary>
    public class ResultsMicrostructureViewModel : ResultsViewModelBase<ResultsPhase>
    {
        public ObservableCollection<MicrostructureResultsToShow> Microstructures { get; } = [];

        public ResultsMicrostructureViewModel()
        {
        }

        protected override void ChangedResults()
        {
            Microstructures.Clear();

            if (Results is null)
                return;

            // Microstructure results to show
            if (Results.Reflections is null || !Results.Reflections.Any(x =>
                !(x.Size.Value.IsNaN() || x.Size.Value == 0) ||
                !(x.ApparentSize.Value.IsNaN() || x.ApparentSize.Value == 0) ||
                !(x.StrainRMS.Value.IsNaN() || x.StrainRMS.Value == 0) ||
                !(x.StrainMax.Value.IsNaN() || x.StrainMax.Value == 0)))
                return;

            // Once any reflection qualifies, every reflection gets a row, including those whose
            // four values are all zero or NaN.
            Microstructures.AddRange(Results.Reflections.Select(x => new MicrostructureResultsToShow(x)));
        }

        protected override void ClearResults()
        {
            Microstructures.Clear();
        }
    }
}

/*
 * Records two completed runs in a temporary work folder, loads them into the history view model
 * through a stub host, and checks both the list and the detail of the selected run. Immediate
 * schedulers make Reload read and publish synchronously, so the assertions see its result at once.
 */
using System.Reactive.Concurrency;
using Brivirel.Tests.ViewModels;
using Brivirel.ViewModels.Results;
using Pelrenia.Runs;

namespace Brivirel.Tests.Results;

/// <summary>The results page's run history over a work's .history folder.</summary>
public class ResultsHistoryTests : IClassFixture<ViewModelServices>
{
    [Fact]
    public void HistoryListsTheWorksRunsAndShowsWhatTheSelectedRunRefined()
    {
        string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(work);
        try
        {
            RunHistoryStore store = new();
            // The output inscription gives Scale its refined value and its esd in braces, and the
            // detail compares these with the input value of 1.0.
            RunHistoryWriteResult first = store.Complete(store.Begin(work, "seq 1", 'D', "Scale @1.0"),
                new RunHistoryCompletion("converged", 2.0, 0.10, "Scale @1.5{±0.1}"));
            store.Complete(store.Begin(work, "seq 2", 'D', "Scale @1.5"),
                new RunHistoryCompletion("converged", 1.5, 0.08, "Scale @1.6{±0.1}"));

            var history = new ResultsHistoryViewModel(new Host(work, store), readScheduler: ImmediateScheduler.Instance,
                uiScheduler: ImmediateScheduler.Instance);
            history.Reload();

            Assert.Equal(2, history.Points.Count);
            // Points are matched by run number, not by their position in the list.
            history.SelectedPoint = history.Points.Single(p => p.Number == first.Number);
            Assert.Equal("Run " + first.Number, history.Detail!.Title);
            // The run moved Scale from 1.0 to 1.5, five esds.
            RunHistoryRefinedRow row = Assert.Single(history.Detail.Refined);
            Assert.Contains("Scale", row.Parameter);
            Assert.Contains("5", row.ChangeOverEsd);
        }
        finally { Directory.Delete(work, recursive: true); }
    }

    /// <summary>
    /// Host stub whose change streams never fire, so only the explicit Reload fills the history;
    /// editor writes report false and notifications are ignored.
    /// </summary>
    private sealed class Host(string work, IRunHistoryStore store) : IRunHistoryHost
    {
        public IObservable<System.Reactive.Unit> HistoryChanges { get; } = System.Reactive.Linq.Observable.Never<System.Reactive.Unit>();
        public IObservable<string> RestoreBlockedReasonChanges { get; } = System.Reactive.Linq.Observable.Never<string>();
        public string WorkFolder => work;
        public IRunHistoryStore Store => store;
        public Task<bool> WriteToEditorAsync(string inscription, string summary, string noChangeSummary) => Task.FromResult(false);
        public void ShowModel() { }
        public void Notify(byte severity, string message) { }
    }
}

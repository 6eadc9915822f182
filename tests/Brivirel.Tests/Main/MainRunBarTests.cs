/*
 * Exercises RunBarViewModel against a fake IRunBarHost. A command starts a run in the host. Run
 * events pushed through a Subject update the count of updates and the χ² trend. Finished or failed
 * runs leave a notification action, which the test invokes to check where it navigates.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.ViewModels.Main;

namespace Brivirel.Tests.Main;

public class MainRunBarTests : IClassFixture<MainFixture>
{
    [Fact]
    public async Task RunBarRunsTheModeFollowsChi2AndLeadsToResultsOrTheFaultyLine()
    {
        var host = new Host();
        // A HistoricalScheduler only advances when told to, so nothing timed on the bar fires by
        // itself during the test.
        var bar = new RunBarViewModel(host, new HistoricalScheduler());

        await bar.InterpretCommand.Execute();
        Assert.Equal(['I'], host.Runs);

        host.Events.OnNext(new RunStarted('W'));
        host.Events.OnNext(new RunProgress('W', 10));
        host.Events.OnNext(new RunProgress('W', 8));
        // Two progress events, with χ² at 10 and then 8, give two updates and a falling trend.
        Assert.Equal(("Updates: 2", RunTrend.Down), (bar.UpdatesText, bar.Chi2Trend));

        host.Events.OnNext(new RunFinished('W', true, 7.5, 0.1f));
        Assert.Equal("Open results", host.ActionText);
        host.Action!();
        Assert.Equal([MainPage.Results], host.Pages);

        // Because Notify keeps only the latest action, this failure replaces the "Open results"
        // action before it is invoked.
        host.Events.OnNext(new RunFailed('I', 12, "syntax"));
        Assert.Equal("Go to line 12", host.ActionText);
        host.Action!();
        Assert.Equal((MainPage.Model, 12), (host.Pages[^1], host.Line));
    }

    /// <summary>
    /// Host that records runs, pages and the target line. Its observables report constant states,
    /// and Notify keeps only the latest action text and action for the test to invoke.
    /// </summary>
    private sealed class Host : IRunBarHost
    {
        public readonly Subject<RunEvent> Events = new();
        public readonly List<char> Runs = [];
        public readonly List<MainPage> Pages = [];
        public string? ActionText;
        public Action? Action;
        public int Line;
        public IObservable<RunEvent> RunEvents => Events;
        public IObservable<bool> CanRunChanges => Observable.Return(true);
        public IObservable<bool> IsRunningChanges => Observable.Return(false);
        public IObservable<string?> WorkTitleChanges => Observable.Return<string?>("Quartz");
        public IObservable<bool> ShowsRunBarChanges => Observable.Return(true);
        public void Run(char mode) => Runs.Add(mode);
        public Task StopAsync() => Task.CompletedTask;
        public void ShowPage(MainPage page) => Pages.Add(page);
        public void GoToModelLine(int line) => Line = line;
        public void Notify(byte severity, string message, bool showBalloon, string? actionText, Action? action) => (ActionText, Action) = (actionText, action);
        public Task ReportExceptionAsync(Exception ex, string messageExtra, string? userMessage, bool notifyUser) => Task.CompletedTask;
    }
}

namespace Brivirel.ViewModels.Main;

using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Collections.Generic;
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.ViewModels.Base;

/// <summary>
/// Enables and disables the page tabs from explicit app facts (finding/PhasePart.md §9.2, §12.9).
/// </summary>
/// <remarks>
/// Which page is enabled lives in <see cref="MainPageGate"/>, the single rule every consumer states a page on top of,
/// so this subscriber only connects the app's five facts to it and applies what it decides — nothing renders an enabled
/// item wherever the rule leaves it disabled (finding/PhasePart.md §12.9).
/// </remarks>
public sealed partial class NavigationViewModel : ViewModelBase
  {
    private readonly INavigationHost host;

    [ReactiveUI.SourceGenerators.Reactive]
    private string workHeader = "No work open";

    public NavigationViewModel(INavigationHost host)
    {
      ArgumentNullException.ThrowIfNull(host);
      this.host = host;

      // Every fact stream is required up front; a missing one would leave its tab never updated.
      var hasWork = host.HasWorkChanges ?? throw new ArgumentNullException(nameof(host.HasWorkChanges));
      var hasDataFiles = host.HasDataFilesChanges ?? throw new ArgumentNullException(nameof(host.HasDataFilesChanges));
      var hasFitResult = host.HasFitResultChanges ?? throw new ArgumentNullException(nameof(host.HasFitResultChanges));
      var hasResults = host.HasResultsChanges ?? throw new ArgumentNullException(nameof(host.HasResultsChanges));
      var modeDev = host.ModeDevChanges ?? throw new ArgumentNullException(nameof(host.ModeDevChanges));
      var title = host.WorkTitleChanges ?? throw new ArgumentNullException(nameof(host.WorkTitleChanges));

      // All five items are applied in one shot so no transient inconsistent state is rendered (test plan D.12).
      hasWork.CombineLatest(
          hasDataFiles,
          hasFitResult,
          hasResults,
          modeDev,
          (work, dataFiles, fit, results, dev) => (work, dataFiles, fit, results, dev))
        .Subscribe(facts =>
        {
          foreach (var item in this.Items)
          {
            // Each page's enabled state and reason come only from MainPageGate; this loop applies
            // them and decides nothing itself.
            var (isEnabled, reason) = MainPageGate.For(item.Page, facts.work, facts.dataFiles, facts.fit, facts.results, facts.dev);
            item.Apply(isEnabled, reason);
          }
        });

      // The plain home state is meaningful (finding/PhasePart.md §9.7): no work is a normal condition, not an
      // error, and the header states the fact. On a blank title the header says that no work is open.
      title.Subscribe(t => this.WorkHeader = string.IsNullOrWhiteSpace(t) ? "No work open" : $"Work: {t}");

      this.NavigateCommand = ReactiveUI.ReactiveCommand.Create<MainPage>(this.Navigate);
      // A failing navigation is reported through the host instead of ending the command's
      // pipeline.
      this.NavigateCommand.ThrownExceptions.Subscribe(ex => host.ReportExceptionAsync(ex, "[GOS] Navigation", null, true));
    }

    public ReactiveUI.ReactiveCommand<MainPage, Unit> NavigateCommand { get; }

    public NavigationItemState Data { get; } = new(MainPage.Data);

    public NavigationItemState Processing { get; } = new(MainPage.Processing);

    public NavigationItemState Model { get; } = new(MainPage.Model);

    public NavigationItemState Fit { get; } = new(MainPage.Fit);

    public NavigationItemState Results { get; } = new(MainPage.Results);

    private IEnumerable<NavigationItemState> Items =>
      [ this.Data, this.Processing, this.Model, this.Fit, this.Results ];

    /// <summary>The observable state of one top-level page.</summary>
    public NavigationItemState StateOf(MainPage page) => page switch
    {
      MainPage.Data => this.Data,
      MainPage.Processing => this.Processing,
      MainPage.Model => this.Model,
      MainPage.Fit => this.Fit,
      MainPage.Results => this.Results,
      _ => null!,
    };

    /// <summary>Shows the page, or the reason it is disabled.</summary>
    public void Navigate(MainPage page)
    {
      var item = this.StateOf(page);
      // A disabled tab is not shown; its reason is posted as a persistent notice instead.
      if (item is not null && !item.IsEnabled)
      {
        this.host.Notify(GOSMessageType.Information, item.Reason ?? "Open or create a work first", showBalloon: true);
        return;
      }

      this.host.ShowPage(page);
    }
  }

/// <summary>Enabled/reason state of one tab (finding/PhasePart.md §9.2).</summary>
public sealed partial class NavigationItemState(MainPage page) : ViewModelBase
  {
    public MainPage Page { get; } = page;

    [ReactiveUI.SourceGenerators.Reactive]
    private string tip = AppShortcuts.NavigationTip(page, null);

    [ReactiveUI.SourceGenerators.Reactive]
    private bool isEnabled;

    [ReactiveUI.SourceGenerators.Reactive]
    private string? reason;

    /// <summary>Sets the reason, then the tip that names the page, and lastly the enabled flag, so the tip is current
    /// when the flag changes.</summary>
    internal void Apply(bool isEnabled, string? reason)
    {
      this.Reason = reason;
      // The reason reaches the tip only while the tab is disabled.
      this.Tip = AppShortcuts.NavigationTip(this.Page, isEnabled ? null : reason);
      this.IsEnabled = isEnabled;
    }
  }

using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;

namespace Brivirel.ViewModels.DiffractogramProcessing;

public sealed partial class DiffractogramProcessingViewModel
{
    /// <summary>
    /// Wires each step card to its tool's commands and registers the
    /// reset/invalidation subscriptions. Called once after every collaborator
    /// exists — declaration order in the constructor stays collaborator-based.
    /// </summary>
    private void WireProcessingSteps()
    {
        // Clear commands are the confirmed handlers; each card only forwards presses to the tool's
        // own commands.
        DenoiseStep.AttachCommands(Denoise.RunCommand, Denoise.StepCommand, ClearDenoiseCommand);
        BackgroundStep.AttachCommands(Background.RunCommand, Background.StepCommand, ClearBackgroundCommand);
        KAlpha2Step.AttachCommands(KStrip.RunCommand, KStrip.StepCommand, ClearKStripCommand);
        PeaksStep.AttachCommands(PeakDetection.RunCommand, PeakDetection.StepCommand, ClearPeaksCommand);
        ProfileFitStep.AttachCommands(ProfileFit.RunCommand, ProfileFit.StepCommand, ClearProfileFitCommand);
        // Search has no single-step mode, so no step command is passed; reset doubles as its clear
        // action.
        SearchMatchStep.AttachCommands(SearchMatch.SearchCommand, null, SearchMatch.ResetCommand);

        // Reset/invalidation (the Clear stage handlers present the modal and,
        // on confirm only, invoke these clear commands — a declined modal
        // leaves the stack AND the steps untouched).
        SearchMatch.ResetCommand.Subscribe(_ =>
            stepTracker.ClearFrom(ProcessingStepKind.SearchMatch));

        // Step cards mirror each tool's selected method name.
        Denoise.WhenAnyValue(x => x.SelectedMethod)
            .Subscribe(m => DenoiseStep.MethodName = m?.Label);
        Background.WhenAnyValue(x => x.SelectedMethod)
            .Subscribe(m => BackgroundStep.MethodName = m?.Label);
        KStrip.WhenAnyValue(x => x.SelectedMethod)
            .Subscribe(m => KAlpha2Step.MethodName = m?.Label);
        PeakDetection.WhenAnyValue(x => x.SelectedMethod)
            .Subscribe(m => PeaksStep.MethodName = m?.Label);
        ProfileFit.WhenAnyValue(x => x.SelectedModel)
            .Subscribe(m => ProfileFitStep.MethodName = m?.Label);

        // One stale hint on the card is pushed to every background apply option so they all read
        // the same.
        BackgroundStep.WhenAnyValue(x => x.StaleHint)
            .Subscribe(h =>
            {
                Background.ApplyBackgroundFile.StaleHint = h;
                Background.ApplyChebyshev.StaleHint = h;
                Background.ApplyCustomFunction.StaleHint = h;
            });
        PeaksStep.WhenAnyValue(x => x.StaleHint)
            .Subscribe(h => PeakDetection.ApplyPeaks.StaleHint = h);
        ProfileFitStep.WhenAnyValue(x => x.StaleHint)
            .Subscribe(h => ProfileFit.ApplyScript.StaleHint = h);

        // Instrument changed (user edit, not restore): PDF curves stale from
        // Background on; non-PDF curves unaffected.
        Instrument.WhenAnyValue(x => x.Lambda1, x => x.Lambda2, x => x.Tau, x => x.IsMonochromatic)
            .Skip(1)
            .Where(_ => !restoringPersistedState)
            .Subscribe(_ => stepTracker.MarkInstrumentChanged(Background.IsPdf));

        // Run gating — never IsEnabled (it disables an image's enclosing
        // panel, taking the spinner with it). Own-press reasons; the
        // execution state is folded in so a busy step reads as
        // running, never as crashed.
        var imageInputs = this.WhenAnyValue(x => x.IsBusy, x => x.HasSelection,
            (busy, selected) => (busy, selected));
        var monochromatic = Instrument.WhenAnyValue(x => x.IsMonochromatic);
        var listReady = this.WhenAnyValue(x => x.SearchMatchMode.CanSearchMatch);
        var peaksExist = this.WhenAnyValue(x => x.Curves.HasPeaksSeries);

        // Only the first five steps get image-run gating; SearchMatchStep is gated separately
        // below because its reason depends on the search list being ready, not on the instrument.
        foreach (var step in Steps.Take(5))
        {
            // Per-iteration copy so each subscription keeps its own card; all five closures then
            // read the right Kind and IsRunning.
            var s = step; // capture for the closure
            // CombineLatest emits nothing until every source has produced a value, so each reason
            // appears only once busy, selection, running and monochromatic state are all known.
            imageInputs
                .CombineLatest(s.WhenAnyValue(x => x.IsRunning), monochromatic,
                    (inputs, running, m) => ProcessingStepReasons.Run(
                        s.Kind, inputs.Item1, running, inputs.Item2, m))
                .Subscribe(r => s.DisabledReason = r);
        }

        // Live, pairing-aware reason for the profile fit script card.
        var advancedValidity = ProfileFit.WhenAnyValue(x => x.IsCustomMode, x => x.CustomScript,
            (custom, script) => (Custom: custom, ScriptOk: !string.IsNullOrWhiteSpace(script)));

        // Every step's control tip (Browse/Clear/Load buttons too): the whole
        // per-step pipeline gate, current state at read time.
        foreach (var step in Steps.Take(5))
        {
            var s = step; // capture for the closure
            imageInputs
                .CombineLatest(s.WhenAnyValue(x => x.IsRunning), monochromatic, peaksExist, advancedValidity,
                    (inputs, running, m, pe, fit) => ProcessingStepReasons.Step(
                        s.Kind, inputs.Item1, running, inputs.Item2,
                        m, pe, fit.Custom, fit.ScriptOk))
                .Subscribe(r => s.StepDisabledReason = r);
        }

        // Search gating ignores the instrument and peaks; only busy, selection, running and list
        // readiness decide it.
        imageInputs
            .CombineLatest(SearchMatchStep.WhenAnyValue(x => x.IsRunning), listReady,
                (inputs, running, list) => ProcessingStepReasons.Search(inputs.Item1, running, list))
            .Subscribe(r => SearchMatchStep.DisabledReason = r);
    }

    /// <summary>
    /// Recomputes each step's completed flag from the current selection's
    /// persisted curve presence, and marks the processing state loaded.
    /// </summary>
    private void RefreshStepsFromSelection()
    {
        // Guards calls that arrive before these collaborators exist; the step flags then stay as
        // they were rather than being marked loaded with partial data.
        if (SearchMatch is null || ProfileFit is null)
        {
            return;
        }

        // Materialised once so every Any below sees the same selection snapshot.
        var selected = Files.Where(f => f.IsSelected).ToList();
        // A step counts as done if any selected file has its curve, so a mixed selection still
        // shows the result as present.
        var hasDenoised = selected.Any(f => f.HasDenoised);
        var hasBackground = selected.Any(f => f.HasBackground);
        var hasKStripped = selected.Any(f => f.HasKStripped);
        var hasPeaks = selected.Any(f => f.HasPeaks);
        // Unsaved in-memory fit results also count, so a fresh fit is not shown as missing before
        // it is persisted.
        var hasFit = selected.Any(f => f.HasProfileFit) || ProfileFit.HasResults;
        // Matches live in the search tool rather than per file, so selection does not affect this
        // flag.
        var hasMatches = SearchMatch.Candidates.Count > 0 || SearchMatch.Chosen.Count > 0;

        stepTracker.MarkLoaded([hasDenoised, hasBackground, hasKStripped, hasPeaks, hasFit, hasMatches]);
    }
}

namespace Brivirel.ViewModels.Main;

using BaseLibrary.DependencyInjection;
using Brivirel.Business.Files;
using BaseLibrary;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Pelrenia;

/// <summary>Inserts generated text into the work model — the one path beneath every insertion (finding/PhasePart §4).</summary>
/// <remarks>
/// It reads the model through the target at the last moment, previews the exact bytes, and applies them with the
/// model edit contract, so the text never reaches unflushed work. The preview policy is one rule for every producer:
/// the request's policy either asks or stays discreet, and otherwise the model preference decides.
/// A failure is reported rather than thrown: a command runs on user flow.
/// </remarks>
public sealed class ModelInsertionCoordinator(IModelInsertionEditorHost host, Business.Files.IModelInsertionService? service = null) : IModelInsertionHost
  {
    // An explicit service wins; otherwise the container's, else the default implementation.
    private readonly IModelInsertionService service = service
      ?? Locator.ConstantContainer.Resolve<IModelInsertionService>()
      ?? new ModelInsertionService();
    private readonly IModelInsertionEditorHost host = host ?? throw new System.ArgumentNullException(nameof(host));

    /// <summary>Whether an insertion may be written at all — the same gate the Model page uses (finding/PhasePart §4, §12.9).</summary>
    public System.IObservable<bool> CanInsertChanges => this.host.CanWriteChanges;

    /// <summary>The reason an insertion is refused right now; the producer shows it next to its own command.</summary>
    public System.IObservable<string> BlockedReasonChanges => this.host.BlockedReasonChanges;

    /// <summary>
    /// Inserts a request's text into the model. The request names the action, the target data file, the label and the
    /// preview policy. False when nothing was written; the reason is already on the status line.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> InsertAsync(Models.Basic.ModelInsertionRequest request, ModelInsertionPreviewOptions? options = null)
    {
      System.ArgumentNullException.ThrowIfNull(request);

      // The gate and the open are checked before anything is planned, so a refused or unopened
      // model ends here with its reason already shown.
      string? text = await this.ReadModelAsync();     // nothing touched on the way out
      if (text == null)
      {
        return false;
      }

      // Captured by the planner closure below, so each preview refresh starts from the latest
      // regenerated request rather than the original.
      var current = request;  // Regenerate swaps in the generator's new text; the already-open preview keeps the same request
      var experimentalLabels = request.Kind != Models.Basic.ModelInsertionKind.Phases
        ? System.Array.Empty<string>()    // a snippet never reads the model, so nothing is scanned or can fail on a malformed one
        : this.service.ExperimentalLabels(text);
      string? target = request.Kind == Models.Basic.ModelInsertionKind.Phases
        ? request.DataFiles.FirstOrDefault() : null;
      // Only an experimental record has a target; a null index means the named data file has no
      // Experimental in the model yet.
      var targetIndex = string.IsNullOrWhiteSpace(target) ? null : this.service.ExperimentalIndexOf(text, target!);
      if (!string.IsNullOrWhiteSpace(target) && targetIndex is null)
      {
        experimentalLabels = System.Array.Empty<string>();      // the named file has no record yet; the phase is the only honest choice
      }

      // An explicit index on the request wins, then the target's own record, else the last label;
      // with no labels this is -1, meaning no experimental is selected.
      int selected = request.ExperimentalIndex ?? targetIndex ?? (experimentalLabels.Count - 1);
      return await this.ExecuteAsync(
        request.Action,
        text,
        async experimentalIndex =>
        {
          // The preview asks the generator to say the same thing with these settings instead; the generator's own rule
          // decides, so this can only reject. Throwing here would short-circuit the fallback below, which would make a
          // rejected regeneration silently deliver the old text rather than say the new settings have no Pelrenia.
          if (options is not null)
          {
            var regenerated = await options.Regenerate();
            if (regenerated is null)
            {
              // The model text is kept in the failed plan so the preview can still show it next to
              // the reason.
              return Models.Basic.ModelInsertionPlan.Fail(text, "These options give no Pelrenia inscription. Choose other options.");
            }
            current = regenerated;
          }

          if (experimentalIndex is not null)      // the experiment the user named; the request's own target when they did not
          {
            // A record copy, so the request the caller passed in is never changed.
            current = current with { ExperimentalIndex = experimentalIndex };
          }

          return this.service.Plan(text, current);
        },
        experimentalLabels,
        selected,
        options?.Options,
        request.Preview,
        request.StayOnPage,
        PreviewBody(request));
    }

    /// <summary>The preview's explanation: an insertion for data files names the Experimental it replaces.</summary>
    private static string PreviewBody(Models.Basic.ModelInsertionRequest request) => request.Kind switch
    {
      Models.Basic.ModelInsertionKind.DataFiles when request.DataFiles.FirstOrDefault() is string dataFile => $"This replaces the whole Experimental for {dataFile}. The lines under Removed leave the model. You can undo it after the insertion.",
      _ => "Review the text that goes into the model. You can undo it after the insertion.",
    };

    /// <summary>Lands a complete replacement of the model text, through the same preview / undo / no-change path.</summary>
    /// <remarks>
    /// For the model's own producers that rewrite more than one place or create a missing part instead of replacing one.
    /// One edit, one undo, the same document-identity check.
    /// </remarks>
    /// <param name="noChangeSummary">Said when the model already has the asked settings; it then leaves the page too, so it names what the user got rather than what was asked.</param>
    public async System.Threading.Tasks.Task<bool> ApplyFullTextAsync(string newText, string summary, string? noChangeSummary = null)
    {
      System.ArgumentNullException.ThrowIfNull(newText);

      string? text = await this.ReadModelAsync();
      if (text == null)
      {
        return false;
      }

      (int start, int length, string replacement) = Models.Basic.ModelEditSpan.Compute(text, newText);
      // Ordinal, so a difference in case or culture-equal characters still counts as a change.
      bool noChange = string.Equals(text, newText, System.StringComparison.Ordinal);
      var plan = new Models.Basic.ModelInsertionPlan(
        Ok: true, Reason: null, NewText: newText, Start: start, Length: length, Replacement: replacement,
        InsertedLine: LineOf(newText, start), NoChange: noChange, Summary: noChange ? noChangeSummary ?? "The model already has these settings." : summary);
      return await this.ExecuteAsync(
        Models.Basic.ModelInsertionAction.ApplyToModel,
        text,
        _ => System.Threading.Tasks.Task.FromResult(plan),    // the whole text is not bound to one experimental
        System.Array.Empty<string>(),
        -1,
        null,
        Models.Basic.ModelInsertionPreviewPolicy.BySetting,
        false,
        "Review the text that goes into the model. You can undo it after the insertion.");
    }

    /// <summary>The work's current model bytes, with the target opened; null when it could not be opened. Nothing is inserted then.</summary>
    private async System.Threading.Tasks.Task<string?> ReadModelAsync()
    {
      // Checked before opening the document so a blocked write never forces the target open.
      if (!this.host.CanWriteNow)
      {
        this.host.Notify(GOSMessageType.Warning, this.host.BlockedReasonNow);
        return null;
      }
      var editor = this.host.Editor;
      // The text is read only after the target is ensured open, so the planned offsets refer to
      // the bytes the editor now holds.
      string? text = await editor.EnsureWorkDocumentAsync() ? editor.GetDocumentText() : null;
      if (text == null)
      {
        this.host.Notify(GOSMessageType.Error, "The model of the active work could not be opened, so nothing was inserted. Open the Model and try again.");
      }

      return text;
    }

    /// <summary>
    /// Plans the insertion, previews it when the policy asks for it, and applies it as one model edit with an undo action.
    /// </summary>
    /// <param name="planner">Plans an insertion under the current action; receives an experimental index from a live label change, null otherwise.</param>
    private async System.Threading.Tasks.Task<bool> ExecuteAsync(
      Models.Basic.ModelInsertionAction action,
      string text,
      System.Func<int?, System.Threading.Tasks.Task<Models.Basic.ModelInsertionPlan>> planner,
      System.Collections.Generic.IReadOnlyList<string> labels,
      int selected,
      ViewModelBase? options,
      Models.Basic.ModelInsertionPreviewPolicy policy,
      bool stayOnPage,
      string body)
    {
      Models.Basic.ModelInsertionPlan plan;
      // The producer declares its policy on the request; without one the model preference decides.
      // The producer-declared choice rides the request, so no interaction is guessed from an entry point.
      bool preview = policy switch
      {
        Models.Basic.ModelInsertionPreviewPolicy.Never => false,
        Models.Basic.ModelInsertionPreviewPolicy.Always => true,
        _ => this.host.GetPreview(action),
      };
      if (preview)
      {
        // The last argument offers "don't ask again" only when the producer did not force the
        // preview.
        var previewModel = new ModelInsertionPreviewViewModel(body, labels, selected, options, planner, policy != Models.Basic.ModelInsertionPreviewPolicy.Always);
        await previewModel.RefreshAsync();
        // With options the dialog is still shown for a failed plan, because other options may
        // succeed; without them the dialog could only show the failure.
        if (options is null
          && previewModel.Plan is not { Ok: true, NoChange: false })
        {
          plan = previewModel.Plan ?? await planner(null);   // no options can change a failed or empty plan, so it is reported without the dialog
        }
        else if (await this.host.ShowPreviewAsync(previewModel, Title(action)) != true)
        {
          return false;
        }
        else
        {
          // Only a Default policy stores the preference; a forced Ask must not silence later
          // previews of the same action.
          if (previewModel.DontAskAgain && policy == Models.Basic.ModelInsertionPreviewPolicy.BySetting)
          {
            this.host.SetPreview(action, false);
          }

          // The preview's own plan is reused when present, so the applied bytes are the ones the
          // user saw.
          plan = previewModel.Plan ?? await planner(previewModel.ExperimentalIndex);
        }
      }
      else
      {
        plan = await planner(null);   // the gated caller's suggested experimental stands
      }

      if (!plan.Ok)
      {
        this.host.Notify(GOSMessageType.Warning, plan.Reason ?? "Nothing was inserted.");
        return false;
      }

      // Counts as success: the model already matches, so the summary is shown and true returned
      // without an edit or undo.
      if (plan.NoChange)
      {
        this.host.Notify(GOSMessageType.Information, plan.Summary);
        return true;
      }

      if (!this.host.CanWriteNow)     // the preview was open for a while
      {
        this.host.Notify(GOSMessageType.Warning, this.host.BlockedReasonNow);
        return false;
      }

      var editor = this.host.Editor;
      // The text read before planning must still be the document text; otherwise the plan's start
      // and length would land on the wrong bytes.
      if (!string.Equals(editor.GetDocumentText(), text, System.StringComparison.Ordinal)
        || !editor.ApplyModelEdit(text, plan.Start, plan.Length, plan.Replacement, plan.InsertedLine))
      {
        this.host.Notify(GOSMessageType.Warning, "The model changed while you confirmed, so nothing was inserted. Try again.");
        return false;
      }

      // Navigation happens only after a successful edit, so a refused insertion leaves the user
      // where they were.
      if (!stayOnPage)
      {
        this.host.ShowModel();
      }

      // The undo closure keeps this editor, so it targets the document that was edited even if the
      // host's editor changes.
      this.host.Notify(GOSMessageType.Success, plan.Summary, "Undo", () =>
      {
        if (!editor.TryUndoModelEdit())
        {
          this.host.Notify(GOSMessageType.Warning, "The model changed after the insertion, so Undo was not applied. Use Ctrl+Z in the Model.");
        }
      });
      return true;
    }

    private static string Title(Models.Basic.ModelInsertionAction action) => action switch
    {
      Models.Basic.ModelInsertionAction.UseInModel => "Use in model",
      Models.Basic.ModelInsertionAction.AddPhaseToModel => "Add phase to model",
      _ => "Apply to model",
    };

    /// <summary>The 1-based line the insertion point sits on in the given text.</summary>
    private static int LineOf(string text, int offset)
    {
      int line = 1;
      // Clamped so an offset past the end counts every newline. Example: "a\nb\nc" at offset 4
      // gives line 3.
      int limit = System.Math.Min(offset, text.Length);
      for (int i = 0; i < limit; i++)
      {
        line += text[i] == '\n' ? 1 : 0;
      }

      return line;
    }
  }

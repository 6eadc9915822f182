using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// The model insertion preview (ModelInsertionPreviewView): the lines of the model after the insertion, the lines it
/// removes, a warning when the plan fails or changes nothing, the Experimental paragraph that receives the text and
/// "don't ask again". Choosing another paragraph or changing the options plans again.
/// </summary>
public sealed partial class ModelInsertionPreviewViewModel : ViewModelBase
{
    private readonly Func<int?, Task<ModelInsertionPlan>> planner;
    private bool paragraphChosen;

    public ModelInsertionPreviewViewModel(string body, IReadOnlyList<string> labels, int selected, ViewModelBase? options,
        Func<int?, Task<ModelInsertionPlan>> planner, bool canSkipPreview)
    {
        this.planner = planner ?? throw new ArgumentNullException(nameof(planner));
        Summary = body;
        ParagraphChoices = labels;
        ExtraContent = options;
        CanSkipPreview = canSkipPreview;
        selectedParagraphIndex = selected;
        // The user's choice of paragraph is planned again; the request's own target stands until then.
        this.WhenAnyValue(x => x.SelectedParagraphIndex).Skip(1).Subscribe(async _ =>
        {
            paragraphChosen = true;
            await RefreshAsync();
        });
        // A change of the options (the producer's settings) is planned again too, so the preview and the plan applied follow them.
        options?.Changed.Subscribe(async _ => await RefreshAsync());
    }

    public string Summary { get; }

    public IReadOnlyList<string> ParagraphChoices { get; }

    public bool HasParagraphChoices => ParagraphChoices.Count > 0;

    [Reactive]
    private int selectedParagraphIndex;

    /// <summary>The paragraph the user chose, or null while the request's own target stands.</summary>
    public int? ExperimentalIndex => paragraphChosen && HasParagraphChoices && SelectedParagraphIndex >= 0 ? SelectedParagraphIndex : null;

    public ViewModelBase? ExtraContent { get; }

    public bool HasExtraContent => ExtraContent is not null;

    public bool CanSkipPreview { get; }

    [Reactive]
    private bool dontAskAgain;

    [Reactive]
    private ModelInsertionPlan? plan;

    [Reactive]
    private string resultText = string.Empty;

    [Reactive]
    private string? removedText;

    [Reactive]
    private bool hasRemovedText;

    [Reactive]
    private string? warningText;

    [Reactive]
    private bool hasWarning;

    public async Task RefreshAsync()
    {
        var next = await planner(ExperimentalIndex);
        Plan = next;
        ResultText = next.NewText;
        RemovedText = next.RemovedText;
        HasRemovedText = !string.IsNullOrEmpty(next.RemovedText);
        WarningText = !next.Ok ? next.Reason : next.NoChange ? next.Summary : null;
        HasWarning = WarningText is not null;
    }
}

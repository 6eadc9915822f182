using Brivirel.Models.Basic;

namespace Brivirel.ViewModels.Base;

/// <summary>
/// Inserts generated model text into the selected work's inscription.
/// </summary>
public interface IModelInsertionHost {

    IObservable<bool> CanInsertChanges { get; }

    IObservable<string> BlockedReasonChanges { get; }

    /// <summary>True when the request was written into the model.</summary>
    Task<bool> InsertAsync(ModelInsertionRequest request, ModelInsertionPreviewOptions? options = null);

    /// <summary>Replaces the whole model text; summary is the notice shown after the change.</summary>
    Task<bool> ApplyFullTextAsync(string newText, string summary, string? noChangeSummary = null);
}

using Brivirel.Business.Files;

namespace Brivirel.ViewModels.Pelrenia;

public partial class PelreniaEditorViewModel
{
    /// <summary>
    /// Writes one queued save through the controller. A disk text the editor has not seen (the agent
    /// wrote meanwhile) refuses the write and comes back as an outside change, so the editor shows the
    /// Load/Keep choice; forced over such a text, that text was backed up first.
    /// </summary>
    private InscriptionWriteOutcome WriteInscriptionThroughGate(InscriptionSaveRequest request, bool force)
    {
        var outcome = inscriptionSync.Write(request.FilePath, request.Text, SinFileManager!.WriteTXT, out var otherText, force);

        if (outcome == InscriptionWriteOutcome.Written)
        {
            saveQueue.MarkWritten(request);
            if (otherText != null)
                NotifyAgentVersionBackedUp();
        }
        else if (outcome == InscriptionWriteOutcome.Conflict && otherText != null)
            deferredInscriptionChanges.OnNext(new ExternalInscriptionChange(request.FilePath, otherText, DateTime.UtcNow));

        return outcome;
    }

    /// <summary>
    /// Keeps the editor's text over the agent's version: it is written back, the agent's text backed up.
    /// </summary>
    private void KeepEditorText()
    {
        var file = SinFileManager!.GetPathFile();
        var text = documentEditor!.GetText();

        if (inscriptionSync.KeepEditorText(file, text, SinFileManager.WriteTXT, out var otherText) != InscriptionWriteOutcome.Written)
        {
            AddNotification(BaseLibrary.GOSMessageType.Warning, "Your text could not be saved now: the model file is in use. Try again.", true);
            return;
        }

        saveQueue.Reset(text, file);
        HasPendingExternalConflict = false;
        ExternalChangeNotice = null;
        if (otherText != null)
            NotifyAgentVersionBackedUp();
    }

    /// <summary>
    /// Replaces the active work's model with <paramref name="inscription"/> and saves it at once; false when
    /// no work model is open or the text could not be saved.
    /// </summary>
    private async Task<bool> TryReplaceWorkInscriptionAndSaveAsync(string inscription)
    {
        if (!await EnsureWorkDocumentAsync())
            return false;

        SetPelreniaText(inscription);
        SaveCurrentDocumentText();
        return !saveQueue.HasUnsaved;
    }
}

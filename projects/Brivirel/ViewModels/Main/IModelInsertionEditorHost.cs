using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Pelrenia;

namespace Brivirel.ViewModels.Main
{
    // What the model-insertion machinery asks of the window: live model-editor reads,
    // the preview settings and dialog, and the UI tail (ShowModel + notify).
    public interface IModelInsertionEditorHost
    {
        /// <summary>
        /// CanWriteNow and BlockedReasonNow are snapshots; the Changes streams are for tracking
        /// them over time.
        /// </summary>
        bool CanWriteNow { get; }

        IObservable<bool> CanWriteChanges { get; }

        IObservable<string?> BlockedReasonChanges { get; }

        string? BlockedReasonNow { get; }

        IModelEditTarget Editor { get; }

        void ShowModel();

        /// <summary>
        /// The preview setting is stored per insertion action.
        /// </summary>
        bool GetPreview(ModelInsertionAction action);

        void SetPreview(ModelInsertionAction action, bool value);

        /// <summary>
        /// The result can be null as well as true or false.
        /// </summary>
        Task<bool?> ShowPreviewAsync(ModelInsertionPreviewViewModel preview, string title);

        void Notify(byte severity, string message);

        void Notify(byte severity, string message, string? actionText, Action? action);
    }
}

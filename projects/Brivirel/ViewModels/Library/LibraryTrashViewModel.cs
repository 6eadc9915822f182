/*
 * Lists trash entries, lets the user restore or permanently delete them one row at a time, and
 * purges old ones. LoadAsync reads the trash on a worker thread and keeps agent-deleted items plus
 * those deleted within thirty days. It fills Items newest first, and PurgeAndLoadAsync purges
 * before calling it. The restore and delete commands remove a row from Items only when the trash
 * reports success, and they keep IsEmpty in step with Items. A restored project, experiment or
 * work triggers a library reload only after SetReloadLibrary has supplied one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid

using BaseLibrary;
using BaseLibrary.DependencyInjection;
using SolteLin;
using ElmeVex;
using EvroMex;

using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using Brivirel.Business.Files;
using Brivirel.ViewModels.Base;



namespace Brivirel.ViewModels.Library
{
    /// <summary>
    /// Browser over <see cref="ILibraryTrash"/>. Deleted items can be restored or deleted for good;
    /// items older than thirty days are purged.
    /// </summary>
    public partial class LibraryTrashViewModel:ViewModelPageBase
    {
        #region Constructor

        public LibraryTrashViewModel() : this(null)
        {

        }

        public LibraryTrashViewModel(
            // Library
            ILibraryTrash? _trash,
            // Files
            IFilesBusiness? _filesBusiness = null,
            TimeProvider? _clock=null,
            // Services
            IDialogService?    dialog        = null,
            IGOSNotification?  notification  = null,
            IExceptionServices? exceptionServices = null,
            ICopyTextClipboard? textClipboard = null
            ):base(dialog,notification,exceptionServices,textClipboard)
        {
            // Each dependency not passed in is taken from the container. The clock falls back to
            // the system clock, which drives both the thirty-day cutoff and the age texts of the
            // rows.
            trash = _trash ?? Locator.ConstantContainer.Resolve<ILibraryTrash>();
            filesBusiness = _filesBusiness ?? Locator.ConstantContainer.Resolve<IFilesBusiness>();
            clock = _clock ?? TimeProvider.System;

            // The restore and delete commands receive the row they act on as their parameter.
            // RefreshCommand only reloads and does not purge.
            RestoreCommand          = TrackCommand(ReactiveCommand.CreateFromTask<TrashItemViewModel>(RestoreAsync));
            DeletePermanentlyCommand = TrackCommand(ReactiveCommand.CreateFromTask<TrashItemViewModel>(DeletePermanentlyAsync));
            RefreshCommand          = TrackCommand(ReactiveCommand.CreateFromTask(LoadAsync));
        }


        #endregion


        #region Properties
        readonly ILibraryTrash trash;
        readonly IFilesBusiness filesBusiness;
        readonly  TimeProvider clock = TimeProvider.System;

        public ObservableCollection<TrashItemViewModel> Items { get; } = new ObservableCollection<TrashItemViewModel>();

        /// <summary>
        /// Starts true, so the page reads as empty until the first load has run.
        /// </summary>
        [Reactive]
        bool isEmpty = true;

        public ReactiveCommand<TrashItemViewModel, Unit> RestoreCommand { get; }
        public ReactiveCommand<TrashItemViewModel, Unit> DeletePermanentlyCommand { get; }
        public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
        #endregion

        /// <summary>
        /// Stays null until SetReloadLibrary is called, and RestoreAsync skips the reload while it
        /// is null.
        /// </summary>
        Func<Task> reloadLibrary;

        /// <summary>
        /// Called after a project, experiment or work was restored, so the library re-reads.
        /// </summary>
        public void SetReloadLibrary(Func<Task> reload) => reloadLibrary = reload;

        public async Task LoadAsync()
        {
            // With no trash available the page simply shows as empty.
            if (trash == null)
            {
                IsEmpty = true;
                return;
            }
            // Example: an item deleted 31 days ago is dropped unless ByAgent is set, while one
            // deleted 29 days ago stays.
            IReadOnlyList<LibraryTrashItem> all =
                await Task.Run(() => trash.List().Where(x => x.ByAgent || x.DeletedAtUtc >= clock.GetUtcNow().UtcDateTime - TimeSpan.FromDays(30)).ToList());

            // Items is rebuilt from scratch on each load, so rows no longer in the trash
            // disappear.
            Items.Clear();
            // Newest deletions come first, and each row computes its age text against the current
            // time.
            foreach (LibraryTrashItem item in all.OrderByDescending(x => x.DeletedAtUtc))
                Items.Add(new TrashItemViewModel(item, clock.GetUtcNow().UtcDateTime));
            IsEmpty = Items.Count == 0;
        }

        /// <summary>
        /// Empties everything older than thirty days, then reloads the list.
        /// </summary>
        public async Task PurgeAndLoadAsync()
        {
            if (trash == null)
                return;

            // Purging first means purged items never reach the reloaded list.
            await Task.Run(() => trash.PurgeOlderThan(TimeSpan.FromDays(30)));
            await LoadAsync();
        }

        /// <summary>
        /// A data file restores through <see cref="IFilesBusiness"/>; everything else through the
        /// trash itself.
        /// </summary>
        async Task RestoreAsync(TrashItemViewModel row)
        {
            if (trash == null || row == null)
                return;
            LibraryTrashItem item = row.Item;

            GOSResult result;
            // Only data files go through the files business, and only when one is available;
            // everything else is restored by the trash.
            if (item.Kind==LibraryTrashKind.DataFiles && filesBusiness != null)
                result = await Task.Run(() => filesBusiness.RestoreFromTrash(trash, item));
            else
                result = await Task.Run(() => trash.Restore(item));

            // On failure the result becomes a notification, and the row stays so the user can
            // retry.
            if (!result.Success)
            {
                AddNotifierFromResult(result, false);
                return;
            }

            Items.Remove(row);
            IsEmpty = Items.Count == 0;
            AddNotification(GOSMessageType.Information, "\"" + item.Title + "\" was restored.", true);

            // Data files are left out of the reload because the library tree is rebuilt only for
            // projects, experiments and works.
            if (item.Kind != LibraryTrashKind.DataFiles && reloadLibrary != null)
                await reloadLibrary();
        }

        async Task DeletePermanentlyAsync(TrashItemViewModel row)
        {
            if (trash == null || row == null)
                return;

            bool? confirm = await NamedConfirmDialog(DeletePermanentlyText(row.Title),
                "Delete permanently", "Keep");
            // A dismissed dialog returns null and is treated like Keep.
            if (confirm!=true)
                return;

            GOSResult result = await Task.Run(() => trash.DeletePermanently(row.Item));
            if (!result.Success)
            {
                AddNotifierFromResult(result, false);
                return;
            }

            // The row is removed locally instead of reloading, so the rest of the list keeps its
            // order.
            Items.Remove(row);
            IsEmpty = Items.Count == 0;
        }

        /// <summary>The confirmation text for a permanent delete.</summary>
        internal static string DeletePermanentlyText(string title) =>
            string.IsNullOrWhiteSpace(title)
                ? "This item will be deleted for good. It cannot be restored."
                : "\"" + title + "\" will be deleted for good. It cannot be restored.";
    }
}

using Unit = ReactiveUI.Primitives.RxVoid;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Tools.Diffractometer.Options;
using Brivirel.ViewModels.Tools.Selection;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

/// <summary>
/// The ``Diffractometer Library`` tool window: the built-in factory presets, and the diffractometers saved
/// in the project's library folder, shown together in one list.
/// →<br/>
/// The faults of its commands, and those of a reload started by <see cref="SetLibraryFolder"/>, are reported
/// on its own <see cref="Faults"/> stream.
/// </summary>
public sealed partial class DiffractometerLibraryViewModel : ViewModelBase
{
    private static readonly IReadOnlyList<SavedDiffractometerListing> Factory =
        [.. DiffractometerFactoryPresets.All.Select(entry => new SavedDiffractometerListing(null, entry, null))];

    private static readonly Tuple<List<string>, string>[] ImportTypes =
        [Tuple.Create(new List<string> {"diffractometer.json", "json"}, "Saved diffractometer")];

    private static readonly Tuple<List<string>, string>[] ExportTypes =
        [Tuple.Create(new List<string> {"diffractometer.json"}, "Saved diffractometer")];

    private readonly IDiffractometerLibraryService service;
    private readonly Func<DiffractometerOptionsState> currentOptions;
    private readonly Action<DiffractometerOptionsState>? apply;
    private readonly ElmeVex.IDialogService? dialog;
    private readonly BaseLibrary.IUIThreadServices? ui;
    private readonly ISelectionLoad? selection;
    private readonly Subject<Exception> faults = new();
    private SavedDiffractometer? settledFactory;
    private DiffractometerOptionsState? settledOptions;

    [Reactive]
    private string brand = string.Empty;

    [Reactive]
    private string model = string.Empty;

    [Reactive]
    private string tag = string.Empty;

    [Reactive(SetModifier = AccessModifier.Private)]
    private string? libraryFolder;

    [Reactive(SetModifier = AccessModifier.Private)]
    private string? currentPath;

    [Reactive(SetModifier = AccessModifier.Private)]
    private string status = string.Empty;

    [Reactive(SetModifier = AccessModifier.Private)]
    private IReadOnlyList<SavedDiffractometerListing> presets = Factory;

    [Reactive]
    private SavedDiffractometerListing? selectedPreset;

    public Task ReloadTask { get; private set; } = Task.CompletedTask;

    /// <summary>
    /// Builds the window.
    /// →<br/>
    /// Selecting a row loads it only when <paramref name="apply"/>, <paramref name="ui"/> and
    /// <paramref name="selectionScheduler"/> are all given; the selection load then comes from
    /// <paramref name="selectionLoads"/>, the registered factory, or a new <see cref="SelectionLoadFactory"/>.
    /// </summary>
    public DiffractometerLibraryViewModel(IDiffractometerLibraryService service,
                                          Func<DiffractometerOptionsState> currentOptions,
                                          Action<DiffractometerOptionsState>? apply = null,
                                          ElmeVex.IDialogService? dialog = null,
                                          BaseLibrary.IUIThreadServices? ui = null,
                                          IScheduler? selectionScheduler = null,
                                          ISelectionLoadFactory? selectionLoads = null)
    {
        ArgumentNullException.ThrowIfNull(service);
        ArgumentNullException.ThrowIfNull(currentOptions);

        this.service = service;
        this.currentOptions = currentOptions;
        this.apply = apply;
        // An absent dialog service is looked up in the container; if that also gives null, delete,
        // import and export do nothing and loads never ask.
        this.dialog = dialog ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ElmeVex.IDialogService>();
        this.ui = ui;
        if (apply is not null
            && ui is not null
            && selectionScheduler is not null)
        {
            // The selection is built only when loads can be applied on the UI thread; otherwise
            // SelectedPreset changes never load anything.
            this.selection = (selectionLoads
                              ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<ISelectionLoadFactory>()
                              ?? new SelectionLoadFactory())
                .Create(selectionScheduler,
                        ui,
                        ConfirmReplaceAsync,
                        delegate
                        {
                            // A declined load restores the row the settled state came from; done
                            // quietly so that restoring it is not itself taken for a new selection
                            // to load.
                            this.selection!.Quietly(delegate { SelectedPreset = SettledListing(); });
                        },
                        faults);
            this.selection.Watch(this
                .WhenAnyValue(x => x.SelectedPreset)
                .Select(
                    delegate (SavedDiffractometerListing? listing)
                    {
                        // Rows that cannot be read map to null, so selecting one never starts a
                        // load.
                        return listing is null || !listing.IsReadable
                            ? null
                            : listing;
                    }),
                IsSelectionSettled,
                delegate { return ui.RunOnUIThreadAsync(Load);});
        }

        // Saving and renaming need both a folder and a non-blank model name.
        var hasFolder = this
            .WhenAnyValue(x => x.LibraryFolder, x => x.Model,
                          (folder, model) => !string.IsNullOrWhiteSpace(folder)
                                             && !string.IsNullOrWhiteSpace(model));

        SaveCommand = ReactiveCommand.CreateFromTask(() => SaveAsync(asNew: false),
                                                     hasFolder);
        SaveAsCommand = ReactiveCommand.CreateFromTask(() => SaveAsync(asNew: true),
                                                       hasFolder);

        var selectedListing = this
            .WhenAnyValue(x => x.SelectedPreset);
        var inAFolder = this
            .WhenAnyValue(x => x.LibraryFolder)
            .Select(
                delegate (string? folder)
                {
                    return folder is not null;
                });
        var fileItem = selectedListing
            .Select(
                delegate (SavedDiffractometerListing? listing)
                {
                    return listing is not null
                        && !listing.IsFactory
                        && listing.IsReadable;
                });
        LoadCommand = ReactiveCommand.Create(Load,
                                             selectedListing
                                                .Select(
                                                    delegate (SavedDiffractometerListing? listing)
                                                    {
                                                        return apply is not null
                                                            && listing is not null
                                                            && listing.IsReadable;
                                                    }));
        RenameCommand = ReactiveCommand.CreateFromTask(RenameAsync,
                                                       fileItem.CombineLatest(hasFolder, delegate (bool file, bool save) { return file && save; }));
        DeleteCommand = ReactiveCommand.CreateFromTask(DeleteAsync,
                                                       selectedListing
                                                            .CombineLatest(inAFolder,
                                                                           delegate (SavedDiffractometerListing? listing, bool folder)
                                                                           {
                                                                               // Any non-factory row can be deleted, even one that
                                                                               // cannot be read, unlike rename and export.
                                                                               return folder && listing is not null && !listing.IsFactory;
                                                                           }));
        ImportCommand = ReactiveCommand.CreateFromTask(ImportAsync,
                                                       inAFolder);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync,
                                                       fileItem);
    }

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }

    public ReactiveCommand<Unit, Unit> SaveAsCommand { get; }

    public ReactiveCommand<Unit, Unit> LoadCommand { get; }

    public ReactiveCommand<Unit, Unit> RenameCommand { get; }

    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

    public ReactiveCommand<Unit, Unit> ImportCommand { get; }

    public ReactiveCommand<Unit, Unit> ExportCommand { get; }

    // The faults of every command here, together with those reported on the window's own stream.
    public IObservable<Exception> Faults
        => Observable.Merge(SaveCommand.ThrownExceptions,
                            SaveAsCommand.ThrownExceptions,
                            LoadCommand.ThrownExceptions,
                            RenameCommand.ThrownExceptions,
                            DeleteCommand.ThrownExceptions,
                            ImportCommand.ThrownExceptions,
                            ExportCommand.ThrownExceptions,
                            faults);

    /// <summary>
    /// Sets the project's library folder and lists what is in it.
    /// →<br/>
    /// The listing runs as <see cref="ReloadTask"/>; a fault it raises lands on <see cref="Faults"/>.
    /// </summary>
    public void SetLibraryFolder(string? folder)
    {
        // Blank or whitespace input means no folder at all.
        string? resolved = string.IsNullOrWhiteSpace(folder) ? null : folder;

        // Setting the same folder again is a no-op, so it neither clears CurrentPath nor starts
        // another listing.
        if (string.Equals(resolved, LibraryFolder, StringComparison.Ordinal))
        {
            return;
        }

        LibraryFolder = resolved;
        // A path loaded from the old folder does not belong to the new one.
        CurrentPath = null;
        // The listing starts without being awaited; its failures go to faults rather than being
        // thrown here.
        ReloadTask = ReloadReportingAsync();
    }

    async Task SaveAsync(bool asNew)
    {
        var library = LibraryFolder;
        if (library is null)
        {
            return;
        }

        var entry = SavedDiffractometer.Of(Brand, Model, Tag, currentOptions());
        // Captured before the await, so the save targets the file loaded when the command started.
        var current = CurrentPath;

        try
        {
            // Off the calling thread, so writing the file does not stall it; the reload runs after the write.
            var path = await Task.Run(() => asNew
                        ? service.SaveAs(library, entry)
                        : service.Save(library, entry, current));
            CurrentPath = path;
            // After a save the state belongs to the file, not to any factory preset it may have
            // started from.
            settledFactory = null;
            // The saved options become the baseline, so a later load does not ask about edits that
            // are now on disk.
            settledOptions = entry.Options;
            Status = "Saved to " + Path.GetRelativePath(library, path);
            await ReloadAsync(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Status = "Not saved: " + exception.Message;
        }
    }

    void Load()
    {
        if (apply is null || SelectedPreset is not { Entry: { } entry } listing)
        {
            return;
        }

        // The schematic is carried over from the current options rather than taken from the entry.
        apply(entry.Options with {Schematic = currentOptions().Schematic});

        (Brand, Model, Tag) = (entry.Brand, entry.Model, entry.Tag);
        CurrentPath = listing.Path;
        // Only a factory row keeps its entry; a file row is found again through CurrentPath.
        settledFactory = listing.IsFactory ? entry : null;
        SettleOptions();
        Status = "Loaded " + listing.Label;
    }

    /// <summary>
    /// Accepts the options as they stand, neither applying nor reverting them.
    /// →<br/>
    /// Edits are counted against the options settled here, when a load asks whether to replace them.
    /// </summary>
    public void SettleOptions()
    {
        settledOptions = currentOptions();
    }

    /// <summary>
    /// Cancels everything this window has running.
    /// </summary>
    public void Close()
    {
        selection?.Dispose();
    }

    // Whether the instrument options differ from the settled ones, leaving out the schematic and the
    // goniometer's two-theta.
    // ReSharper disable once MemberCanBePrivate.Global
    internal bool OptionsEdited()
    {
        // With nothing settled yet, the options never count as edited, so the first load goes
        // ahead without asking.
        return settledOptions is { } settled && Instrument(settled) != Instrument(currentOptions());
    }

    static DiffractometerOptionsState Instrument(DiffractometerOptionsState state)
    {
        // Schematic and two-theta are reset to their defaults on both sides, so changing only
        // those never counts as an edit.
        return state with
               {
                   Schematic = new (),
                   Goniometer = state.Goniometer
                                     with {TwoThetaDeg = new GoniometerOptions().TwoThetaDeg},
               };
    }

    // The row the settled state came from, for the selection to return to when a load is declined: by the
    // path it was loaded from, otherwise by the factory entry it was loaded from.
    SavedDiffractometerListing? SettledListing()
    {
        if (CurrentPath is { } path)
        {
            // Saved rows are rebuilt on every reload, so they are found again by path rather than
            // by reference.
            return Presets.FirstOrDefault(
                listing => listing.Path is { } loaded && SamePath(loaded, path));
        }

        // Factory rows are matched by reference, since they are built once in Factory and have no
        // path.
        return settledFactory is { } factory
                   ? Presets.FirstOrDefault(listing => ReferenceEquals(listing.Entry, factory))
                   : null;
    }

    bool IsSelectionSettled()
    {
        // Settled when the selected row is the one the current state was loaded or saved from: a
        // file row by path, a factory row by the same entry instance with no path loaded. No
        // selection counts as settled.
        return SelectedPreset switch
               {
                   {Path: {} path} => CurrentPath is {} loaded
                                      && SamePath(path, loaded),
                   {Entry: {} entry} => CurrentPath is null && ReferenceEquals(entry, settledFactory),
                   _ => true,
               };
    }

    // Confirms replacing the options on screen before a row is loaded, but only when they were edited since
    // they were settled. With no dialog service or UI thread service there is nothing to ask in, so the load
    // goes ahead.
    async Task<bool> ConfirmReplaceAsync()
    {
        if (dialog is null || ui is null)
        {
            return true;
        }

        // Both the edit check and the label read view-model state, so they are taken together on
        // the UI thread; the dialog itself is awaited afterwards.
        var (edited, label) = await ui.RunOnUIThreadAsync(() => (OptionsEdited(), SelectedPreset?.Label));
        if (!edited)
        {
            return true;
        }

        // A dismissed dialog gives null, which counts as "Keep", so the options on screen are
        // never replaced without an explicit answer.
        return await dialog.ConfirmDialog("Replace the diffractometer options on screen with " + label + "?",
                                          ["Replace", "Keep"]) ?? false;
    }

    async Task RenameAsync()
    {
        if (LibraryFolder is not { } library
            || SelectedPreset?.Path is not { } path)
        {
            return;
        }

        // Read before leaving the UI thread, so the rename uses the fields as they stood when it
        // was asked for.
        var (brand, model, tag) = (Brand, Model, Tag);

        try
        {
            // Off the calling thread, as the saves are; it completes before the reload lists the folder.
            var renamed = await Task.Run(() => service.Rename(library, path, brand, model, tag));
            // CurrentPath follows the file only when the renamed file is the one loaded; otherwise
            // it stays as it was.
            if (CurrentPath is { } loaded && SamePath(loaded, path))
            {
                CurrentPath = renamed;
            }

            Status = "Renamed to " + Path.GetRelativePath(library, renamed);
            await ReloadAsync(renamed);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                                                     or InvalidDataException)
        {
            Status = "Not renamed: " + exception.Message;
        }
    }

    async Task DeleteAsync()
    {
        if (LibraryFolder is null
            || SelectedPreset is not { Path: { } path } listing
            || dialog is null)
        {
            return;
        }

        switch (await dialog.ConfirmDialog("Delete " + listing.Label + " from the library?",
                                           ["Delete", "Cancel"]))
        {
            case not true:
                return;
        }

        try
        {
            await Task.Run(() => service.Delete(path));
            // Forgetting a deleted file that was loaded keeps SettledListing from pointing at a
            // row that no longer exists.
            if (CurrentPath is { } loaded && SamePath(loaded, path))
            {
                CurrentPath = null;
            }

            Status = "Deleted " + listing.Label;
            // Cleared quietly, so the selection does not take it for a load.
            Quietly(delegate { SelectedPreset = null; });
            await ReloadAsync(null);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Status = "Not deleted: " + exception.Message;
        }
    }

    async Task ImportAsync()
    {
        if (LibraryFolder is not { } library
            || dialog is null)
        {
            return;
        }

        var opened = await dialog.OpenFile(ImportTypes);
        // Only the first chosen file is imported; an empty or cancelled choice ends here.
        if (opened is not [{ } source, ..] || string.IsNullOrWhiteSpace(source))
        {
            return;
        }

        try
        {
            var imported = await Task.Run(() => service.Import(library, source));
            Status = "Imported to " + Path.GetRelativePath(library, imported);
            await ReloadAsync(null);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
                                                     or InvalidDataException)
        {
            Status = "Not imported: " + exception.Message;
        }
    }

    async Task ExportAsync()
    {
        if (SelectedPreset?.Path is not { } path
            || dialog is null)
        {
            return;
        }

        var destination = await dialog.SaveFile(ExportTypes,
                                                defaultFileName: Path.GetFileName(path));

        if (string.IsNullOrWhiteSpace(destination))
        {
            return;
        }

        try
        {
            await Task.Run(() => service.Export(path, destination));
            Status = "Exported to " + destination;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            Status = "Not exported: " + exception.Message;
        }
    }

    // A reload that fails lands on the Faults stream.
    async Task ReloadReportingAsync()
    {
        try
        {
            await ReloadAsync(null);
        }
        catch (Exception exception)
        {
            faults.OnNext(exception);
        }
    }

    // Lists the folder off the calling thread and swaps in the whole listing, then selects
    // <paramref name="select"/> when given, otherwise the row previously selected, by its path.
    async Task ReloadAsync(string? select)
    {
        var library = LibraryFolder;

        var saved = Array.Empty<SavedDiffractometerListing>() as IReadOnlyList<SavedDiffractometerListing>;
        if (library is not null)
        {
            try
            {
                // A null listing from the service is treated as an empty folder.
                saved = await Task.Run(() => service.List(library)) ?? Array.Empty<SavedDiffractometerListing>();
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                // A listing that fails still leaves the factory presets shown, with no saved rows.
                Status = "The library could not be listed: " + exception.Message;
            }
        }

        // The folder changed while it was being listed: the listing belongs to another folder.
        if (!string.Equals(library, LibraryFolder, StringComparison.Ordinal))
        {
            return;
        }

        var previous = SelectedPreset;
        // An explicit path wins over the old selection, so after a save or rename the written file
        // is the one selected.
        var keep = select ?? previous?.Path;

        // The list and the selection are swapped under one quiet write, so rebuilding the rows
        // never starts a load or asks to replace the options.
        Quietly(delegate
                {
                    Presets = [.. Factory, .. saved];
                    SelectedPreset = keep is not null
                                         ? Presets.FirstOrDefault(
                                             listing => listing.Path is {} loaded && SamePath(loaded, keep))
                                           // A factory row has no path, so it stays selected as it was.
                                           : previous is {IsFactory: true}
                                               ? previous
                                               : null;
                });
    }

    // Through the selection where there is one, otherwise straight through.
    void Quietly(Action write)
    {
        if (selection is null)
        {
            write();
            return;
        }

        selection.Quietly(write);
    }

    // By full path, ignoring case.
    static bool SamePath(string a, string b)
    {
        // Full paths make relative and absolute spellings of one file compare equal.
        return string.Equals(Path.GetFullPath(a), Path.GetFullPath(b), StringComparison.OrdinalIgnoreCase);
    }
}

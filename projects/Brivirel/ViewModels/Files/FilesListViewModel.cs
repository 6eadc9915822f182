using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Files;
using Brivirel.Models.Basic;
using Brivirel.Models.Files;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid

namespace Brivirel.ViewModels.Files;

/// <summary>
/// The list of files of the active work (FilesListView): import, export, copy, delete (to the library's
/// recycle bin), rename and new text files; filters by type; and, for the selected data or CIF files, their
/// use in the model. The file operations go through FilesBusiness, which keeps the list.
/// </summary>
public partial class FilesListViewModel : ViewModelPageBase
{
    private readonly IFilesListToFiles owner;
    private readonly IFilesBusiness filesBusiness;
    private readonly IFileServices fileServices;
    private readonly Func<IModelInsertionHost?> modelInsertion;
    private readonly Subject<IReadOnlyList<FileWorkInfo>> changeSelectedFiles = new();

    /// <summary>The files of the work the filters let through; the view's grid shows them.</summary>
    public ObservableCollection<FileWorkInfo> FilesToShow { get; } = new();

    [Reactive] public partial IReadOnlyList<FileWorkInfo> SelectedFiles { get; private set; } = Array.Empty<FileWorkInfo>();

    /// <summary>The same selection again, once its files were read anew (after a reload).</summary>
    public IObservable<IReadOnlyList<FileWorkInfo>> ChangeSelectedFiles => changeSelectedFiles;

    [Reactive] public partial bool ShowModelFiles { get; set; } = true;
    [Reactive] public partial bool ShowDataFiles { get; set; } = true;
    [Reactive] public partial bool ShowTextFiles { get; set; } = true;
    [Reactive] public partial bool ShowImageFiles { get; set; } = true;
    [Reactive] public partial bool ShowOtherFiles { get; set; } = true;

    [Reactive] public partial bool IsWorkSelected { get; private set; }
    /// <summary>One data file is selected: its corrections and its Experimental inscription.</summary>
    [Reactive] public partial bool IsModelSelected { get; private set; }
    /// <summary>CIF files alone are selected: their phases go into the model.</summary>
    [Reactive] public partial bool IsDiffractogramSelected { get; private set; }
    [Reactive] public partial bool NoFilesToShow { get; private set; }
    [Reactive] public partial bool IsUpdatingFileToShow { get; private set; }

    /// <summary>What the last operation left to say (problems of an import, a correction written).</summary>
    [Reactive] public partial string MTResult { get; private set; } = string.Empty;
    /// <summary>Why "Use in model" cannot run now; empty when it can.</summary>
    [Reactive] public partial string MTChangeDataResult { get; private set; } = string.Empty;
    /// <summary>Why "Add phase to model" cannot run now; empty when it can.</summary>
    [Reactive] public partial string MTModelAddPhaseResult { get; private set; } = string.Empty;

    /// <summary>Data correction: the shift of the horizontal axis (2θ) and of the intensities.</summary>
    [Reactive] public partial string ChangeDataL { get; set; } = string.Empty;
    [Reactive] public partial string ChangeDataU { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> ImportFilesToWorkCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportFilesCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyFilesCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteFilesCommand { get; }
    public ReactiveCommand<Unit, Unit> RenameFilesCommand { get; }
    public ReactiveCommand<Unit, Unit> AddTextFileCommand { get; }
    public ReactiveCommand<Unit, Unit> ShowAllFilesCommand { get; }
    public ReactiveCommand<Unit, Unit> UpdateFileToShowCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenFileInDefaultProgramCommand { get; }
    public ReactiveCommand<Unit, Unit> ModelNormalizeCellCommand { get; }
    public ReactiveCommand<Unit, Unit> ApplyModelChangeDataCommand { get; }
    public ReactiveCommand<Unit, Unit> AddModelPhaseCommand { get; }
    public ReactiveCommand<Unit, Unit> ChangeDataCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyAsPelreniaCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyDiffractogramAsPelreniaCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenDirectoryInExplorerCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenFilePelreniaInProgramCommand { get; }

    public FilesListViewModel(IFilesListToFiles owner, IFilesBusiness? filesBusiness = null, IFileServices? fileServices = null,
        Func<IModelInsertionHost?>? modelInsertion = null)
    {
        this.owner = owner;
        this.filesBusiness = filesBusiness ?? Locator.ConstantContainer.Resolve<IFilesBusiness>() ?? new FilesBusiness();
        this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>();
        this.modelInsertion = modelInsertion ?? (() => ModelInsertionHostAccess.Resolve(null));
        // The business calls back to refresh the list, to ask replace/keep both/cancel and to copy imported text.
        this.filesBusiness.SetInitialAction(() => uiThreadServices.RunOnUIThread(UpdateFileToShow),
            (message, _) => ThreeChoiceDialog(message, "Replace", "Keep both", "Cancel"), CopyToClipBoard);

        var hasWork = this.WhenAnyValue(x => x.IsWorkSelected);
        var hasSelection = this.WhenAnyValue(x => x.SelectedFiles).Select(x => x.Count > 0);
        var oneSelected = this.WhenAnyValue(x => x.SelectedFiles).Select(x => x.Count == 1);
        var dataSelected = this.WhenAnyValue(x => x.SelectedFiles).Select(x => x.Count > 0 && x.All(f => f.Type == FileWorkType.Data));
        var canInsert = ModelInsertionHostAccess.CanInsert(this.modelInsertion).StartWith(false);
        var blocked = ModelInsertionHostAccess.BlockedReason(this.modelInsertion).StartWith(string.Empty);

        ImportFilesToWorkCommand = TrackCommand(ReactiveCommand.CreateFromTask(ImportFilesToWorkAsync, hasWork));
        ExportFilesCommand = TrackCommand(ReactiveCommand.CreateFromTask(ExportFilesAsync, hasSelection));
        CopyFilesCommand = TrackCommand(ReactiveCommand.CreateFromTask(CopyFilesAsync, hasSelection));
        DeleteFilesCommand = TrackCommand(ReactiveCommand.CreateFromTask(DeleteFilesAsync, hasSelection));
        RenameFilesCommand = TrackCommand(ReactiveCommand.CreateFromTask(RenameFileAsync, oneSelected));
        AddTextFileCommand = TrackCommand(ReactiveCommand.CreateFromTask(AddTextFileAsync, hasWork));
        ShowAllFilesCommand = TrackCommand(ReactiveCommand.Create(() =>
        {
            ShowModelFiles = ShowDataFiles = ShowTextFiles = ShowImageFiles = ShowOtherFiles = true;
        }));
        UpdateFileToShowCommand = TrackCommand(ReactiveCommand.CreateFromTask(ReloadAsync, hasWork));
        OpenFileInDefaultProgramCommand = TrackCommand(ReactiveCommand.Create(() =>
        {
            foreach (var file in SelectedFiles)
                this.fileServices.File.OpenFile(file.GetPathFile(), AppState.OS);
        }, hasSelection));
        var modelSelected = this.WhenAnyValue(x => x.IsModelSelected);
        ModelNormalizeCellCommand = TrackCommand(ReactiveCommand.CreateFromTask(
            () => WriteDataCopyAsync("normalized", (x, y, max) => (x, 100 * y / max)), modelSelected));
        ApplyModelChangeDataCommand = TrackCommand(ReactiveCommand.CreateFromTask(() =>
        {
            double l = ReadNumber(ChangeDataL), u = ReadNumber(ChangeDataU);
            return WriteDataCopyAsync("corrected", (x, y, _) => (x + l, y + u));
        }, modelSelected));
        AddModelPhaseCommand = TrackCommand(ReactiveCommand.CreateFromTask(AddModelPhaseAsync,
            this.WhenAnyValue(x => x.IsDiffractogramSelected).CombineLatest(canInsert, (cif, insert) => cif && insert)));
        ChangeDataCommand = TrackCommand(ReactiveCommand.CreateFromTask(async () =>
        {
            await this.modelInsertion()!.InsertAsync(ModelInsertionRequest.ForDataFiles(SelectedFiles.Select(f => f.GetFullName()).ToList()));
        }, dataSelected.CombineLatest(canInsert, (data, insert) => data && insert)));
        CopyAsPelreniaCommand = TrackCommand(ReactiveCommand.CreateFromTask(() => CopyToClipBoard(string.Join(Environment.NewLine,
            SelectedFiles.Where(f => f.Type == FileWorkType.Data).Select(f => $"Experimental \"{f.GetFullName()}\""))), modelSelected));
        CopyDiffractogramAsPelreniaCommand = TrackCommand(ReactiveCommand.CreateFromTask(async () =>
        {
            var texts = await PhaseTextsAsync();
            await CopyToClipBoard(string.Join(Environment.NewLine, texts.Select(p => p.Text)));
        }, this.WhenAnyValue(x => x.IsDiffractogramSelected)));
        OpenDirectoryInExplorerCommand = TrackCommand(ReactiveCommand.Create(() =>
        {
            (Locator.ConstantContainer.Resolve<IFolderLauncher>() ?? new FolderLauncher()).TryOpenFolder(AppState.FolderWorkActive);
        }, hasWork));
        OpenFilePelreniaInProgramCommand = TrackCommand(ReactiveCommand.Create(() =>
        {
            // The work's own file as the Model page reads it (WorkFileName is the upper-case form the business compares with).
            this.fileServices.File.OpenFile(Path.Combine(AppState.FolderWorkActive, string.IsNullOrWhiteSpace(AppState.CustomFileActive)
                ? BrivirelStatic.PelreniaFileName : AppState.CustomFileActive), AppState.OS);
        }, hasWork));

        // A filter change shows the list again; the reasons the model buttons are off follow the selection and the host.
        RUIDisposables.Add(this.WhenAnyValue(x => x.ShowModelFiles, x => x.ShowDataFiles, x => x.ShowTextFiles,
                x => x.ShowImageFiles, x => x.ShowOtherFiles).Skip(1).Subscribe(_ => UpdateFileToShow()));
        RUIDisposables.Add(dataSelected.CombineLatest(blocked, (data, reason) => !data ? "Select data files of the work." : reason ?? string.Empty)
            .Subscribe(x => MTChangeDataResult = x));
        RUIDisposables.Add(this.WhenAnyValue(x => x.IsDiffractogramSelected).CombineLatest(blocked,
                (cif, reason) => !cif ? "Select CIF files of the work." : reason ?? string.Empty)
            .Subscribe(x => MTModelAddPhaseResult = x));
    }

    public void SetCrystalDatabase(ICifToCrystalDatabase crystalDatabase) => filesBusiness.SetCrystalDatabase(crystalDatabase);

    /// <summary>The grid's selection; empties hide the previews.</summary>
    public void SetSelectedFiles(IEnumerable<FileWorkInfo?> files)
    {
        SelectedFiles = files?.OfType<FileWorkInfo>().ToArray() ?? Array.Empty<FileWorkInfo>();
        IsModelSelected = SelectedFiles.Count == 1 && SelectedFiles[0].Type == FileWorkType.Data;
        IsDiffractogramSelected = SelectedFiles.Count > 0 && SelectedFiles.All(f => f.Type == FileWorkType.CIF);
    }

    /// <summary>Shows the business's files that the type filters let through (never the hidden ones).</summary>
    public void UpdateFileToShow()
    {
        var files = filesBusiness.Files.Where(f => f != null && IsShown(f.Type)).OrderBy(f => f).ToList();
        FilesToShow.Clear();
        foreach (var file in files)
            FilesToShow.Add(file);
        NoFilesToShow = IsWorkSelected && FilesToShow.Count == 0;
    }

    private bool IsShown(FileWorkType? type) => type switch
    {
        FileWorkType.Hidden => false,
        FileWorkType.Pelrenia => ShowModelFiles,
        FileWorkType.Data => ShowDataFiles,
        FileWorkType.Text or FileWorkType.XML => ShowTextFiles,
        FileWorkType.Image => ShowImageFiles,
        _ => ShowOtherFiles,
    };

    /// <summary>Copies the files into the active work (a new work's files, or files the user picked).</summary>
    public Task ImportAsync(IReadOnlyList<string> files) =>
        filesBusiness.AddFiles(AppState.FolderWorkActive, files.ToArray(), false);

    /// <summary>The names, among those given, of the work's data files.</summary>
    public IReadOnlyList<string> DataFilesAmong(IEnumerable<string> names)
    {
        var data = filesBusiness.Files.Where(f => f?.Type == FileWorkType.Data).Select(f => f.GetFullName())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        return names.Where(data.Contains).ToList();
    }

    protected override Task AfterSetPool() => WorkActiveChanged(AppState.FolderWorkActive);

    protected override async Task WorkActiveChanged(string folderWorkActive)
    {
        IsWorkSelected = !string.IsNullOrWhiteSpace(folderWorkActive) && Directory.Exists(folderWorkActive);
        filesBusiness.isCustomFolder = !string.IsNullOrWhiteSpace(AppState.CustomFileActive);
        await ReloadAsync();
    }

    /// <summary>Reads the work's folder again; the selection is kept for the files still there.</summary>
    private async Task ReloadAsync()
    {
        var selected = SelectedFiles.Select(f => f.GetPathFile()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        IsUpdatingFileToShow = true;
        try
        {
            filesBusiness.FilesLockingClear();
            if (IsWorkSelected)
                await filesBusiness.GetFilesWork(AppState.FolderWorkActive);
            UpdateFileToShow();
        }
        finally
        {
            IsUpdatingFileToShow = false;
        }
        SetSelectedFiles(filesBusiness.Files.Where(f => f != null && selected.Contains(f.GetPathFile())));
        changeSelectedFiles.OnNext(SelectedFiles);
    }

    private async Task ImportFilesToWorkAsync()
    {
        var files = await OpenFilesDialog(new[] { Tuple.Create(new List<string> { "*" }, "All files") }, AppState.LastFolderOpened, null);
        if (files?.Length > 0)
            await ImportAsync(files);
    }

    private async Task ExportFilesAsync()
    {
        string folder = await SelectFolderDialog(AppState.LastFolderOpened);
        if (string.IsNullOrWhiteSpace(folder))
            return;
        foreach (var file in SelectedFiles)
            File.Copy(file.GetPathFile(), fileServices.Name.FileNameAvailable(Path.Combine(folder, file.GetFullName())));
        AddNotification(GOSMessageType.Success, $"{SelectedFiles.Count} file(s) exported to {folder}.");
    }

    private async Task CopyFilesAsync()
    {
        foreach (var file in SelectedFiles)
            File.Copy(file.GetPathFile(), fileServices.Name.FileNameAvailable(file.GetPathFile()));
        await ReloadAsync();
    }

    /// <summary>The files go to the library's recycle bin, from which they can be restored; without one they are deleted.</summary>
    private async Task DeleteFilesAsync()
    {
        var files = SelectedFiles.ToArray();
        var trash = Locator.ConstantContainer.Resolve<ILibraryTrash>();
        var result = trash is null
            ? await filesBusiness.DeleteFiles(files)
            : await filesBusiness.MoveFilesToTrash(files, trash, AppState.WorkActiveTitle);
        if (!result.Success)
            AddNotifierFromResult(result, true);
        SetSelectedFiles(Array.Empty<FileWorkInfo>());
        UpdateFileToShow();
    }

    /// <summary>Renaming the entry renames the file on disk; the previews follow the new path.</summary>
    private async Task RenameFileAsync()
    {
        var file = SelectedFiles[0];
        string name = await GetOneTextEntryDialog("New name of the file", file.Name, "Name", false, "Rename");
        if (string.IsNullOrWhiteSpace(name))
            return;
        file.Name = name;
        owner?.SelectedFileNameChanged(file.GetPathFile(), file.Type);
    }

    private async Task AddTextFileAsync()
    {
        string name = await NamedOneEntryDialog("Name of the new text file", "New text", "Name", "Add");
        if (string.IsNullOrWhiteSpace(name))
            return;
        string path = fileServices.Name.FileNameAvailable(Path.Combine(AppState.FolderWorkActive,
            fileServices.Name.CutCharacterFileForbiden(name, true) + ".txt"));
        await fileServices.Text.WriteTXTAsync(path, string.Empty);
        filesBusiness.AddWorkInfoToFiles(path, FileWorkType.Text);
        UpdateFileToShow();
    }

    /// <summary>
    /// Writes the selected data file's points, changed by <paramref name="change"/> (which gets x, y and the
    /// highest y), into a new file of the work named after it.
    /// </summary>
    private async Task WriteDataCopyAsync(string suffix, Func<double, double, double, (double x, double y)> change)
    {
        var file = SelectedFiles[0];
        var points = file.Data?.ToArray() ?? Array.Empty<(double, double)>();
        if (points.Length == 0)
            return;
        double max = points.Max(p => p.Item2);
        string path = fileServices.Name.FileNameAvailable(Path.Combine(file.GetFolder(), $"{file.Name}_{suffix}.{file.Extension}"));
        await fileServices.Text.WriteTXTAsync(path, string.Join(Environment.NewLine, points.Select(p =>
        {
            var (x, y) = change(p.Item1, p.Item2, max);
            return string.Create(CultureInfo.InvariantCulture, $"{x} {y}");
        })));
        MTResult = $"Written to {Path.GetFileName(path)}.";
        await ReloadAsync();
    }

    private static double ReadNumber(string text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : 0;

    /// <summary>The Pelrenia phases of the selected CIF files, one fragment per file; problems go to MTResult.</summary>
    private async Task<List<PhaseFragment>> PhaseTextsAsync()
    {
        var phases = new List<PhaseFragment>();
        var problems = new List<string>();
        foreach (var file in SelectedFiles.Where(f => f.Type == FileWorkType.CIF))
        {
            var (errors, text, _) = await filesBusiness.CIFCellProcess(file.GetPathFile());
            if (errors?.Count > 0)
                problems.AddRange(errors);
            if (!string.IsNullOrWhiteSpace(text))
                phases.Add(new PhaseFragment(file.Name, text));
        }
        MTResult = string.Join(Environment.NewLine, problems);
        return phases;
    }

    private async Task AddModelPhaseAsync()
    {
        var phases = await PhaseTextsAsync();
        if (phases.Count > 0)
            await modelInsertion()!.InsertAsync(ModelInsertionRequest.ForPhases(phases));
    }
}

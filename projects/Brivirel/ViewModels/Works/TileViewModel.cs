/*
 * Shows one library entry (project, experiment or work) as a tile and keeps its display texts and
 * active flag in step with the model and a host. The main constructor hooks the entry's
 * PropertyChanged event and its Children collection to RefreshTexts, and follows the host's
 * active-work stream to set IsActive. Title and description edits, copy, delete, move and export
 * are forwarded to the host, and most commands are enabled only while the title is not blank.
 * Every subscription and command goes into one CompositeDisposable, so Dispose detaches the tile
 * from both the model and the host.
 */
using Brivirel.Models.Basic;
using Brivirel.Models.HubWorks;
using Brivirel.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reactive;
using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace Brivirel.ViewModels.Works;
public partial class TileViewModel : ViewModelBase, IDisposable
{
    private readonly CompositeDisposable _disposables = [];
    [Reactive]
    public partial bool IsActive { get; private set; }
    public WorkInfoBase? WorkInfoBase { get; set; } 
    /// <summary>
    /// ChangedWorkInfo sets these flags. A project sets both, an experiment sets only isCountWorks,
    /// and any other entry sets neither.
    /// </summary>
    public bool isCountExperiments { get; set; }
    public bool isCountWorks { get; set; }
    [Reactive]
    public partial string CountText { get; private set; } = string.Empty;
    [Reactive]
    public partial string Chi2Text { get; private set; } = string.Empty;
    [Reactive]
    public partial string ModifiedText { get; private set; } = string.Empty;
    public string Kind => LibraryEntryText.Kind(WorkInfoBase);
    public bool IsProject => WorkInfoBase is ProjectInfo;
    public bool IsExperiment => WorkInfoBase is ExperimentInfo;
    public bool IsWork => WorkInfoBase is WorkInfo;
    public InlineEdit TitleEdit { get; }
    public InlineEdit DescriptionEdit { get; }
    public ReactiveCommand<Unit, Unit> RenameCommand { get; }
    public ReactiveCommand<Unit, Unit> EditDescriptionCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit> MoveCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenFolderCommand { get; }

    /// <summary>
    /// Builds a sample project with edits that accept any text, and creates only the rename and
    /// description commands.
    /// </summary>
    public TileViewModel()
    {
        WorkInfoBase = new ProjectInfo { Title = "Title Desing", Description = "Description design", CountExperiments = 3, CountWorks = 5 };
        TitleEdit = new InlineEdit(_ => true);
        DescriptionEdit = new InlineEdit(_ => true);
        RenameCommand = ReactiveCommand.Create(() => { });
        EditDescriptionCommand = ReactiveCommand.Create(() => { });
    }

    public TileViewModel(WorkInfoBase info, ITileCommandHost host)
    {
        ArgumentNullException.ThrowIfNull(host);
        WorkInfoBase = info;
        // The flags and texts are filled once here because the handlers below only react to later
        // changes.
        ChangedWorkInfo();
        RefreshTexts();
        PropertyChangedEventHandler infoChanged = (_, args) =>
        {
            // Only Chi2 and LastModified changes affect the shown texts, so other property
            // changes, such as the title, are ignored.
            if (args.PropertyName is nameof(WorkInfo.Chi2) or nameof(WorkInfoBase.LastModified))
                RefreshTexts();
        };
        NotifyCollectionChangedEventHandler childrenChanged = (_, _) => RefreshTexts();
        // The collection is captured once so that the same instance is unsubscribed on dispose,
        // even if Children is reassigned later.
        ObservableCollection<WorkInfoBase>? children = info.Children;
        info.PropertyChanged += infoChanged;
        if (children is not null)
            children.CollectionChanged += childrenChanged;
        // Removing the handlers means that after Dispose the model no longer holds references to
        // this tile.
        _disposables.Add(Disposable.Create(() =>
        {
            info.PropertyChanged -= infoChanged;
            if (children is not null)
                children.CollectionChanged -= childrenChanged;
        }));
        // IsActive is true only when the host reports a non-null entry equal to this tile's info
        // under ==.
        _disposables.Add(host.ActiveWorkChanges.Subscribe(active => { IsActive = active is not null && active == info; }));

        // A null, empty or whitespace title disables these commands. mayNotProject adds the rule
        // that a ProjectInfo can never be moved.
        IObservable<bool> canCommand = this.WhenAnyValue(x => x.WorkInfoBase!.Title).Select(x => !string.IsNullOrWhiteSpace(x));
        IObservable<bool> mayNotProject = this.WhenAnyValue(x => x.WorkInfoBase!.Title)
            .Select(x => !string.IsNullOrWhiteSpace(x) && WorkInfoBase is not ProjectInfo);

        // A title commit reports whatever host.Rename returns, while a description commit always
        // reports success after host.Describe.
        TitleEdit = new InlineEdit(text => host.Rename(WorkInfoBase!, text));
        DescriptionEdit = new InlineEdit(text =>
        {
            host.Describe(WorkInfoBase!, text);
            return true;
        });

        RenameCommand = ReactiveCommand.Create(
            () => TitleEdit.Begin(WorkInfoBase!.Title),
            canCommand);
        EditDescriptionCommand = ReactiveCommand.Create(
            () => DescriptionEdit.Begin(WorkInfoBase!.Description),
            canCommand);
        _disposables.Add(RenameCommand);
        _disposables.Add(EditDescriptionCommand);
        CopyCommand = ReactiveCommand.CreateFromTask(
            () => host.CopyAsync(WorkInfoBase!),
            canCommand);
        // Delete has no can-execute condition, so it stays enabled even when the title is blank.
        DeleteCommand = ReactiveCommand.CreateFromTask(() => host.DeleteAsync(WorkInfoBase!));
        MoveCommand = ReactiveCommand.CreateFromTask(
            () => host.MoveAsync(WorkInfoBase!),
            mayNotProject);
        ExportCommand = ReactiveCommand.CreateFromTask(
            () => host.ExportAsync(WorkInfoBase!),
            canCommand);
        OpenFolderCommand = ReactiveCommand.Create(() =>
        {
            // Nothing happens outside dev mode or when the entry's folder does not exist on disk.
            if (WorkInfoBase is null || !BrivirelStatic.ModeDev) return;
            string path = WorkInfoBase.GetFolder();
            if (!Directory.Exists(path)) return;
            using Process process = new();
            process.StartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = path
            };
            process.Start();
        },
        canCommand);
        _disposables.Add(CopyCommand);
        _disposables.Add(DeleteCommand);
        _disposables.Add(MoveCommand);
        _disposables.Add(ExportCommand);
        _disposables.Add(OpenFolderCommand);
        // Failures from these five commands are all routed to host.ReportCommandError through a
        // single subscription.
        _disposables.Add(Observable.Merge(
            CopyCommand.ThrownExceptions,
            DeleteCommand.ThrownExceptions,
            MoveCommand.ThrownExceptions,
            ExportCommand.ThrownExceptions,
            OpenFolderCommand.ThrownExceptions)
            .Subscribe(ex => host.ReportCommandError(ex)));
    }
    /// <summary>
    /// Disposes the event detachment, the active-work subscription, the error subscription and
    /// every command that was created.
    /// </summary>
    public void Dispose() => _disposables.Dispose();
    /// <summary>
    /// Called at construction, on Chi2 or LastModified changes, and on any change to the children,
    /// so counts follow added or removed children.
    /// </summary>
    private void RefreshTexts()
    {
        CountText = LibraryEntryText.Count(WorkInfoBase);
        Chi2Text = LibraryEntryText.Chi2(WorkInfoBase);
        ModifiedText = LibraryEntryText.ModifiedDate(WorkInfoBase);
    }
    private void ChangedWorkInfo()
    {
        if (WorkInfoBase is null) return;
        if (WorkInfoBase is ProjectInfo)
        {
            isCountExperiments = true;
            isCountWorks = true;
        }
        else if (WorkInfoBase is ExperimentInfo)
        {
            isCountExperiments = false;
            isCountWorks = true;
        }
        else 
        {
            isCountExperiments = false;
            isCountWorks = false;
        }
    }
}

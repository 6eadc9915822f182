/*
 * Decides which viewer panels to show for the current file-list selection, and feeds the chosen
 * file to them. Four child view models sit in a shared slot array. Selection changes from the list
 * view model are merged, throttled and handled on the main thread. Each pass pushes a flag into
 * one subject per panel, and each subject drives a read-only bindable property. It then hands the
 * file's path or data to the viewers and moves SelectedIndex to a tab that is shown. The list view
 * model calls back through IFilesListToFiles when the selected file's name changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using BaseLibrary;
using SolteLin;
using ElmeVex;
using EvroMex;
using Brivirel.Business.Files;
using Brivirel.ViewModels.Base;
using Brivirel.Models.Files;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Files;

public partial class FilesViewModel : ViewModelPageBase, IFilesListToFiles
{
    /// <summary>
    /// The four properties below use slots 0 to 3, which matches this count.
    /// </summary>
    protected override byte TotalViewModels => 4;
    
    public FilesListViewModel FilesListVM
    {
        // The cast yields null if the slot holds nothing or holds another type.
        get => viewmodels[0] as FilesListViewModel;
        set => viewmodels[0] = value;
    }

    public FilesTextViewModel FilesTextVM
    {
        get => viewmodels[1] as FilesTextViewModel;
        set => viewmodels[1] = value;
    }

    public FilesChartViewModel FilesChartVM
    {
        get => viewmodels[2] as FilesChartViewModel;
        set => viewmodels[2] = value;
    }

    public FilesImageViewModel FilesImageVM
    {
        get => viewmodels[3] as FilesImageViewModel;
        set => viewmodels[3] = value;
    }

    public bool ShowTextView => showTextView.Value;
    public bool ShowChartView => showChartView.Value;
    public bool ShowImageView => showImageView.Value;
    public bool ShowViewFile => showViewFile.Value;

    [Reactive] public partial int SelectedIndex { get; set; }

    /// <summary>
    /// Each subject feeds the helper under it, and that helper backs one Show property; the helpers
    /// read false until the first value arrives.
    /// </summary>
    private Subject<bool> ChangeShowTextView = new Subject<bool>();
    private ObservableAsPropertyHelper<bool> showTextView = ObservableAsPropertyHelper<bool>.Default();
    private Subject<bool> ChangeShowChartView = new Subject<bool>();
    private ObservableAsPropertyHelper<bool> showChartView = ObservableAsPropertyHelper<bool>.Default();
    private Subject<bool> ChangeShowImageView = new Subject<bool>();
    private ObservableAsPropertyHelper<bool> showImageView = ObservableAsPropertyHelper<bool>.Default();
    
    private Subject<bool> ChangeShowViewFile = new Subject<bool>();
    private ObservableAsPropertyHelper<bool> showViewFile = ObservableAsPropertyHelper<bool>.Default();
    
    public FilesViewModel(
        ICifToCrystalDatabase crystalDatabase,
        IDialogService dialog = null,
        IGOSNotification notification = null,
        IExceptionServices exceptionServices = null,
        ICopyTextClipboard textClipboard = null) :
        base(dialog, notification, exceptionServices, textClipboard)
    {
        // FilesListVM must already hold an instance at this point, or this call throws.
        this.FilesListVM.SetCrystalDatabase(crystalDatabase);
    }
    
    protected override void SetInitialValues()
    {
        // The list view model gets this instance so that it can report file renames back through
        // IFilesListToFiles.
        FilesListVM = new FilesListViewModel(this);
        FilesTextVM = new FilesTextViewModel();
        FilesChartVM = new FilesChartViewModel();
        FilesImageVM = new FilesImageViewModel();
    }

    protected override void ReactiveCreate()
    {
        // Throttle drops bursts of changes within 100 ms and passes on only the last list.
        this.WhenAnyValue(x => x.FilesListVM.SelectedFiles)
            .Merge(FilesListVM.ChangeSelectedFiles)
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(x => ChangeVisibilityFilesView(x));

        ChangeShowTextView.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ShowTextView, out showTextView);
        
        ChangeShowChartView.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ShowChartView, out showChartView);
        
        ChangeShowImageView.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ShowImageView, out showImageView);

        ChangeShowViewFile.ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.ShowViewFile, out showViewFile);
    }

    private void ChangeVisibilityFilesView(IReadOnlyList<FileWorkInfo> selectedFiles)
    {
        // A lone file whose entry or Type is null still counts as text, because null matches the
        // "is not" pattern; two or more files hide every panel.
        bool showTextView = selectedFiles is not null && 
                        selectedFiles.Count == 1 &&
                        selectedFiles[0]?.Type is not (FileWorkType.AnalysisResult or
                        FileWorkType.AnalysisError or
                        FileWorkType.Image or
                        FileWorkType.Binary);
        ChangeShowTextView.OnNext(showTextView);

        // A single Data file turns on both text and chart, since Data is not in the excluded list
        // above.
        bool showChartView = selectedFiles is not null && 
                             selectedFiles.Count == 1 &&
                             selectedFiles[0]?.Type is FileWorkType.Data;
        ChangeShowChartView.OnNext(showChartView);
        
        bool showImageView = selectedFiles is not null && 
                             selectedFiles.Count == 1 &&
                             selectedFiles[0]?.Type is FileWorkType.Image;
        
        ChangeShowImageView.OnNext(showImageView);

        // The Show flags update later, on the main thread, so callers may briefly see the previous
        // state.
        ChangeShowViewFile.OnNext(showTextView || showChartView || showImageView);

        // Clearing passes AnalysisResult as the type, along with a null path.
        if (showTextView)
            FilesTextVM.SetFilepath(selectedFiles[0]?.GetPathFile(), selectedFiles[0]?.Type);
        else
            FilesTextVM.SetFilepath(null, FileWorkType.AnalysisResult);

        if (showChartView)
            FilesChartVM.SetData(selectedFiles[0]?.Data);
        else
            FilesChartVM.SetData(null);
        
        if (showImageView)
            FilesImageVM.SetFilePath(selectedFiles[0]?.GetPathFile());
        else
            FilesImageVM.SetFilePath(null);
        
        // Index 2 is the image tab, 0 text and 1 chart; with nothing shown the index stays as it
        // is.
        if (showImageView)
        {
            if (SelectedIndex != 2)
                SelectedIndex = 2;
        }
        else if (showTextView && showChartView)
        {
            // With both text and chart available, either tab is kept, and any other index falls
            // back to the chart tab.
            if (SelectedIndex != 0 && SelectedIndex != 1)
                SelectedIndex = 1;
        }
        else if (showTextView)
        {
            if (SelectedIndex != 0)
                SelectedIndex = 0;
        }
        else if (showChartView)
        {
            if (SelectedIndex != 1)
                SelectedIndex = 1;
        }
    }

    public void SelectedFileNameChanged(string newFilePath, FileWorkType? type)
    {
        // The chart view is not updated, because it takes data rather than a path.
        if (!ShowViewFile)
            return;
        
        if (ShowTextView)
            this.FilesTextVM.SetFilepath(newFilePath, type);
        
        if (ShowImageView)
            this.FilesImageVM.SetFilePath(newFilePath);
    }
}

using Unit = ReactiveUI.Primitives.RxVoid; // ReactiveUI 26 commands take and give RxVoid
using System;
using System.IO;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ElmeVex;
using EvroMex;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using BaseLibrary.Text;
using Pelrenia.Citation;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;

namespace Brivirel.ViewModels.Main;

public partial class AboutViewModel : ViewModelBase
{
    /// <summary>
    /// Background exposes these four-byte arrays: the second one only while tab 1 is selected, the
    /// first one for every other tab.
    /// </summary>
    private static byte[] brivirelColor = new byte[] {255, 70, 130, 180};
    private static byte[] pelreniaColor = new byte[] {255, 54, 69, 79};
    
    private IHTTPServices httpServices;
    private IFileServices fileServices;
    /// <summary>
    /// Set once in the constructor; the paths of every text file and CitationFolder are built from
    /// it.
    /// </summary>
    private readonly string appFolder;
    
    private static readonly string fileNameLicense = "brivirel-pelrenia-license.md";
    private static readonly string fileNameChangeLog = "changelog.md";
    private static readonly string fileNamePrivacy = "privacy-policy.md";
    
    private System.Version brivirelVersion;
    private System.Version pelreniaVersion;

    /// <summary>
    /// Starts at the helper's default so Background can be read before the constructor runs, then
    /// ToProperty replaces it through its out argument.
    /// </summary>
    private ObservableAsPropertyHelper<byte[]> background = ObservableAsPropertyHelper<byte[]>.Default();
    public byte[] Background => background.Value;

    private readonly ISoftwareCitation citation;
    private readonly ElmeVex.IDialogService dialog;
    private readonly EvroMex.ICopyTextClipboard clipboard;
    
    public string BrivirelVersion => brivirelVersion?.ToString();
    public string PelreniaVersion => pelreniaVersion?.ToString();

    public string CopyrightNotice => "Copyright © 2021-" + CopyrightYear + " Jane Example. All rights reserved.";

    private int CopyrightYear
    {
        get
        {
            // The major version is read as a two-digit year, so major 24 gives 2024. A missing
            // version gives 0, and any major outside 21 to 99 falls back to the current year.
            int major = brivirelVersion?.Major ?? 0;
            return major is >= 21 and <= 99 ? 2000 + major : DateTime.Now.Year;
        }
    }
    public string LicenseText { get; private set; }
    public string ChangeLogText { get; private set; }
    public string PrivacyPolicyText { get; private set; }

    [Reactive]
    public partial int SelectedIndex { get; set; }

    public string ChangeLogScrollTarget { get; private set; }

    public static string ChangeLogHeading(System.Version version)
    {
        return version is null ? null : $"Version {version.Major}.{version.Minor}.{Math.Max(version.Build, 0)}";
    }

    public void PrepareToOpen(bool changeLog)
    {
        // Tab 3 is the change log and tab 0 the general page; the Background selector treats tab 1
        // as the Pelrenia page.
        SelectedIndex = changeLog ? 3 : 0;
        // Needs SetVersions to have run first; with no Brivirel version, the heading and so the
        // scroll target are null.
        ChangeLogScrollTarget = changeLog ? ChangeLogHeading(brivirelVersion) : null;
    }

    public ReactiveCommand<string, Unit> HandleLinkClickedCommand { get; }

    [Reactive]
    public partial string BrivirelApa { get; private set; }

    [Reactive]
    public partial string PelreniaApa { get; private set; }

    [Reactive]
    public partial string CitationStatus { get; private set; }

    public ReactiveCommand<Unit, Unit> CopyBrivirelApaCommand { get; }
    public ReactiveCommand<Unit, Unit> CopyPelreniaApaCommand { get; }
    public ReactiveCommand<string, Unit> SaveCitationCommand { get; }

    public AboutViewModel(IFileServices fileServices = default, IHTTPServices httpServices = default, IEnvironmentService environment = default,
        ISoftwareCitation citation = default, ElmeVex.IDialogService dialog = default, EvroMex.ICopyTextClipboard clipboard = default)
    {
        // Citation falls back to a new SoftwareCitation, but dialog and clipboard may stay null.
        // In that case the save and copy methods return without doing anything.
        this.citation = citation ?? Locator.ConstantContainer.Resolve<ISoftwareCitation>() ?? new SoftwareCitation();
        this.dialog = dialog ?? Locator.ConstantContainer.Resolve<ElmeVex.IDialogService>();
        this.clipboard = clipboard ?? Locator.ConstantContainer.Resolve<EvroMex.ICopyTextClipboard>();
        CopyBrivirelApaCommand = ReactiveCommand.CreateFromTask(() => CopyApaAsync(BrivirelApa, "Brivirel"));
        CopyPelreniaApaCommand = ReactiveCommand.CreateFromTask(() => CopyApaAsync(PelreniaApa, "Pelrenia"));
        SaveCitationCommand = ReactiveCommand.CreateFromTask<string>(SaveCitationAsync);
        // Unlike dialog and clipboard, the HTTP and file services are required: a null from both
        // the argument and the container throws ArgumentNullException.
        this.httpServices = httpServices ?? Locator.ConstantContainer.Resolve<IHTTPServices>() ?? throw new ArgumentNullException(nameof(httpServices));
        this.fileServices = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? throw new ArgumentNullException(nameof(fileServices));
        string baseFolder = (environment ?? Locator.ConstantContainer.Resolve<IEnvironmentService>())?.BaseDirectory;
        // A null, empty or whitespace base directory falls back to AppContext.BaseDirectory. This
        // includes the case where no environment service is found.
        appFolder = string.IsNullOrWhiteSpace(baseFolder) ? AppContext.BaseDirectory : baseFolder;
        HandleLinkClickedCommand = ReactiveCommand.Create<string>(HandleLinkClicked);
        
        // WhenAnyValue also emits the starting index 0 on subscription, so Background holds the
        // first array from the start. Each later tab change picks an array on the main-thread
        // scheduler.
        this.WhenAnyValue(x => x.SelectedIndex)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(x => x == 1 ? pelreniaColor : brivirelColor)
            .ToProperty(this, x => x.Background, out background);
    }

    /// <summary>
    /// These three properties are computed from the version fields and have no notifying setters,
    /// so change notices are raised here by hand.
    /// </summary>
    public void SetVersions(System.Version brivirelVersion, System.Version pelreniaVersion)
    {
        this.brivirelVersion = brivirelVersion;
        this.pelreniaVersion = pelreniaVersion;
        this.RaisePropertyChanged(nameof(BrivirelVersion));
        this.RaisePropertyChanged(nameof(PelreniaVersion));
        this.RaisePropertyChanged(nameof(CopyrightNotice));
    }

    public void HandleLinkClicked(string uri)
    {
        // A link is ignored silently when offline or when the URI is blank. The connection check
        // comes first, so it runs even for a blank URI.
        if (!httpServices.IsConnectedToInternet()) return;

        if (uri.IsNullOrWhiteSpace()) return;

        httpServices.OpenUrlDefaultBrowse(uri);
    }

    private async Task<string> ReadRequiredAsync(string fileName)
    {
        string path = Path.Combine(appFolder, fileName);

        // A null result from the reader becomes a FileNotFoundException that names the full path.
        // Callers of the three Read methods therefore get an exception, not an empty text.
        return await fileServices.Text.ReadTXTAsync(path) ??
            throw new FileNotFoundException("About text not found or unreadable: " + path, path);
    }

    internal async Task ReadLicenseText()
    {
        // Caches the text, like the change-log and privacy readers: once non-blank text is loaded,
        // later calls skip the read, but a blank file is read again on every call.
        if (LicenseText.IsNotNullOrWhiteSpace()) return;

        LicenseText = await ReadRequiredAsync(fileNameLicense);
        this.RaisePropertyChanged(nameof(LicenseText));
    }

    internal async Task ReadChangeLogText()
    {
        if (ChangeLogText.IsNotNullOrWhiteSpace()) return;

        ChangeLogText = await ReadRequiredAsync(fileNameChangeLog);
        this.RaisePropertyChanged(nameof(ChangeLogText));
    }

    internal async Task ReadPrivacyPolicyText()
    {
        if (PrivacyPolicyText.IsNotNullOrWhiteSpace()) return;

        PrivacyPolicyText = await ReadRequiredAsync(fileNamePrivacy);
        this.RaisePropertyChanged(nameof(PrivacyPolicyText));
    }

    private string CitationFolder => Path.Combine(appFolder, "Citation");

    public Task ReadCitationAsync()
    {
        // A non-null BrivirelApa means the citation is already loaded, so only the status is
        // cleared.
        if (BrivirelApa is not null)
        {
            CitationStatus = null;
            return Task.CompletedTask;
        }

        // When TryRead returns null, both APA strings stay null, so the next call tries to read
        // again.
        CitationRecord record = citation.TryRead(CitationFolder);
        if (record is null)
        {
            CitationStatus = "The citation is not available. The Citation folder is missing from the Brivirel installation. Reinstall Brivirel, or get the citation files at https://brivirel.example/citing/.";
            return Task.CompletedTask;
        }

        // Both strings come from the same record, one built from its Brivirel entry and one from
        // its Pelrenia entry.
        BrivirelApa = citation.Apa(record, record.Brivirel);
        PelreniaApa = citation.Apa(record, record.Pelrenia);
        CitationStatus = null;
        return Task.CompletedTask;
    }

    private async Task CopyApaAsync(string apa, string program)
    {
        // Does nothing before the citation is loaded or when there is no clipboard service. Any
        // clipboard failure is caught and shown in the status, so the command does not fault.
        if (apa is null || clipboard is null) return;
        try
        {
            await clipboard.CopyToClipBoard(apa);
            CitationStatus = program + " citation copied to the clipboard.";
        }
        catch (System.Exception)
        {
            CitationStatus = "The citation was not copied. The clipboard is not available. Try again, or select the text and copy it.";
        }
    }

    /// <summary>
    /// Maps each of the four known citation file names to one save-dialog filter made of an
    /// extension list and a label. Any other name gives null, and SaveCitationAsync then returns
    /// without opening a dialog.
    /// </summary>
    internal static System.Tuple<System.Collections.Generic.List<string>, string>[] SaveFilter(string fileName) => fileName switch
    {
        "brivirel_reference.bib" => [new(["bib"], "BibLaTeX")],
        "brivirel_reference_bibtex.bib" => [new(["bib"], "BibTeX")],
        "brivirel_reference.ris" => [new(["ris"], "RIS")],
        "brivirel_reference.xml" => [new(["xml"], "EndNote XML")],
        _ => null
    };

    private async Task SaveCitationAsync(string fileName)
    {
        if (dialog is null || SaveFilter(fileName) is not { } filter) return;

        // A null or blank destination means the dialog was cancelled: nothing is copied and the
        // status is left as it was.
        string destination = await dialog.SaveFile(filter, false, null, fileName);
        if (string.IsNullOrWhiteSpace(destination)) return;

        string source = Path.Combine(CitationFolder, fileName);
        try
        {
            // Saving onto the source itself skips the copy but still reports success. GetFullPath
            // can throw for an invalid name, and the ArgumentException handler below reports that.
            if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(destination), System.StringComparison.OrdinalIgnoreCase))
            {
                await fileServices.File.CopyFileSafeLinuxAsync(source, destination, true);
            }

            CitationStatus = "Saved to " + destination;
        }
        catch (System.Exception ex) when ((ex is FileNotFoundException or DirectoryNotFoundException) && !File.Exists(source))
        {
            // A not-found error means a missing installation only when the source file is absent.
            // Otherwise the error is about the destination and falls through to the IOException
            // handler, since both types derive from IOException.
            CitationStatus = "The citation is not available. The Citation folder is missing from the Brivirel installation. Reinstall Brivirel, or get the citation files at https://brivirel.example/citing/.";
        }
        catch (System.Exception ex) when (ex is IOException or System.UnauthorizedAccessException)
        {
            CitationStatus = fileName + " was not saved. The file could not be written to " + Path.GetDirectoryName(destination) + ". Choose another folder and try again.";
        }
        catch (System.Exception ex) when (ex is ArgumentException or System.NotSupportedException)
        {
            CitationStatus = fileName + " was not saved. The chosen file name is not valid. Choose another name and try again.";
        }
    }
}

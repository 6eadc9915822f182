using BaseLibrary;
using BaseLibrary.DependencyInjection;
using ReactiveUI;
using System.CodeDom.Compiler;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Brivirel.Models.Basic;

public class PoolBrivirel : ReactiveObject, IAppState
{
    protected IFileServices fileServices;
    private readonly Subject<string> workActivations = new();

  

    public PoolBrivirel(IFileServices? ifileServices = null)
    {
        fileServices = ifileServices ?? Locator.ConstantContainer.Resolve<IFileServices>();

        WorkActiveChanges = this
            .WhenAnyValue(x => x.FolderWorkActive);

        WorkActiveTitleChanges = this
            .WhenAnyValue(x => x.WorkActiveTitle);

        WorkActiveParentsChanges = this
            .WhenAnyValue(x => x.WorkActiveParents);

        DarkThemeChanges = this
            .WhenAnyValue(x => x.IsDarkTheme);

        PelreniaRunningChanges = this
            .WhenAnyValue(x => x.IsPelreniaRunning);

        ColorSystemChanges = this
            .WhenAnyValue(x => x.IsColorSystemChanged);

        WorkActivationChanges = workActivations;

        this
            .WhenAnyValue(x => x.FolderUser)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Subscribe(x =>
            {
                VerifyDirectories();
            });

        this
            .WhenAnyValue(x => x.IsDarkTheme, x => x.IsColorSystemChanged, (item0, item1) => item0)
            .Subscribe(x =>
            {
                if (x)
                    BrivirelStatic.SystemAccentColor = SystemAccentColorLight1;
                else
                    BrivirelStatic.SystemAccentColor = SystemAccentColorDark1;
            });

    }

    #region Observables
    public IObservable<string> WorkActiveChanges { get; }
    public IObservable<string> WorkActiveTitleChanges { get; }
    public IObservable<string> WorkActiveParentsChanges { get; }
    public IObservable<bool> DarkThemeChanges { get; }
    public IObservable<bool> PelreniaRunningChanges { get; }
    public IObservable<bool> ColorSystemChanges { get; }
    public IObservable<string> WorkActivationChanges { get; }

    /// <summary>
    /// The streams start with the current values, so a page subscribing after a run ended has
    /// already been told of its end; nothing more is owed to it here.
    /// </summary>
    public void CapturePostRun() { }
    #endregion

    #region Properties
    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
    public string FolderWorkActive
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
    public string WorkActiveTitle
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
    public string WorkActiveParents
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
    public string FolderUser
    {
        get => field;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public string? FolderControl { get; private set; }
    public string? FolderSettings
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderControl))
                return null;

            return Path.Combine(FolderControl, "Settings");
        }
    }
    public string? FolderLibrary
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderUser))
                return null;

            return Path.Combine(FolderUser, "Library");
        }
    }
    public string? FolderExceptions
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderControl))
                return null;

            return Path.Combine(FolderControl, "Exceptions");
        }
    }

    public string? FolderWorks
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "Works");
        }
    }

    public string? FolderDiffractometers
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "Diffractometers");
        }
    }

    public string? FolderRadiation
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "Radiations");
        }
    }

    public string? FolderSamples
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "Samples");
        }
    }

    public string? FolderMyCrystals
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "MyCrystals");
        }
    }

    public string? FolderCOD
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderControl))
                return null;

            return Path.Combine(FolderControl, "COD");
        }
    }

    public string? FileCODDatabase
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderCOD))
                return null;

            return Path.Combine(FolderCOD, "cod.db");
        }
    }

    public string? FileCODLocalVersion
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderCOD))
                return null;

            return Path.Combine(FolderCOD, "cod-version.json");
        }
    }

    public string? FileNotClosed
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "notCorretClosed.xml");
        }
    }

    public string? FolderTemporary
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderLibrary))
                return null;

            return Path.Combine(FolderLibrary, "Temporary");
        }
    }

    public string? FileVersionVerification
    {
        get {
            if(string.IsNullOrWhiteSpace(FolderControl))
                return null;

            return Path.Combine(FolderControl, "brivirelVersionVerification.txt");
        }
    }

    public string FolderApp { get; } = AppDomain.CurrentDomain.BaseDirectory;
    
    public string? FolderAppData { get; private set; }
    private bool IsWorkFolderNew { set; get; }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
    public string? CustomFileActive
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }
        
    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsDarkTheme
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsColorSystemChanged
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }
    public byte[] SystemAccentColor { get; set; }

    private byte[]? systemAccentColorLight3;
    private byte[]? systemAccentColorDark3;

    public byte[] SystemAccentColorLight1 { get; set; }
    public byte[] SystemAccentColorLight2 { get; set; }
    public byte[] SystemAccentColorLight3 { set => systemAccentColorLight3 = value; }
    public byte[] SystemAccentColorDark1 { get; set; }
    public byte[] SystemAccentColorDark2 { get; set; }
    public byte[] SystemAccentColorDark3 { set => systemAccentColorDark3 = value; }
    

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.CodeAnalysis.MemberNotNull("field")]
    public string LastFolderOpened
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsPelreniaRunning
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    public bool HasPelreniaResult { get; set; }

    public sbyte OS { get; set; } = -1;
    public string? OSVersion { get; set; }
    public bool IsSnap { get; set; }

    public bool IsNewBrivirelVersion { get; set; }
    public Version BrivirelVersion { get; set; }
    public Version PelreniaVersion { get; set; }

   

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool ModeDev
    {
        get => field;
        private set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsTelcharAllowEditModel
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsTelcharProcessPreferredOrientation
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsTelcharRunFinalMarathon
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsTelcharEnforcePhysicalDisplacement
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }

    [GeneratedCode("ReactiveUI.SourceGenerators", "4.0.0.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public bool IsTelcharConvertUisoToUanis
    {
        get => field;
        set => this.RaiseAndSetIfChanged(ref field, value);
    }



    #endregion

    public void SetWorkActive(string folderWorkActive, string? customFileActive)
    {
        if(FolderWorkActive == folderWorkActive && CustomFileActive == customFileActive)
            return;

        FolderWorkActive = folderWorkActive;
        CustomFileActive = customFileActive;
        workActivations.OnNext(folderWorkActive);
    }

    public void ChangeModeDev()
    {
        ModeDev = !ModeDev;
        BrivirelStatic.ChangeModeDev(ModeDev);
    }

    public void SetAppData(string appDataPath)
    {
        FolderAppData = appDataPath;
    }

    public void SetControlFolder(string controlFolder)
    {
        FolderControl = controlFolder;
    }

    public void SetFolderUser(string folderUser)
    {
        FolderUser = folderUser;
    }

    private void VerifyDirectories()
    {
        if(!Directory.Exists(FolderUser))
        {
            fileServices.Directory.CreatAllPath(FolderUser);
        }

        if(!string.IsNullOrWhiteSpace(FolderControl))
        {
            if(!Directory.Exists(FolderControl))
                fileServices.Directory.CreatAllPath(FolderControl);

            MigrateControlDataToControlFolder();

            if(!Directory.Exists(FolderSettings))
                Directory.CreateDirectory(FolderSettings!);

            if(!Directory.Exists(FolderExceptions))
                Directory.CreateDirectory(FolderExceptions!);

            if(!Directory.Exists(FolderCOD))
                Directory.CreateDirectory(FolderCOD!);
        }

        if(!Directory.Exists(FolderLibrary))
        {
            Directory.CreateDirectory(FolderLibrary!);
        }
        if(!Directory.Exists(FolderWorks))
        {
            Directory.CreateDirectory(FolderWorks!);
            IsWorkFolderNew = true;
        }

        if(!Directory.Exists(FolderDiffractometers))
        {
            Directory.CreateDirectory(FolderDiffractometers!);
        }

        if(!Directory.Exists(FolderRadiation))
        {
            Directory.CreateDirectory(FolderRadiation!);
        }

        if(!Directory.Exists(FolderSamples))
        {
            Directory.CreateDirectory(FolderSamples!);
        }

        if(!Directory.Exists(FolderMyCrystals))
        {
            Directory.CreateDirectory(FolderMyCrystals!);
        }

        if(Directory.Exists(FolderTemporary))
        {
            ClearTemporaryFolder();
        }
        else
        {
            Directory.CreateDirectory(FolderTemporary!);
        }
    }

    private void ClearTemporaryFolder()
    {
        var files = Directory.GetFiles(FolderTemporary!);
        foreach(var file in files)
        {
            try
            {
                File.Delete(file);
            }
            catch(IOException)
            {
                // Ignora arquivos bloqueados - serão sobrescritos quando usados
                continue;
            }
            catch(UnauthorizedAccessException)
            {
                // Ignora arquivos sem permissão - serão sobrescritos quando usados
                continue;
            }
        }

        var directories = Directory.GetDirectories(FolderTemporary!);
        foreach(var directory in directories)
        {
            try
            {
                Directory.Delete(directory, true);
            }
            catch(IOException)
            {
                // Ignora diretórios bloqueados - serão sobrescritos quando usados
                continue;
            }
            catch(UnauthorizedAccessException)
            {
                // Ignora diretórios sem permissão - serão sobrescritos quando usados
                continue;
            }
        }
    }

    private void MigrateControlDataToControlFolder()
    {
        if(string.IsNullOrWhiteSpace(FolderControl) || string.IsNullOrWhiteSpace(FolderUser))
            return;

        try
        {
            MigrateFolder(Path.Combine(FolderUser, "Settings"), FolderSettings!);
            MigrateFolder(Path.Combine(FolderUser, "Exceptions"), FolderExceptions!);

            string[] controlFiles =
            [
                "Pelrenia manual.pdf",
                "manualLastVerification.txt",
                "pelrenia_manual_version.txt",
                "brivirelVersionVerification.txt",
            ];

            foreach(var fileName in controlFiles)
            {
                MigrateFile(
                    Path.Combine(FolderUser, fileName),
                    Path.Combine(FolderControl, fileName));
            }
        }
        catch
        {
            // Evita impedir a inicialização por falha de migração.
        }
    }

    private void MigrateFolder(string source, string destination)
    {
        if(!Directory.Exists(source) || Directory.Exists(destination))
            return;

        try
        {
            Directory.Move(source, destination);
        }
        catch
        {
            try
            {
                fileServices.Directory.DirectoryCopy(source, destination, true, true);
            }
            catch
            {
                // Mantém a migração best-effort.
            }
        }
    }

    private static void MigrateFile(string source, string destination)
    {
        if(!File.Exists(source) || File.Exists(destination))
            return;

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            File.Move(source, destination);
        }
        catch
        {
            try
            {
                File.Copy(source, destination, false);
            }
            catch
            {
                // Mantém a migração best-effort.
            }
        }
    }


}

namespace Pelrenia.Workspace;

/// <summary>
/// The user's Brivirel folders — the control folder <c>%LOCALAPPDATA%\Brivirel</c>, whose <c>folderuser.txt</c> may redirect the user folder (<c>Documents\Brivirel User Files</c> otherwise), and the user folder's <c>Library</c>. The control folder is looked for in this order:
/// </summary>
/// <remarks>
/// <list type="number">
/// <item>the normal <c>%LOCALAPPDATA%\Brivirel</c>, when it exists;</item>
/// <item>the <b>Microsoft Store package's</b> Brivirel (<see cref="StorePackageControlSubpath"/> under each <see cref="StorePackageFamilyPrefix"/> folder under <c>%LOCALAPPDATA%\Packages</c>), when it exists — packages sorted ordinally, the first that has it wins;</item>
/// <item>the normal path again (neither exists).</item>
/// </list>
/// An unreadable or empty <c>folderuser.txt</c>, or one naming a folder that does not exist, is the same thing as none.
/// </remarks>
public sealed class BrivirelUserFolder
{
    /// <summary>The redirect file in a control folder.</summary>
    public const string UserFolderRedirectFile = "folderuser.txt";

    /// <summary>The control folder's name under <c>%LOCALAPPDATA%</c>.</summary>
    public const string ControlFolderName = "Brivirel";

    /// <summary>The default user folder's name under the documents folder.</summary>
    public const string UserFilesFolderName = "Brivirel User Files";

    /// <summary>The library folder's name under the user folder.</summary>
    public const string LibraryFolderName = "Library";

    /// <summary>The store packages' folder under <c>%LOCALAPPDATA%</c>.</summary>
    public const string PackagesFolderName = "Packages";

    /// <summary>The start of the store package's folder name.</summary>
    public const string StorePackageFamilyPrefix = "24041PelreniaCorp.15917AC769FE1_";

    /// <summary>The source name of the normal control folder.</summary>
    public const string SourceDefault = "default";

    /// <summary>The source name of the store package's control folder.</summary>
    public const string SourceStorePackage = "store-package";

    /// <summary>The control folder's path inside a store package folder.</summary>
    public static readonly string StorePackageControlSubpath = Path.Combine("LocalCache", "Local", "Brivirel");

    /// <summary>
    /// Creates the resolver; every parameter defaults to the real operating system, so <c>new BrivirelUserFolder()</c> is production.
    /// </summary>
    /// <param name="specialFolder">The known-folder lookup (<c>LocalApplicationData</c>, <c>MyDocuments</c>).</param>
    /// <param name="fileExists">The file existence check.</param>
    /// <param name="directoryExists">The folder existence check.</param>
    /// <param name="readAllText">The redirect file read.</param>
    /// <param name="enumerateDirectories">Folders directly under a folder, in any order — the single point that touches <c>%LOCALAPPDATA%\Packages</c>.</param>
    public BrivirelUserFolder(
        Func<Environment.SpecialFolder, string>? specialFolder = null,
        Func<string, bool>? fileExists = null,
        Func<string, bool>? directoryExists = null,
        Func<string, string>? readAllText = null,
        Func<string, IEnumerable<string>>? enumerateDirectories = null)
    {
        this.specialFolder = specialFolder ?? Environment.GetFolderPath;
        this.fileExists = fileExists ?? File.Exists;
        this.directoryExists = directoryExists ?? Directory.Exists;
        this.readAllText = readAllText ?? File.ReadAllText;
        // The real enumeration already filters by prefix; the lookup filters again so injected
        // enumerations behave the same.
        this.enumerateDirectories = enumerateDirectories ?? (path => Directory.EnumerateDirectories(path, StorePackageFamilyPrefix + "*"));
    }

    /// <summary>The control folder in use — under the precedence above; never <c>null</c>.</summary>
    public string ControlFolder => ResolveControlFolder().Path;

    /// <summary><c>default</c> or <c>store-package</c> — which way <see cref="ControlFolder"/> was found.</summary>
    public string ControlFolderSource => ResolveControlFolder().Source;

    /// <summary>
    /// The normal control folder, whether it exists or not, then the store package's when one exists.
    /// </summary>
    public IReadOnlyList<BrivirelControlFolderCandidate> ControlFolderCandidates
    {
        get
        {
            // The normal folder is always listed first, even when missing, so its redirect keeps
            // priority.
            var candidates = new List<BrivirelControlFolderCandidate>(2) { new(NormalControlFolder, SourceDefault) };
            var packaged = StorePackageControlFolder();
            if (packaged is not null)
                candidates.Add(new BrivirelControlFolderCandidate(packaged, SourceStorePackage));
            return candidates;
        }
    }

    /// <summary>
    /// The user's Brivirel folder, where new works are created — the existing folder named in the first candidate's <c>folderuser.txt</c> (trimmed of whitespace and wrapping quotes), otherwise <c>Documents\Brivirel User Files</c>.
    /// </summary>
    public string UserFolder
    {
        get
        {
            var path = ResolveRedirect()?.Folder;
            // Without an effective redirect the default user folder is returned whether it exists
            // or not.
            return path ?? Path.Combine(specialFolder(Environment.SpecialFolder.MyDocuments), UserFilesFolderName);
        }
    }

    /// <summary>
    /// The path of the <c>folderuser.txt</c> whose redirect is in effect, or <c>null</c> when none is.
    /// </summary>
    public string? UserFolderRedirect => ResolveRedirect()?.File;

    /// <summary><c>&lt;UserFolder&gt;\Library</c>.</summary>
    public string LibraryFolder => Path.Combine(UserFolder, LibraryFolderName);

    /// <summary>
    /// The first candidate that is a folder (normal path first), the normal path when none is.
    /// </summary>
    private BrivirelControlFolderCandidate ResolveControlFolder()
    {
        var normal = NormalControlFolder;
        // An existing normal control folder always wins over the store package's.
        if (directoryExists(normal))
            return new(normal, SourceDefault);
        var packaged = StorePackageControlFolder();
        // With neither present the normal path is returned, so callers always get a path.
        return packaged is null ? new(normal, SourceDefault) : new(packaged, SourceStorePackage);
    }

    /// <summary>
    /// The first control-folder candidate's redirect that names an existing folder — the redirect file and the folder — or <c>null</c>.
    /// </summary>
    private (string File, string Folder)? ResolveRedirect()
    {
        // The first candidate with a usable redirect wins; a broken one falls through to the next.
        foreach (var candidate in ControlFolderCandidates)
        {
            var file = Path.Combine(candidate.Path, UserFolderRedirectFile);
            if (!fileExists(file))
                continue;
            var folder = TryRead(file);
            // A redirect to a folder that does not exist is ignored as if the file were absent.
            if (!string.IsNullOrWhiteSpace(folder) && directoryExists(folder))
                return (file, folder);
        }
        return null;
    }

    /// <summary>The store package's control folder — the first <see cref="StorePackageFamilyPrefix"/> folder under <c>%LOCALAPPDATA%\Packages</c> (ordinal sort) holding an existing <see cref="StorePackageControlSubpath"/> — or <c>null</c>.</summary>
    private string? StorePackageControlFolder()
    {
        var packages = Path.Combine(LocalAppData, PackagesFolderName);
        List<string> packageFolders;
        try
        {
            // Folders are ordered ordinally by name so several package folders resolve the same
            // way every time.
            packageFolders = enumerateDirectories(packages)
                .Where(folder => Path.GetFileName(folder).StartsWith(StorePackageFamilyPrefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(folder => Path.GetFileName(folder), StringComparer.Ordinal)
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An unreadable or missing packages folder means no store copy rather than an error.
            return null;
        }
        foreach (var packageFolder in packageFolders)
        {
            var candidate = Path.Combine(packageFolder, StorePackageControlSubpath);
            if (directoryExists(candidate))
                return candidate;
        }
        return null;
    }

    /// <summary>
    /// <c>%LOCALAPPDATA%</c>, from the known-folder lookup every other path derives from.
    /// </summary>
    private string LocalAppData => specialFolder(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>
    /// The normal control folder, existing or not.
    /// </summary>
    private string NormalControlFolder => Path.Combine(LocalAppData, ControlFolderName);

    /// <summary>The redirect file's text trimmed of whitespace and wrapping quotes, <c>null</c> when it cannot be read.</summary>
    private string? TryRead(string path)
    {
        try
        {
            // Whitespace is trimmed before the quotes, so a quoted path copied with a trailing
            // newline still works.
            return readAllText(path).Trim().Trim('"');
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private readonly Func<Environment.SpecialFolder, string> specialFolder;
    private readonly Func<string, bool> fileExists;
    private readonly Func<string, bool> directoryExists;
    private readonly Func<string, string> readAllText;
    private readonly Func<string, IEnumerable<string>> enumerateDirectories;
}

/*
 * Keeps a text file of key, tab and hash rows in the parent of a work folder, loaded whole into a
 * case-insensitive dictionary. Load reads it, Get and Set query and change entries, and Save
 * writes only after Set changed something. A caller must call Save, or changes are lost. Keys from
 * Key join the work folder name and a destination file name, and HashFile gives uppercase hex
 * SHA-256.
 */
using BaseLibrary;
using System.Security.Cryptography;

namespace Brivirel.Business.Main;

/// <summary>
/// A small hidden ledger of content hashes, keyed by work folder and file name,
/// kept in the parent folder of the work path.
/// </summary>
internal sealed class TutorialSourceRegistry
{
    public const string FileName = ".tutorial-sources";
    private readonly IFileServices fileServices;
    private readonly string registryPath;
    private readonly Dictionary<string, string> hashes = new(StringComparer.OrdinalIgnoreCase);
    private bool isDirty;

    private TutorialSourceRegistry(IFileServices fileServices, string registryPath)
    {
        this.fileServices = fileServices;
        this.registryPath = registryPath;
    }

    public static TutorialSourceRegistry Load(IFileServices fileServices, string workPath)
    {
        // Example: C:\Data\Works puts the ledger at C:\Data\.tutorial-sources; a root path has no
        // parent and falls back to itself.
        string parent = Path.GetDirectoryName(workPath) ?? workPath;
        var registry = new TutorialSourceRegistry(fileServices,
            Path.Combine(parent, FileName));
        if (!File.Exists(registry.registryPath))
            return registry;
        string text = fileServices.Text.ReadTXT(registry.registryPath);
        if (text == null)
            return registry;
        // Splitting on both CR and LF, dropping empties, reads either line-ending style.
        foreach (string row in text.Split(['\r', '\n'],
            StringSplitOptions.RemoveEmptyEntries))
        {
            // The last tab splits key from hash, so keys may hold tabs; rows with no tab, or a tab
            // first or last, are skipped, and a later duplicate key wins. Example:
            // "Works/a.txt\tAB12" maps Works/a.txt to AB12.
            int tab = row.LastIndexOf('\t');
            if (tab > 0 && tab != row.Length - 1)
                registry.hashes[row[..tab]] = row[(tab + 1)..].Trim();
        }
        return registry;
    }

    public static string Key(string workPath, string destinationPath)
        => Path.GetFileName(workPath) + "/" + Path.GetFileName(destinationPath);

    public string Get(string key)
        => hashes.TryGetValue(key, out string hash) ? hash : null;

    public void Set(string key, string hash)
    {
        // A hash equal but for case leaves the ledger clean.
        if (hashes.TryGetValue(key, out string old) &&
            string.Equals(old, hash, StringComparison.OrdinalIgnoreCase))
            return;
        hashes[key] = hash;
        isDirty = true;
    }

    public void Save()
    {
        if (!isDirty)
            return;
        Directory.CreateDirectory(Path.GetDirectoryName(registryPath));
        // Rows are sorted by key, so the same entries always produce the same file.
        string text = string.Join(Environment.NewLine, hashes.OrderBy(x => x.Key,
            StringComparer.OrdinalIgnoreCase)
            .Select(x => $"{x.Key}\t{x.Value}")) + Environment.NewLine;
        fileServices.Text.WriteTXT(registryPath, text);
        isDirty = false;
    }

    public static string HashFile(string path)
    {
        using var file = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(file));
    }
}

namespace Pelrenia.Workspace;

/// <summary>
/// The fixed names of a Brivirel work's files and folders.
/// </summary>
public static class BrivirelWorkFiles
{
    /// <summary>A work folder's metadata file.</summary>
    public const string PropertiesFileName = "Properties.xml";

    /// <summary>The inscription source file inside a work folder.</summary>
    public const string InscriptionFileName = "Workfile.sin";

    /// <summary>The editor's backup of the inscription, present while the work is open.</summary>
    public const string EditorBackupFileName = "Workfile.sin.bak";

    /// <summary>A work folder's options file.</summary>
    public const string TelcharOptionsFileName = "TelcharOptions.xml";

    /// <summary>The agent's folder inside a work folder.</summary>
    public const string AgentFolderName = ".pelrenia-agent";

    /// <summary>The history folder.</summary>
    public const string HistoryFolderName = ".history";

    /// <summary>The lease file.</summary>
    public const string LeaseFileName = "lease.json";

    /// <summary>The folder under the library folder that deleted works are moved to.</summary>
    public const string TrashFolderName = "Trash";

    /// <summary>The record written into a deleted work's folder.</summary>
    public const string DeletedInfoFileName = "deleted.json";

    /// <summary>Whether the folder holds a work's metadata file.</summary>
    public static bool IsBrivirelWork(string? folder) =>
        !string.IsNullOrWhiteSpace(folder) && File.Exists(Path.Combine(folder, PropertiesFileName));

    /// <summary>Whether the editor's backup file is present in the folder and the GUI is running.</summary>
    public static bool IsOpenInBrivirel(string? folder, IBrivirelGuiProbe gui)
    {
        ArgumentNullException.ThrowIfNull(gui);
        // The backup file alone is not enough: a leftover backup with the GUI closed is not open.
        return !string.IsNullOrWhiteSpace(folder) && File.Exists(Path.Combine(folder, EditorBackupFileName)) && gui.IsRunning();
    }

    /// <summary>Whether the work is open in the GUI while no live editor presence is recorded for it.</summary>
    public static bool IsOpenInBrivirelWithoutWatcher(string? folder, IBrivirelGuiProbe gui, IEditorPresence presence)
    {
        ArgumentNullException.ThrowIfNull(presence);
        // The null-forgiving is sound because IsOpenInBrivirel is false for a null or blank folder.
        return IsOpenInBrivirel(folder, gui) && !presence.IsLive(folder!);
    }
}

/*
 * Defines where a crystal can come from and a service that keeps the Crystallography tool's state
 * as one JSON file in a given folder. Load and Save share one lock, so a read never overlaps a
 * write from another thread of this process. Load returns null for a blank folder, an IO or access
 * failure, empty text or malformed JSON. Save serializes outside the lock and quietly drops IO or
 * access failures.
 */
namespace Brivirel.ViewModels.Tools.Crystallography;

public enum CrystalSourceKind
{
    Editor,
    Preset,
    MyCrystals,
    Cod,
    ActiveWork,
    SpaceGroup,
}

public interface ICrystallographyStatePersistenceService
{
    CrystallographyState Load(string folder);
    void Save(string folder, CrystallographyState state);
}

/// <summary>
/// Persists the Crystallography tool state as a JSON file inside the given folder so that
/// a later session can restore it.
/// </summary>
public sealed class CrystallographyStatePersistenceService : ICrystallographyStatePersistenceService
{
    public const string FileName = "CrystallographyTool.json";
    private readonly BaseLibrary.IFileServices files;
    /// <summary>
    /// Guards file access for this instance only. Other instances and other processes take no part
    /// in it.
    /// </summary>
    private readonly System.Threading.Lock gate = new();

    public CrystallographyStatePersistenceService(BaseLibrary.IFileServices? fileServices = null)
    {
        // The explicit argument wins, then the container's registered service, and a plain
        // FileServices is the last resort.
        this.files = fileServices
            ?? BaseLibrary.DependencyInjection.Locator.ConstantContainer.Resolve<BaseLibrary.IFileServices>()
            ?? new BaseLibrary.FileServices();
    }

    public CrystallographyState? Load(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
        {
            return null;
        }

        string text;
        lock (gate)
        {
            try
            {
                text = files.Text.ReadTXT(System.IO.Path.Combine(folder, FileName));
            }
            catch (System.Exception exception) when (exception is System.IO.IOException or System.UnauthorizedAccessException)
            {
                return null;
            }
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        try
        {
            // Uses source-generated metadata from CrystallographyStateJsonContext rather than
            // reflection. A text holding the JSON literal null also comes back as null.
            return System.Text.Json.JsonSerializer.Deserialize(text, CrystallographyStateJsonContext.Default.CrystallographyState);
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    public void Save(string folder, CrystallographyState state)
    {
        // A null state throws, whereas a blank folder is silently ignored.
        System.ArgumentNullException.ThrowIfNull(state);
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        // Serializing before taking the lock keeps the locked section to the file write alone.
        string text = System.Text.Json.JsonSerializer.Serialize(state, CrystallographyStateJsonContext.Default.CrystallographyState);
        lock (gate)
        {
            try
            {
                files.Text.WriteTXT(System.IO.Path.Combine(folder, FileName), text);
            }
            catch (System.Exception exception) when (exception is System.IO.IOException or System.UnauthorizedAccessException)
            {
                // best effort, the tool stays usable even without persistence
            }
        }
    }
}

using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using BaseLibrary;
using BaseLibrary.DependencyInjection;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
///     Persists <see cref="DiffractionSimulatorState" /> to a single JSON file,
///     <c>DiffractionSimulatorTool.json</c>, in the given folder.
///     All file access goes through <see cref="IFileServices" />, never a raw <see cref="File" /> or
///     <see cref="Directory" />.
/// </summary>
public sealed class DiffractionSimulatorStatePersistenceService(IFileServices? fileServices = null)
    : IDiffractionSimulatorStatePersistenceService
{
    /// <summary>
    ///     The fixed name of the persisted simulation file, inside a project folder.
    /// </summary>
    public const string FileName = "DiffractionSimulatorTool.json";

    /// <summary>
    /// An injected service wins; otherwise the shared container is asked, and a new FileServices is
    /// the last fallback when it resolves nothing.
    /// </summary>
    private readonly IFileServices files = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? new FileServices();

    /// <summary>
    /// One lock per service instance, so a load and a save through the same instance never touch
    /// the file at once.
    /// </summary>
    private readonly Lock gate = new();

    /// <inheritdoc />
    public DiffractionSimulatorState? Load(string? folder)
    {
        // A blank folder means there is no project to read from, so nothing is loaded.
        if (string.IsNullOrWhiteSpace(folder))
        {
            return null;
        }

        string? json;
        // Only the file read is held under the lock; parsing happens after it is released.
        using (Lock.Scope _ = gate.EnterScope())
        {
            try
            {
                json = files.Text.ReadTXT(Path.Combine(folder, FileName));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A missing or unreadable file is treated as no saved state rather than an error.
                return null;
            }
        }

        // An empty or whitespace-only file is also treated as no saved state.
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            // Uses the source-generated context rather than reflection-based serialization.
            return JsonSerializer.Deserialize(json, DiffractionSimulatorStateJsonContext.Default.DiffractionSimulatorState);
        }
        catch (JsonException)
        {
            // Malformed JSON yields null, so a damaged file never stops the tool from opening.
            return null;
        }
    }

    /// <inheritdoc />
    public void Save(string folder, DiffractionSimulatorState state)
    {
        // A null state is a caller error and throws, unlike a blank folder, which is silently
        // skipped.
        ArgumentNullException.ThrowIfNull(state);

        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        // Serialization runs before the lock is taken, so only the write itself is serialized.
        string json = JsonSerializer.Serialize(state, DiffractionSimulatorStateJsonContext.Default.DiffractionSimulatorState);
        using (Lock.Scope _ = gate.EnterScope())
        {
            try
            {
                files.Text.WriteTXT(Path.Combine(folder, FileName), json);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A failure to persist is deliberately ignored.
            }
        }
    }
}

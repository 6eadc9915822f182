/*
 * Loads and saves the options state as JSON in a fixed file name within a given folder. Load falls
 * back to a new default state for a blank folder, empty text, a failed read, unparsable JSON, or a
 * null result from FromElement. Save skips blank folders and swallows IO and access failures.
 * Reads and writes on one instance share a lock, so they never overlap.
 */
using System.Text.Json;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// Loads and saves the Diffractometer options in the tool's file inside a folder. Missing, unreadable or malformed state yields defaults; write failures are ignored.
/// </summary>
public sealed class DiffractometerStatePersistenceService : IDiffractometerStatePersistenceService
{
  public const string FileName = "DiffractometerTool.json";

  private readonly IFileServices files;
  private readonly Lock gate = new();

  /// <summary>
  /// Uses the given service first, then the container, then a directly built instance.
  /// </summary>
  public DiffractometerStatePersistenceService(IFileServices? fileServices = null) =>
    files = fileServices ?? Locator.ConstantContainer.Resolve<IFileServices>() ?? new FileServices(null, null, null, null, null);

  public ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState Load(string folder)
  {
    if (string.IsNullOrWhiteSpace(folder))
      return new();

    string path = Path.Combine(folder, FileName);
    string? text = Read(path);
    if (string.IsNullOrWhiteSpace(text))
      return new();

    try
    {
      using JsonDocument document = JsonDocument.Parse(text);
      // The parsed document is disposed on return, so FromElement must copy what it needs from the
      // element.
      return DiffractometerOptionsJson.FromElement(document.RootElement) ?? new();
    }
    catch (JsonException) { return new(); }
  }

  public void Save(string folder, DiffractometerOptionsState state)
  {
    ArgumentNullException.ThrowIfNull(state);
    if (string.IsNullOrWhiteSpace(folder))
      return;

    // Serialization happens before taking the lock, so only the write itself is serialized with
    // reads; a serializer exception is not caught here.
    string json = JsonSerializer.Serialize(state, DiffractometerOptionsStateJsonContext.Default.DiffractometerOptionsState);
    using Lock.Scope _ = gate.EnterScope();
    try { files.Text.WriteTXT(Path.Combine(folder, FileName), json); }
    catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
  }

  private string? Read(string path)
  {
    using Lock.Scope _ = gate.EnterScope();
    try { return files.Text.ReadTXT(path); }
    catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return null; }
  }
}

using Pelrenia;
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Pelrenia.Objects;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// Writes an analytical profile export as PELRENIA text, reusing the Parser's
/// FpaInscriptionWriter rather than keeping a second copy of the format.
/// </summary>
/// <remarks>
/// Not thread-safe: owns its <see cref="Pools"/>. The lock only makes the service
/// safe for one caller at a time.
/// </remarks>
public sealed class FpaExportTextService : IFpaExportTextService
{
    private readonly FpaInscriptionWriter writer;
    private readonly Lock gate = new();

    /// <summary>Builds the service with its own PELRENIA text services and pools.</summary>
    public FpaExportTextService()
    {
        PelreniaTextServices textServices = new();
        // The writer gets its own pools built from the same text services; nothing else holds
        // them, which is why every write goes through the gate.
        writer = new FpaInscriptionWriter(textServices, new Pools(textServices));
    }

    /// <inheritdoc />
    public string Write(FpaExport export)
    {
        ArgumentNullException.ThrowIfNull(export);

        // Serialises callers because the writer and its pools are not thread-safe; the null check
        // above runs outside the lock.
        using (gate.EnterScope())
        {
            return writer.Write(export);
        }
    }
}

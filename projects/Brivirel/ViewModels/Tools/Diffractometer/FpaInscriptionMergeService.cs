using Pelrenia;
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Pelrenia.Objects;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// The UI's gateway to <see cref="FpaInscriptionMerger"/>: reads the FPA entries of an
/// inscription and writes an export into it, preserving everything else.
/// </summary>
/// <remarks>
/// <para>
/// The interactive layer calls this and nothing below the UI namespaces — the merge
/// rules and the analytical profile format stay in the Parser.
/// </para>
/// <para>Not thread-safe: owns its <see cref="Pools"/>. The lock only makes it safe for
/// one caller at a time.</para>
/// </remarks>
public sealed class FpaInscriptionMergeService : IFpaInscriptionMergeService
{
    private readonly IInscriptionExportBuilder builder;
    private readonly FpaInscriptionMerger merger;
    private readonly Lock gate = new();

    /// <summary>
    /// Builds the service. A null wavelength table uses <see cref="WavelengthTable.Default"/>.
    /// </summary>
    public FpaInscriptionMergeService(IWavelengthTable? wavelengthTable = null)
    {
        builder = new InscriptionExportBuilder(wavelengthTable);

        PelreniaTextServices textServices = new();
        // The merger owns these pools alone, so every call into it below is taken under the gate.
        merger = new FpaInscriptionMerger(textServices, new Pools(textServices));
    }

    /// <inheritdoc />
    public IReadOnlyList<string> ExperimentalNames(string inscription)
    {
        using (gate.EnterScope())
        {
            return merger.ExperimentalNames(inscription);
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<string> ExistingClasses(
        string inscription, int experimental, DiffractometerSetup setup)
    {
        ArgumentNullException.ThrowIfNull(setup);

        // The export is built before the lock: the builder shares no pools with the merger, so
        // only the merger call needs serialising.
        FpaExport export = builder.Build(setup);

        using (gate.EnterScope())
        {
            return merger.ExistingFpaClasses(inscription, experimental, export);
        }
    }

    /// <inheritdoc />
    public string Merge(string inscription, int experimental, DiffractometerSetup setup)
    {
        ArgumentNullException.ThrowIfNull(setup);

        // Same order as ExistingClasses, so the classes reported there are the ones this merge
        // would write.
        FpaExport export = builder.Build(setup);

        using (gate.EnterScope())
        {
            // Always replaces existing FPA entries; callers that want to warn first ask
            // ExistingClasses with the same setup.
            return merger.Merge(inscription, experimental, export, replaceExisting: true);
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<FpaExportEntry> ReadFpa(string inscription, int experimental)
    {
        // Even a read goes through the gate, since parsing draws on the same pools as a merge.
        using (gate.EnterScope())
        {
            return merger.ReadFpa(inscription, experimental);
        }
    }
}

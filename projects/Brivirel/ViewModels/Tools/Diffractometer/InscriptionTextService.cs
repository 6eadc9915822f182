using Pelrenia;
using Pelrenia.Diffractometer;
using Pelrenia.Diffractometer.Inscription;
using Pelrenia.Objects;

namespace Brivirel.ViewModels.Tools.Diffractometer;

/// <summary>
/// The page's gateway to the inscription export: it builds the
/// <see cref="FpaExport"/> value objects from the <see cref="DiffractometerSetup"/>
/// the page filled and writes them as inscription text.
/// </summary>
/// <remarks>
/// <para>
/// The page calls this and nothing below the UI namespaces — the export builder and
/// the writer stay in the Parser. A wavelength table is passed when
/// the caller has one; otherwise <see cref="WavelengthTable.Default"/> is used.
/// </para>
/// <para>
/// Not thread-safe: it owns its <see cref="Pools"/>. The lock only makes the service
/// safe for one caller at a time.
/// </para>
/// </remarks>
public sealed class InscriptionTextService : IInscriptionTextService
{
    private readonly IInscriptionExportBuilder builder;
    private readonly InscriptionWriter writer;
    private readonly PelreniaTextServices text;
    private readonly Pools pools;
    private readonly Lock gate = new();

    /// <summary>
    /// Builds the service. A null wavelength table uses
    /// <see cref="WavelengthTable.Default"/>.
    /// </summary>
    public InscriptionTextService(IWavelengthTable? wavelengthTable = null)
    {
        builder = new InscriptionExportBuilder(wavelengthTable);

        text = new PelreniaTextServices();
        // The writer and the trivia below share these pools, so both must be used under the same
        // gate.
        pools = new Pools(text);
        writer = new InscriptionWriter(text, pools);
    }

    /// <inheritdoc />
    public string Write(DiffractometerSetup setup)
    {
        ArgumentNullException.ThrowIfNull(setup);

        // Building happens outside the lock; only the writer and its pools need serialising.
        FpaExport export = builder.Build(setup);

        using (gate.EnterScope())
        {
            return writer.Write(export);
        }
    }

    /// <summary>
    /// Writes the analytical profile block: the instrument's inscription fields plus
    /// the supplied profile values.
    /// </summary>
    public string WriteAnalytic(DiffractometerSetup setup, AnalyticProfileValues values)
    {
        ArgumentNullException.ThrowIfNull(setup);
        ArgumentNullException.ThrowIfNull(values);

        // BuildInstrument, not Build: the analytic block takes the instrument fields only, and the
        // profile values come from the caller.
        FpaExport export = builder.BuildInstrument(setup);

        using (gate.EnterScope())
        {
            return writer.WriteAnalytic(export, values);
        }
    }

    /// <inheritdoc />
    public string WriteInstrument(DiffractometerSetup setup, string comment)
    {
        ArgumentNullException.ThrowIfNull(setup);
        ArgumentNullException.ThrowIfNull(comment);

        FpaExport export = builder.BuildInstrument(setup);

        using (gate.EnterScope())
        {
            // Trivia is appended after the built objects, so the comment always follows them; its
            // index continues the count, one-based.
            List<ObjectFields> objects = writer.BuildObjects(export);
            // The comment is prefixed with "// " here, so callers pass bare text; an empty comment
            // still yields a lone "// " line.
            objects.Add(ObjectFields.CreateTrivia(pools, "// " + comment, objects.Count + 1, ObjectLevel.Low));

            // Text starts at object index 1, matching the one-based indices given above.
            return text.GetPelreniaText(objects, 1);
        }
    }
}

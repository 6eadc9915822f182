namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// Builds an FPA hand-off for a calculated setup: the operator-selected components
    /// simulated on the FPA and the measured experimental installation.
    /// </summary>
    public interface IInscriptionExportBuilder
    {
        /// <summary>
        /// Build covers the FPA phase drawing, while BuildInstrument covers the measured
        /// experimental layout; compare FpaPlacement.
        /// </summary>
        FpaExport Build(DiffractometerSetup setup);
        FpaExport BuildInstrument(DiffractometerSetup setup);
    }
}

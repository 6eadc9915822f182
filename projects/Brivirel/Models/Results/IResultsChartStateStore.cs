namespace Brivirel.Models.Results
{
    /// <summary>
    /// The results charts' stored state for a work folder.
    /// </summary>
    public interface IResultsChartStateStore
    {
        /// <summary>The stored charts of a work folder.</summary>
        ResultsChartWorkState Load(string workFolder);

        /// <summary>Stores a chart entry for a work folder.</summary>
        void Save(string workFolder, ResultsChartEntryState entry);
    }
}

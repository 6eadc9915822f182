namespace Brivirel.Business.Files;

/// <summary>
/// Provides experimental data file names and reading minimum intensity from a file list.
/// </summary>
public interface IExperimentalDataFilesProvider
{
    /// <summary>
    /// Returns all file names (FileName) from experimental data files.
    /// </summary>
    IReadOnlyList<string> GetExperimentalDataFileNames();

    /// <summary>
    /// Reads the minimum intensity (Y) from the specified files.
    /// </summary>
    /// <param name="fileNames">File name enumeration to read.</param>
    /// <param name="minimumY">Minimum intensity value.</param>
    /// <returns>True if a valid minimum value could be read.</returns>
    bool TryGetMinimumIntensity(IEnumerable<string> fileNames, out double minimumY);
}

using Brivirel.Models.Job;

namespace Brivirel.Business.Files
{
    /// <summary>
    /// Reads and writes a Telchar work’s optional XML preferences file.
    /// </summary>
    public interface ITelcharWorkOptionsService
    {
        /// <summary>
        /// Gets the options file path for a work folder.
        /// </summary>
        /// <param name="workFolder">
        /// The work folder.
        /// </param>
        /// <returns>
        /// The full path to the options file.
        /// </returns>
        string GetFilePath(string workFolder);

        /// <summary>
        /// Determines whether the optional file exists for a work folder.
        /// </summary>
        /// <param name="workFolder">
        /// The work folder.
        /// </param>
        /// <returns>
        /// true when the file exists; otherwise false.
        /// </returns>
        bool Exists(string workFolder);

        /// <summary>
        /// Loads Work Options from the optional file.
        /// </summary>
        /// <param name="workFolder">
        /// The work folder.
        /// </param>
        /// <returns>
        /// The loaded options, or null if missing or invalid.
        /// </returns>
        TelcharWorkOptions Load(string workFolder);

        /// <summary>
        /// Saves Work Options to the optional file.
        /// </summary>
        /// <param name="workFolder">
        /// The work folder.
        /// </param>
        /// <param name="options">
        /// The options to save.
        /// </param>
        /// <returns>
        /// true when saved; otherwise false.
        /// </returns>
        bool Save(string workFolder, TelcharWorkOptions options);
    }
}

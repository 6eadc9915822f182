using System;

namespace Brivirel.Business.Files
{
    /// <summary>
    /// Watches the folder of the active work and reports changes to its telchar
    /// inscription that came from outside the application, with the Telchar-initiated
    /// engine writes suppressed. Only one file is watched at a time.
    /// </summary>
    public interface IInscriptionFileWatcher : System.IDisposable
    {
        /// <summary>
        /// Starts watching the folder containing the given inscription file and
        /// records the text Telchar currently holds for it, the baseline every later
        /// comparison is made against.
        /// </summary>
        /// <param name="inscriptionPath">
        /// The full path of the inscription file to watch.
        /// </param>
        /// <param name="knownText">
        /// The text Telchar currently holds for the file, or <c>null</c> to take the
        /// text found on disk as the baseline.
        /// </param>
        void Watch(string inscriptionPath, string knownText);

        /// <summary>
        /// Stops watching and forgets the known text.
        /// </summary>
        void Unwatch();

        /// <summary>
        /// Notes text that is about to be written because Telchar or the engine is
        /// writing it, so the resulting file event is not reported as an outside
        /// change.
        /// </summary>
        /// <param name="text">
        /// The text about to be written.
        /// </param>
        void MarkOwnWrite(string text);

        /// <summary>
        /// The text Telchar currently holds for the watched inscription.
        /// </summary>
        string LastKnownText { get; }

        /// <summary>
        /// Changes to the watched inscription that did not come from Telchar.
        /// </summary>
        System.IObservable<ExternalInscriptionChange> Changes { get; }
    }
}

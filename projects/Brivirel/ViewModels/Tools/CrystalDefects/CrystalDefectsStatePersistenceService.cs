using BaseLibrary;
using BaseLibrary.DependencyInjection;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace Brivirel.ViewModels.Tools.CrystalDefects
{
    /// <summary>
    /// Provides functionality for saving and loading the <see cref="CrystalDefectsState"/> to and from a JSON file,
    /// using the file-services stack (<see cref="IFileServices"/>) for the actual disk access.
    /// </summary>
    public sealed class CrystalDefectsStatePersistenceService : ICrystalDefectsStatePersistenceService
    {
        /// <summary>
        /// The file name the saved processing state is written to, next to the other project files.
        /// </summary>
        public const string FileName = "CrystalDefectsTool.json";

        private readonly IFileServices files;
        /// <summary>
        /// Serializes reads and writes on this instance so that a load never sees a file that a
        /// save on another thread has only partly written.
        /// </summary>
        private readonly Lock gate = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="CrystalDefectsStatePersistenceService"/> class.
        /// </summary>
        /// <param name="fileServices">
        /// The file-services stack used for disk access. When <see langword="null"/> the instance registered in the
        /// container is used; if none is registered either, a new <see cref="FileServices"/> with default components
        /// is created.
        /// </param>
        public CrystalDefectsStatePersistenceService(IFileServices? fileServices = null)
        {
            // A service passed in wins over the container, and a new FileServices is created only
            // when the container also returns null.
            files = fileServices
                ?? Locator.ConstantContainer.Resolve<IFileServices>()
                ?? new FileServices();
        }

        /// <summary>
        /// Loads the processing state saved for the current project folder.
        /// </summary>
        /// <param name="folder">The current project folder (absolute path).</param>
        /// <returns>
        /// The loaded state; <see langword="null"/> when there is no current project folder, the project has
        /// never been processed, or the saved data is unreadable or corrupt.
        /// </returns>
        public CrystalDefectsState? Load(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder))
            {
                return null;
            }

            string json;
            using (gate.EnterScope())
            {
                try
                {
                    json = files.Text.ReadTXT(Path.Combine(folder, FileName));
                }
                catch (IOException)
                {
                    return null; // no file saved yet: treated as "never processed"
                }
                catch (UnauthorizedAccessException)
                {
                    return null;
                }
            }

            // An empty or whitespace-only file counts the same as a missing one, so the serializer
            // is never handed text it would reject.
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                // Deserializing through the source-generated context uses the serializer metadata
                // generated at build time instead of runtime reflection, so properties that
                // context does not cover are not read.
                return JsonSerializer.Deserialize(json, CrystalDefectsStateJsonContext.Default.CrystalDefectsState);
            }
            catch (JsonException)
            {
                return null; // corrupt file: recalculate instead of failing hard
            }
        }

        /// <inheritdoc />
        public void Save(string folder, CrystalDefectsState state)
        {
            // A null state is a caller error and throws, even when the folder is empty and nothing
            // would be written.
            ArgumentNullException.ThrowIfNull(state);

            if (string.IsNullOrWhiteSpace(folder))
            {
                return; // not persisted without a project folder
            }

            string json = JsonSerializer.Serialize(state, CrystalDefectsStateJsonContext.Default.CrystalDefectsState);

            // The JSON is built before the lock is entered, so only the disk write is serialized
            // and serialization does not hold up other callers.
            using (gate.EnterScope())
            {
                try
                {
                    files.Text.WriteTXT(Path.Combine(folder, FileName), json);
                }
                catch (IOException)
                {
                    // Persistence is best-effort: a failed save only costs a later recalculation.
                }
                catch (UnauthorizedAccessException)
                {
                    // Persistence is best-effort: a failed save only costs a later recalculation.
                }
            }
        }
    }
}

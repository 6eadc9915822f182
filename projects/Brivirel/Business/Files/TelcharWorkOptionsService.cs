/*
 * Stores per-work preferences as an indented XML file named by FileName inside the work folder.
 * Load and Save share one static serializer and go through the file services for text reads and
 * writes. Both swallow every exception, so failures surface only as a null result or false.
 */
using System.Xml;

using Brivirel.Models.Job;

using BaseLibrary;
using BaseLibrary.DependencyInjection;

namespace Brivirel.Business.Files
{
    /// <summary>
    /// Reads and writes a Telchar work’s optional XML preferences file.
    /// </summary>
    public sealed class TelcharWorkOptionsService : ITelcharWorkOptionsService
    {
        public const string FileName = "TelcharOptions.xml";

        private static readonly System.Xml.Serialization.XmlSerializer Serializer =
            new System.Xml.Serialization.XmlSerializer(typeof(TelcharWorkOptions));

        private readonly IFileServices fileServices;

        /// <summary>
        /// Initializes the options service.
        /// </summary>
        /// <param name="fileServices">
        /// The file services used for large file writes.
        /// </param>
        public TelcharWorkOptionsService(IFileServices fileServices = null)
        {
            // Falls back from the argument to the container's registration, then to a FileServices
            // built with null parts, so the field is never null.
            this.fileServices =
                fileServices
                ?? Locator.ConstantContainer?.Resolve<IFileServices>()
                ?? new FileServices(null, null, null, null, null);
        }

        /// <inheritdoc />
        public string GetFilePath(string workFolder) =>
            System.IO.Path.Combine(workFolder, FileName);

        /// <inheritdoc />
        public bool Exists(string workFolder) =>
            !string.IsNullOrWhiteSpace(workFolder) && System.IO.File.Exists(GetFilePath(workFolder));

        /// <inheritdoc />
        public TelcharWorkOptions Load(string workFolder)
        {
            // Exists also rejects a null or blank folder, so Load returns null before Path.Combine
            // could throw.
            if (!Exists(workFolder))
                return null;

            try
            {
                string xml = fileServices.Text.ReadTXT(GetFilePath(workFolder));

                // An empty or whitespace-only file counts as having no options rather than as
                // malformed XML.
                if (string.IsNullOrWhiteSpace(xml))
                    return null;

                using var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml));

                return Serializer.Deserialize(reader) as TelcharWorkOptions;
            }
            catch
            {
                // Unreadable or malformed content also returns null, so callers cannot tell it
                // apart from a missing file.
                return null;
            }
        }

        /// <inheritdoc />
        public bool Save(string workFolder, TelcharWorkOptions options)
        {
            if (string.IsNullOrWhiteSpace(workFolder) || options == null)
                return false;

            try
            {
                if (!System.IO.Directory.Exists(workFolder))
                    fileServices.Directory.CreatAllPath(workFolder);

                using var sw = new System.IO.StringWriter();

                // The writer is disposed in its own block so its buffered output is flushed into
                // the StringWriter before ToString reads it; read earlier, the XML could be
                // truncated.
                using (var writer = System.Xml.XmlWriter.Create(
                    sw,
                    new System.Xml.XmlWriterSettings { Indent = true }))
                {
                    Serializer.Serialize(writer, options);
                }

                // Success is whatever the file services' write reports.
                return fileServices.Text.WriteTXT(GetFilePath(workFolder), sw.ToString());
            }
            catch
            {
                return false;
            }
        }
    }
}

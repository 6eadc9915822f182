using System;
using System.IO;
using Pelrenia.Telchar;
using Pelrenia.Workspace;

namespace Pelrenia.Runs
{
    /// <summary>
    /// Maps the options of the Telchar engine: the work's
    /// <c>TelcharOptions.xml</c> plus the request's fields — the total
    /// step limit and the progress and refinement callbacks.
    /// </summary>
    public static class WorkTelcharOptions
    {
        /// <summary>
        /// Default step limit, used when the request asks for none.
        /// </summary>
        public const int MaxSteps = 1000;

        /// <summary>
        /// Builds the <see cref="TelcharRunOptions"/> for a run: the request's settings or,
        /// without them, the work's settings from <see cref="Read"/>, plus the request's
        /// overrides.
        /// </summary>
        public static TelcharRunOptions Build(string workFolder, WorkRunRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);

            // Settings carried by the request take precedence over the work's file, which is then
            // not read.
            var settings = request.TelcharSettings ?? Read(workFolder);
            TelcharRunOptions options;
            if (settings is not null)
            {
                options = TelcharRunOptions.Default with
                {
                    AllowEditInscription = settings.AllowEditInscription,
                    ProcessPreferredOrientation = settings.ProcessPreferredOrientation,
                    IsLatticeStandard = settings.IsLatticeStandard,
                    RefineInstrumentParameters = settings.RefineInstrumentParameters,
                    RunFinalMarathon = settings.RunFinalMarathon,
                    EnforcePhysicalDisplacement = settings.EnforcePhysicalDisplacement,
                    ConvertUisoToUanis = settings.ConvertUisoToUanis,
                    RestartCount = settings.RestartCount,
                };
            }
            else
            {
                // Without any settings, editing the inscription is still allowed, matching what
                // Effective reports.
                options = TelcharRunOptions.Default with
                {
                    AllowEditInscription = true,
                };
            }

            // Applied last, so these request fields override whichever settings were used; a null
            // step limit falls back to 1000.
            return options with
            {
                MaxSteps = request.TelcharMaxSteps ?? MaxSteps,
                Progress = request.TelcharProgress,
                OnParameterRefined = request.OnParameterRefined,
            };
        }

        /// <summary>
        /// The work's effective Telchar options. With no settings recorded, the default
        /// options with editing of the inscription allowed.
        /// Read-only: it just computes.
        /// </summary>
        public static TelcharWorkSettings Effective(string workFolder)
        {
            var settings = Read(workFolder);
            if (settings is not null)
            {
                return settings;
            }

            var options = TelcharRunOptions.Default;
            // Mirrors the fallback in Build so the reported settings match what a run would use.
            return new TelcharWorkSettings(
                AllowEditInscription: true,
                ProcessPreferredOrientation: options.ProcessPreferredOrientation,
                IsLatticeStandard: options.IsLatticeStandard,
                RefineInstrumentParameters: options.RefineInstrumentParameters,
                RunFinalMarathon: options.RunFinalMarathon,
                EnforcePhysicalDisplacement: options.EnforcePhysicalDisplacement,
                ConvertUisoToUanis: options.ConvertUisoToUanis,
                RestartCount: options.RestartCount);
        }

        /// <summary>
        /// The work's Telchar settings (in <c>TelcharOptions.xml</c>), or <c>null</c> when the
        /// work has none.
        /// </summary>
        public static TelcharWorkSettings Read(string workFolder)
        {
            // A null or blank folder means no settings, not an error.
            if (string.IsNullOrWhiteSpace(workFolder))
            {
                return null;
            }

            var file = Path.Combine(workFolder, "TelcharOptions.xml");
            try
            {
                // A missing file or unparseable content both yield null, letting callers fall back
                // to the defaults.
                return File.Exists(file)
                    && TelcharOptionsXml.TryRead(File.ReadAllText(file), out var settings)
                        ? settings
                        : null;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Read and access failures are treated as having no settings; other exceptions
                // propagate.
                return null;
            }
        }
    }
}

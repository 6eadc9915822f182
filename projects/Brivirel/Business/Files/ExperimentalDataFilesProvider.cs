/*
 * Reads the file list held by the injected files business object and offers two views of its
 * data-type entries: display names built from name and extension, and the lowest Y value among
 * entries whose names were requested. Each call walks the current list again, skipping null
 * entries and entries of any other type.
 */
using System;
using System.Collections.Generic;
using Brivirel.Models.Files;

namespace Brivirel.Business.Files
{
    public sealed class ExperimentalDataFilesProvider : IExperimentalDataFilesProvider
    {
        private readonly IFilesBusiness filesBusiness;

        public ExperimentalDataFilesProvider(IFilesBusiness filesBusiness)
        {
            // Rejecting null here lets both methods use filesBusiness without further checks.
            this.filesBusiness = filesBusiness ?? throw new ArgumentNullException(nameof(filesBusiness));
        }

        public IReadOnlyList<string> GetExperimentalDataFileNames()
        {
            List<FileWorkInfo> files = filesBusiness.Files;
            if (files == null || files.Count == 0)
            {
                return Array.Empty<string>();
            }

            List<string> result = new List<string>(files.Count);

            foreach (FileWorkInfo file in files)
            {
                if (file == null)
                {
                    continue;
                }

                if (file.Type != FileWorkType.Data)
                {
                    continue;
                }

                // For example, Name "run1" with Extension "csv" gives "run1.csv", and a blank
                // extension gives just "run1".
                string displayName = string.IsNullOrWhiteSpace(file.Extension)
                    ? file.Name
                    : $"{file.Name}.{file.Extension}";

                // This only catches the no-extension case, because a non-blank extension always
                // produces a non-blank string.
                if (string.IsNullOrWhiteSpace(displayName))
                {
                    continue;
                }

                result.Add(displayName);
            }

            return result;
        }

        /// <summary>
        /// Returns false with minimumY left at 0 when the names are null or all blank, the file
        /// list is empty, or no matching entry supplies a usable point.
        /// </summary>
        public bool TryGetMinimumIntensity(IEnumerable<string> fileNames, out double minimumY)
        {
            minimumY = 0d;

            if (fileNames == null)
            {
                return false;
            }

            List<FileWorkInfo> files = filesBusiness.Files;
            if (files == null || files.Count == 0)
            {
                return false;
            }

            // The set is case-insensitive, so "Run1.CSV" matches "run1.csv", and repeated names
            // collapse to one.
            HashSet<string> requestedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (string fileName in fileNames)
            {
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    requestedNames.Add(fileName);
                }
            }

            if (requestedNames.Count == 0)
            {
                return false;
            }

            bool found = false;
            double min = double.MaxValue;

            foreach (FileWorkInfo file in files)
            {
                if (file == null)
                {
                    continue;
                }

                if (file.Type != FileWorkType.Data)
                {
                    continue;
                }

                if (file.Data is null)
                {
                    continue;
                }

                // A request matches either the value of GetFullName() or the bare Name.
                if (!requestedNames.Contains(file.GetFullName()) && !requestedNames.Contains(file.Name))
                {
                    continue;
                }

                foreach ((double fileX, double y) in file.Data)
                {
                    if (y < min)
                    {
                        min = y;
                        // found is set only when some Y is below double.MaxValue, so a matching
                        // file with no points does not count as a result.
                        found = true;
                    }
                }
            }

            if (!found)
            {
                return false;
            }

            minimumY = min;
            return true;
        }
    }
}

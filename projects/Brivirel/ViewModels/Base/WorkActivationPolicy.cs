using System.IO;

namespace Brivirel.ViewModels.Base
{
    /// <summary>
    /// The decision taken when an externally requested file opens while another work is active.
    /// </summary>
    public readonly record struct WorkActivationDecision(string Folder, string Title, bool HasWork, string WorkTitleOverride);

    /// <summary>
    /// Pure work activation policy; contains no UI and touches no disk.
    /// </summary>
    public sealed class WorkActivationPolicy
    {
        public WorkActivationDecision Decide(
            string folderWorkActive,
            string customFileActive,
            bool hasWorkActive,
            string workActiveFolder,
            string workActiveTitle)
        {
            // The externally opened file takes over only when both its folder and its file name
            // are given.
            if (!string.IsNullOrWhiteSpace(folderWorkActive) && !string.IsNullOrWhiteSpace(customFileActive))
            {
                // A file inside the already active work folder falls through and keeps the current
                // work and its title.
                if (!hasWorkActive || folderWorkActive != workActiveFolder)
                    return new WorkActivationDecision(
                        folderWorkActive,
                        null,
                        !string.IsNullOrWhiteSpace(customFileActive),
                        Path.GetFileNameWithoutExtension(customFileActive));
            }

            // With no usable request, the active work is kept unchanged; with neither, an empty
            // decision is returned.
            if (hasWorkActive)
                return new WorkActivationDecision(workActiveFolder, workActiveTitle, true, null);

            return new WorkActivationDecision(null, null, false, null);
        }
    }
}

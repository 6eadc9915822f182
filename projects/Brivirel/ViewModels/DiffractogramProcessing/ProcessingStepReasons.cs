/*
 * Builds the text that explains why a step, profile fit or search action cannot start now,
 * returning null when it can. Checks run in a fixed order and the first failing one supplies the
 * message: another step busy, then the step-specific conditions, with no data file selected
 * checked ahead of missing peaks.
 */
namespace Brivirel.ViewModels.DiffractogramProcessing;

internal static class ProcessingStepReasons
{
    /// <summary>
    /// The step number in the message is the enum's numeric value, so the wording follows the
    /// enum's numbering.
    /// </summary>
    internal static string RunStepFirst(ProcessingStepKind upstream) => $"Run step {(int)upstream} first";

    internal static string? Run(ProcessingStepKind kind, bool busy, bool running, bool selected, bool monochromatic)
    {
        // Being busy blocks only when the caller is not the step that is running, so the running
        // step's own control stays available.
        if (busy && !running)
        {
            return "Another step is running";
        }

        if (!selected)
        {
            return "Select a data file first";
        }
        // With a file selected, only the Kα2 step has a further condition, and a monochromatic
        // source rules it out.
        return kind == ProcessingStepKind.KAlpha2 && monochromatic
            ? "Source is monochromatic"
            : null;
    }

    internal static string? Step(ProcessingStepKind kind, bool busy, bool running, bool selected, bool monochromatic,
        bool peaksExist, bool customProfileMode, bool customScriptExists)
    {
        // Every step except profile fit uses the shared checks in Run unchanged.
        if (kind != ProcessingStepKind.ProfileFit)
        {
            return Run(kind, busy, running, selected, monochromatic);
        }

        if (busy && !running)
        {
            return "Another step is running";
        }

        // Custom profile mode skips both the file check and the peak check and needs only a pasted
        // script.
        if (customProfileMode)
        {
            // TTH mode is a predefined experiment, so the file and the peak detection are beside
            // the point.
            return customScriptExists ? null : "Paste a model first";
        }

        if (!selected)
        {
            return "Select a data file first";
        }
        return peaksExist ? null : RunStepFirst(ProcessingStepKind.Peaks);
    }

    internal static string? Search(bool busy, bool running, bool hasPeakList)
    {
        if (busy && !running)
        {
            return "Another step is running";
        }
        // Search checks only for a peak list and does not require a selected file.
        return hasPeakList ? null : RunStepFirst(ProcessingStepKind.Peaks);
    }
}

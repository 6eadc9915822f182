using System;
using System.Collections.Generic;

namespace Pelrenia.Runs
{
    /// <summary>
    /// The run history of a work: the runs, their attempts, comparisons and pins, and the
    /// texts of the inscriptions they reference.
    /// </summary>
    public interface IRunHistoryStore
    {
        /// <summary>
        /// Begins a run record for <paramref name="work"/> with the given input text.
        /// </summary>
        RunHistoryPending Begin(
            string work,
            string origin,
            char mode,
            string inputText,
            DateTime? startedUtc = null);

        /// <summary>
        /// Records a pending run's outcome.
        /// </summary>
        RunHistoryWriteResult Complete(RunHistoryPending pending, RunHistoryCompletion completion);

        /// <summary>The runs of <paramref name="work"/>.</summary>
        IReadOnlyList<RunHistoryEntry> List(string work, int skip = 0, int take = int.MaxValue);

        /// <summary>The run numbered <paramref name="number"/> of <paramref name="work"/>.</summary>
        RunHistoryEntry Get(string work, int number);

        /// <summary>How many runs <paramref name="work"/> has recorded.</summary>
        int Count(string work);

        /// <summary>
        /// The full text of an inscription, by its hash.
        /// </summary>
        string ReadText(string work, string hash);

        /// <summary>The current head of <paramref name="work"/>.</summary>
        RunHistoryHead Head(string work);

        /// <summary>
        /// Sets the head to run <paramref name="number"/>.
        /// </summary>
        RunHistoryWriteResult SetHead(string work, int number);

        /// <summary>
        /// Pins run <paramref name="number"/> under <paramref name="name"/>.
        /// </summary>
        RunHistoryWriteResult Pin(string work, int number, string name);

        /// <summary>Removes the pin of run <paramref name="number"/>.</summary>
        RunHistoryWriteResult Unpin(string work, int number);

        /// <summary>Renames the pin of run <paramref name="number"/> to <paramref name="name"/>.</summary>
        RunHistoryWriteResult RenamePin(string work, int number, string name);

        /// <summary>Records a name for the branch of run <paramref name="number"/>.</summary>
        RunHistoryWriteResult RenameBranch(string work, int number, string name);

        /// <summary>
        /// Attaches a summary to run <paramref name="number"/>.
        /// </summary>
        RunHistoryWriteResult AttachSummary(string work, int number, RunHistorySummary summary);

        /// <summary>
        /// Registers one attempt of a run.
        /// </summary>
        RunHistoryWriteResult AppendAttempt(string work, RunHistoryAttempt attempt);

        /// <summary>Every attempt of <paramref name="work"/>.</summary>
        IReadOnlyList<RunHistoryAttempt> Attempts(string work);

        /// <summary>Registers one comparison.</summary>
        RunHistoryWriteResult AppendComparison(string work, RunHistoryComparison comparison);

        /// <summary>Every comparison of <paramref name="work"/>.</summary>
        IReadOnlyList<RunHistoryComparison> Comparisons(string work);

        /// <summary>
        /// Attaches a file to run <paramref name="number"/>.
        /// </summary>
        RunHistoryWriteResult Attach(string work, int number, string fileName, byte[] content);

        /// <summary>The attachments of run <paramref name="number"/>.</summary>
        IReadOnlyList<string> Attachments(string work, int number);

        /// <summary>
        /// Imports the legacy records <paramref name="items"/> of <paramref name="work"/> from
        /// <paramref name="source"/>.
        /// </summary>
        RunHistoryLegacyImportResult ImportLegacy(
            string work,
            string source,
            IReadOnlyList<RunHistoryLegacyItem> items);
    }
}

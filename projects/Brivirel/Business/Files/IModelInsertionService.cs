using Brivirel.Models.Basic;

namespace Brivirel.Business.Files
{
    /// <summary>
    /// Plans the exact text to put into a telchar inscription for the selected model, and
    /// offers only the facts the model panel needs to present. It never saves — the caller
    /// decides whether the plan is inserted into the editor or written to disk.
    /// </summary>
    public interface IModelInsertionService
    {
        /// <summary>
        /// The <c>$exp [...]</c> labels offered for the inscription, in declaration order.
        /// Empty when the inscription declares none — a missing or unreadable file is an
        /// empty list, not an error.
        /// </summary>
        System.Collections.Generic.IReadOnlyList<string> ExperimentalLabels(string inscription);

        /// <summary>
        /// The zero-based index of the labeled line that currently holds the given data
        /// file, or null when none of them does.
        /// </summary>
        System.Nullable<int> ExperimentalIndexOf(string inscription, string dataFile);

        /// <summary>
        /// The replacement text for the request — a fully whole-file replacement, or a
        /// single edited line — or a red diagnostic that rejects the request without any of
        /// the text mutating.
        /// </summary>
        ModelInsertionPlan Plan(string inscription, ModelInsertionRequest request);
    }
}

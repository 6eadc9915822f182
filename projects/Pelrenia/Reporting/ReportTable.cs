using System.Collections.Generic;

namespace Pelrenia.Reporting
{
    /// <summary>
    /// Writer-agnostic in-memory representation of a tabular report.
    ///
    /// Rows may contain <see cref="ReportCell.Empty"/> sentinels for cells
    /// that don't apply.
    /// </summary>
    public sealed record ReportTable(
        string?                                Title,
        IReadOnlyList<ReportColumn>            Columns,
        IReadOnlyList<IReadOnlyList<ReportCell>> Rows,
        string?                                 Note = null)
    {
        /// <summary>
        /// True only when there are no rows. A table with columns and a title but no rows still
        /// counts as empty, and a row made entirely of Empty cells does not.
        /// </summary>
        public bool IsEmpty => Rows.Count == 0;
    }
}

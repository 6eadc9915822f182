/*
 * Finds columns with no usable normal-equation diagonal and reports them to the diagnostics sink.
 * Joint-solve columns are written at once, and their keys are kept so later one-by-one reports for
 * them are suppressed. One-by-one columns are queued without duplicates until FlushOneByOne writes
 * them as one message and resets all state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrenia;

namespace Pelrenia.Objects
{
    public static class NullColumn
    {
        /// <summary>
        /// True for zero, negative, NaN (since NaN &gt; 0 is false) and subnormal values; for
        /// example 1e-310 is null while 1e-300 is not.
        /// </summary>
        public static bool IsNull(double normalDiagonal) => !(normalDiagonal > 0) || double.IsSubnormal(normalDiagonal);
    }

    public sealed class NullColumnReport : INullColumnReport
    {
        private readonly IDiagnosticsSink sink;
        private readonly List<(int key, string label)> pending = new();
        private readonly HashSet<int> pendingKeys = new();
        private readonly HashSet<int> reportedSinceFlush = new();

        public const string JointText = "have no effect on the calculated pattern (zero Jacobian column), frozen in the joint step and refined one-by-one";
        public const string OneByOneText = "have no effect on the calculated pattern (zero Jacobian column), left unchanged in the one-by-one step";

        public NullColumnReport(IDiagnosticsSink sink)
        {
            ArgumentNullException.ThrowIfNull(sink);
            this.sink = sink;
        }

        public void ReportJointSolve(int terminalLevel, IReadOnlyList<(int Key, string Label)> columns)
        {
            if (columns is null || columns.Count == 0) return;
            foreach ((int key, _) in columns)
                reportedSinceFlush.Add(key);
            string message = Format(JointText, columns);
            sink.TerminalWrite(ref terminalLevel, ref message);
        }

        public void AddOneByOne(int key, string label)
        {
            // Skips keys already reported by the joint step since the last flush. HashSet.Add
            // returns false for a repeat, so the first label queued for a key is kept.
            if (reportedSinceFlush.Contains(key) || !pendingKeys.Add(key))
                return;
            pending.Add((key, label));
        }

        public void FlushOneByOne(int terminalLevel)
        {
            if (pending.Count > 0)
            {
                string message = Format(OneByOneText, pending);
                sink.TerminalWrite(ref terminalLevel, ref message);
            }
            // Also empties reportedSinceFlush, so a key reported in the joint step can be queued
            // again after the flush.
            Clear();
        }

        public void Clear()
        {
            pending.Clear();
            pendingKeys.Clear();
            reportedSinceFlush.Clear();
        }

        private static string Format(string text, IReadOnlyList<(int key, string label)> columns)
            => $"NULL COLUMN: {columns.Count} parameter(s) {text}: {string.Join(", ", columns.Select(c => c.label))}";
    }
}

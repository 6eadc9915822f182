using Pelrenia.Analysis;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text;

using Pelrenia.Objects;

using Pelrenia.Basic;
using BaseLibrary;
using Pelrenia.Services;
using BaseLibrary.General;
using NodeType = Pelrenia.ProcessCodeBasic.ProcessTextServices.NodeType;

namespace Pelrenia.Telchar
{

    /// <summary>
    /// Pure helpers that operate on the text of a Pelrenia experiment file: enumerating the numeric
    /// value tokens of the dataset body together with the marker that tells whether each one is a
    /// refinable (<c>@</c> or <c>!</c>) or a plain value, and applying replacement edits. The file
    /// text stays the single source of truth; nothing here mutates interface state.
    /// </summary>
    internal static class TelcharTextTools
    {
        /// <summary>
        /// Enumerates the numeric value tokens of the dataset body of the experiment text, in file
        /// order. Tokens that inside an explicit variable declaration (<c>V</c>/<c>Va</c>,
        /// <c>ValueRanges</c>) are recognized from the fields already fitted in the text and located
        /// with a focused scan rather than the token scanner, which truncates their unparenthesized
        /// uncertainty. Comments, quoted strings and parenthesized expressions are skipped, line
        /// positions and the leading marker are preserved, and only the span of the (possibly signed)
        /// number is reported. To edit one of those declaration tokens, reuse its
        /// <see cref="NumberToken.Offset"/> and <see cref="NumberToken.End"/>.
        /// </summary>
        public static List<NumberToken> EnumerateNumberTokens(IPelreniaTextServices services, string sin)
        {
            List<NumberToken> list = [];
            if (string.IsNullOrEmpty(sin)) {
                return list;
            }

            // The explicit variable declarations are recognized from the fields the file already
            // carries rather than by the token scanner, which truncates their unparenthesized
            // uncertainty: the value token is located with a focused scan instead.
            CollectExplicitVariableTokens(services, sin, out List<(int, int)> excluded, out List<NumberToken> valueTokens);

            // When the File flags their own lines as void, every token there is file-flagged for
            // the refinement and is no token at all for Telchar.
            var voidLines = VoidLineRanges(sin);
            if (voidLines.Count > 0) {
                excluded.AddRange(voidLines);
                // The void ranges are applied to the explicit-variable tokens as well. Those were
                // collected before the scan and would otherwise survive inside a void block.
                valueTokens.RemoveAll(t => IsInExcludedRange(t.Offset, voidLines));
            }

            // The ReferenceCell values follow no numbered rule at all, so their lines are set
            // aside from the token scan.
            var referenceCellLines = ReferenceCellLineRanges(sin);
            if (referenceCellLines.Count > 0) {
                excluded.AddRange(referenceCellLines);
                // Same filtering as for void lines. A ReferenceCell line may also hold an explicit
                // declaration's value token.
                valueTokens.RemoveAll(t => IsInExcludedRange(t.Offset, referenceCellLines));
            }

            int i = 0;
            int n = sin.Length;
            while (i < n) {
                char ch = sin[i];
                if (char.IsWhiteSpace(ch)) {
                    i++;
                    continue;
                }

                // Comment: skip to end of line, keeping any value it might contain unadjusted.
                if (ch == '/' && i + 1 < n && sin[i + 1] == '/') {
                    while (i < n && sin[i] != '\n') {
                        i++;
                    }
                    continue;
                }

                // Quoted string: skip, so digits inside never count as value tokens.
                if (ch == '"') {
                    i++;
                    while (i < n && sin[i] != '"') {
                        i++;
                    }
                    if (i < n) {
                        i++;
                    }
                    continue;
                }

                // Parenthesized expression values such as (1/2): their embedded numbers are not
                // plain data values, so the whole balanced group is left alone.
                if (ch == '(') {
                    // Depth starts at 0 and the current '(' raises it to 1, so the group closes at
                    // its matching ')'. An unbalanced group swallows the rest of the text.
                    int depth = 0;
                    while (i < n) {
                        if (sin[i] == '(') {
                            depth++;
                        } else if (sin[i] == ')') {
                            depth--;
                            if (depth <= 0) {
                                i++;
                                break;
                            }
                        }
                        i++;
                    }
                    continue;
                }

                // Bracketed value lists such as F[SOF 2 1 0.5]: the numbers inside form one value
                // and are handled by the List method, so they are not enumerated as plain tokens.
                if (ch == '[') {
                    // Same balanced skip as for parentheses. An unclosed '[' consumes the rest of
                    // the text.
                    int depth = 0;
                    while (i < n) {
                        if (sin[i] == '[') {
                            depth++;
                        } else if (sin[i] == ']') {
                            depth--;
                            if (depth <= 0) {
                                i++;
                                break;
                            }
                        }
                        i++;
                    }
                    continue;
                }

                // Fixed-number marker '#' immediately followed by a number: the fixed number is
                // skipped whole.
                if (ch == '#' && i + 1 < n && (char.IsDigit(sin[i + 1]) || sin[i + 1] == '-' || sin[i + 1] == '+' || sin[i + 1] == '.')) {
                    i++; // consume '#'
                    // The fixed number runs until whitespace, '(' or '"'. A '{...}' rest block
                    // inside it is skipped whole, so spaces inside the braces do not end it.
                    while (i < n && !char.IsWhiteSpace(sin[i]) && sin[i] != '(' && sin[i] != '"') {
                        // Skip a rest block in braces.
                        if (sin[i] == '{') {
                            // The brace skip also stops at a newline, so an unclosed '{' cannot
                            // run past its own line.
                            while (i < n && sin[i] != '}' && sin[i] != '\n') {
                                i++;
                            }
                            if (i < n && sin[i] == '}') {
                                i++;
                            }
                            continue;
                        }

                        // Comment interrupting the fixed number.
                        if (sin[i] == '/' && i + 1 < n && sin[i + 1] == '/') {
                            break;
                        }
                        i++;
                    }

                    continue;
                }

                // Try parsing a number token.
                int start = i;
                int end = i;
                // FitFixNumber may move start before i, for example onto a leading '@' or '!', and
                // reports end inclusively. The checks below reject any span that ends before the
                // scan position, so the loop can never step backwards.
                string? parsed = services.FitFixNumber(sin, ref start, ref end);
                if (parsed != null && start >= 0 && start < n && end >= start && end < n && end >= i) {
                    // A number inside an excluded range, such as the fields of a clamped uncertainty, is
                    // skipped whole. Explicit variable values passed the same check earlier: they are
                    // read from the already fitted fields, so their own declaration range holds them.
                    if (!IsInExcludedRange(start, excluded)) {
                        // The marker is the character at the token start. Any other leading
                        // character marks a plain value.
                        char marker = sin[start] == '@' ? '@' : sin[start] == '!' ? '!' : ' ';
                        list.Add(new NumberToken(start, end, marker));
                    }
                    // End is inclusive, so scanning resumes on the character after the token.
                    i = end + 1;
                    continue;
                }

                // Not a number: skip the whole word so a number inside it is not misread.
                int wordStart = i;
                while (i < n && !char.IsWhiteSpace(sin[i]) && sin[i] != '(' && sin[i] != '"') {
                    i++;
                }
                // When the first character is '(' or '"' but not at a group start, for example a
                // stray ')', no word was consumed. The forced step keeps the loop from stalling.
                if (i == wordStart) {
                    i++; // Always advance to guarantee progress.
                }
            }

            // Explicit variable values keep their file order together with the others, so every
            // consumer addresses them through the usual occurrence-numbered lists.
            if (valueTokens.Count > 0) {
                list.AddRange(valueTokens);
                // Explicit-variable tokens were collected separately, so the merged list is
                // re-sorted by offset. Consumers rely on file order to number occurrences.
                list.Sort(static (x, y) => x.Offset.CompareTo(y.Offset));
            }
            return list;
        }


        /// <summary>
        /// Computes, for each token, the parameter order within its own editing line: the order of
        /// the parameter span the token lies in, or else its position among the line's tokens.
        /// </summary>
        internal static int[] ComputeTokenOrders(IPelreniaTextServices services, string sin, IReadOnlyList<NumberToken> tokens, int[] tokenLine)
        {
            int[] orders = new int[tokens.Count];
            if (tokens.Count == 0) {
                return orders;
            }

            // Build a lookup of parameter spans by line so each token's Order can be read from
            // the AST directly, independent of physical-line indexing.
            var spansByLine = new Dictionary<int, List<ParameterSpan>>();
            foreach (ParameterSpan ps in services.EnumerateParameterSpans(ref sin)) {
                if (!spansByLine.TryGetValue(ps.Line, out var spans)) {
                    spansByLine[ps.Line] = spans = [];
                }
                spans.Add(ps);
            }

            // Fallback counter per line for tokens that have no parameter span (e.g. values
            // that live inside an explicit variable declaration rather than the data row).
            var tokensPerLine = new Dictionary<int, int>();

            for (int i = 0; i < tokens.Count; i++) {
                int line = tokenLine[i];
                // The fallback order counts every token of the line, including those covered by a
                // span. A token without a span therefore takes its raw position among the line's
                // tokens.
                int fallbackOrder = tokensPerLine.TryGetValue(line, out int cnt) ? cnt : 0;
                tokensPerLine[line] = fallbackOrder + 1;

                int resolvedOrder = -1;
                if (spansByLine.TryGetValue(line, out List<ParameterSpan>? spans)) {
                    foreach (ParameterSpan span in spans) {
                        // The span end is exclusive here (Offset + Length), unlike the inclusive
                        // NumberToken.End.
                        if (tokens[i].Offset >= span.Offset && tokens[i].Offset < span.Offset + span.Length) {
                            resolvedOrder = span.Order;
                            break;
                        }
                    }
                }

                // A span order of 0 is valid, so only -1 means no span matched.
                orders[i] = resolvedOrder >= 0 ? resolvedOrder : fallbackOrder;
            }
            return orders;
        }

        /// <summary>
        /// Builds a per-line count of how many numeric parameters a line actually carries.
        /// Derived from two sources: parameter spans (which cover values inside declarations
        /// like <c>Zero@ 0.5</c> and value lists) and enumerated number tokens (which add
        /// bare data values at the end of a line, e.g. <c>(1.0 0.5 0 0)</c> on a LIB head).
        /// Lines the spans do not cover take their count from the tokens.
        /// </summary>
        internal static Dictionary<int, int> ComputeLineParameterCounts(IPelreniaTextServices services, string sin)
        {
            var counts = new Dictionary<int, int>();
            if (string.IsNullOrEmpty(sin)) {
                return counts;
            }

            // Count from parameter spans (covers declarations and value lists).
            foreach (ParameterSpan ps in services.EnumerateParameterSpans(ref sin)) {
                // The count is the highest span order plus one. Gaps in the orders still count as
                // parameters: orders 0 and 3 give a count of 4.
                counts[ps.Line] = System.Math.Max(counts.TryGetValue(ps.Line, out int c) ? c : 0, ps.Order + 1);
            }

            // Count from enumerated number tokens (covers bare data values that have no
            // declaration context and are therefore not visited by the AST walker).
            var tokenCounts = new Dictionary<int, int>();
            foreach (NumberToken token in EnumerateNumberTokens(services, sin)) {
                int line = CountNewlines(sin, token.Offset);
                tokenCounts[line] = (tokenCounts.TryGetValue(line, out int c) ? c : 0) + 1;
            }

            // Lines without any parameter span take the token count.
            foreach (var kvp in tokenCounts) {
                // Spans win wherever they exist. Token counts only fill lines that no span
                // touches, so the two sources are never added together.
                if (!counts.ContainsKey(kvp.Key)) {
                    counts[kvp.Key] = kvp.Value;
                }
            }

            return counts;
        }

        /// <summary>
        /// Resets any refined number (<c>@</c>/<c>!</c>) on a line whose first word is in
        /// <paramref name="classNames"/> back to fixed, because Pelrenia silently ignores their flags.
        /// Returns the text and the class names that were reset.
        /// </summary>
        public static (string Text, IReadOnlyList<string> FixedClasses) FixNonRefinableProperties(IPelreniaTextServices services, string sin, IReadOnlySet<string> classNames)
        {
            if (string.IsNullOrEmpty(sin) || classNames == null || classNames.Count == 0) {
                return (sin, Array.Empty<string>());
            }

            var edits = new List<(int, int, string)>();
            var fixedClasses = new List<string>();

            foreach (NumberToken token in EnumerateNumberTokens(services, sin)) {
                if (token.Marker is not ('@' or '!')) {
                    continue;
                }
                string firstWord = services.GetFirstWordInLine(ref sin, token.Offset);
                if (string.IsNullOrWhiteSpace(firstWord)) {
                    continue;
                }
                string firstTrimmed = firstWord.Trim();
                if (!classNames.Contains(firstTrimmed)) {
                    continue;
                }

                // FitFixNumber yields the fixed form of the number; tokens it rejects are left
                // alone.
                int fitStart = token.Offset;
                int fitEnd = token.Offset;
                string? fixedNum = services.FitFixNumber(sin, ref fitStart, ref fitEnd);
                if (fixedNum == null) {
                    continue;
                }

                edits.Add((fitStart, fitEnd, fixedNum));
                // The class list keeps first-seen spelling and drops case-insensitive duplicates.
                // The classNames lookup above uses whatever comparer the set was built with.
                if (!fixedClasses.Contains(firstTrimmed, StringComparer.OrdinalIgnoreCase)) {
                    fixedClasses.Add(firstTrimmed);
                }
            }

            if (edits.Count == 0) {
                return (sin, Array.Empty<string>());
            }
            return (ApplyEdits(sin, edits), fixedClasses);
        }

        /// <summary>
        /// Resets every refinable number (<c>@</c>/<c>!</c>) found inside recognized simulation blocks
        /// (<c>Simulation</c> or <c>DataSimulation</c>) back to fixed (<c>#</c>), including every
        /// value on continuation lines.
        /// </summary>
        public static (string Text, IReadOnlyList<string> FixedBlocks) FixSimulationRefinableParameters(IPelreniaTextServices services, string sin)
        {
            if (string.IsNullOrEmpty(sin)) {
                return (sin, Array.Empty<string>());
            }

            Dictionary<int, string> simLines = CollectSimulationBlockLines(sin);
            if (simLines.Count == 0) {
                return (sin, Array.Empty<string>());
            }

            var edits = new List<(int, int, string)>();
            var fixedBlocks = new List<string>();

            foreach (NumberToken token in EnumerateNumberTokens(services, sin)) {
                if (token.Marker is not ('@' or '!')) {
                    continue;
                }
                int line = CountNewlines(sin, token.Offset);
                if (!simLines.TryGetValue(line, out string? blockName)) {
                    continue;
                }

                int fitStart = token.Offset;
                int fitEnd = token.Offset;
                string? fixedNum = services.FitFixNumber(sin, ref fitStart, ref fitEnd);
                if (fixedNum == null) {
                    continue;
                }

                edits.Add((fitStart, fitEnd, fixedNum));
                if (!fixedBlocks.Contains(blockName, StringComparer.OrdinalIgnoreCase)) {
                    fixedBlocks.Add(blockName);
                }
            }

            if (edits.Count == 0) {
                return (sin, Array.Empty<string>());
            }
            return (ApplyEdits(sin, edits), fixedBlocks);
        }

        /// <summary>
        /// Scans the text for simulation keywords (<c>Simulation</c> and <c>DataSimulation</c>) at
        /// the start of a line. Tracks indentation so refinable numbers on continuation lines
        /// belong to the enclosing simulation even when spread across many lines. Returns a map
        /// from line index to the simulation name (e.g. "DataSimulation").
        /// </summary>
        internal static Dictionary<int, string> CollectSimulationBlockLines(string sin)
        {
            var result = new Dictionary<int, string>();
            if (string.IsNullOrEmpty(sin)) {
                return result;
            }

            string[] lines = sin.Split('\n');
            var blockStack = new Stack<(int Indent, string Name)>();

            for (int i = 0; i < lines.Length; i++) {
                (int indent, string first) = ReadIndentAndWord(lines[i]);
                if (first.Length == 0) {
                    continue;
                }

                // Pop simulation blocks whose indented body has ended.
                while (blockStack.Count > 0 && blockStack.Peek().Indent >= indent) {
                    blockStack.Pop();
                }
                if (blockStack.Count > 0) {
                    // A nested simulation keyword pushes on top, so continuation lines take the
                    // innermost block's name.
                    result[i] = blockStack.Peek().Name;
                }

                bool isSimulation = first.Equals("Simulation", StringComparison.OrdinalIgnoreCase)
                    || first.Equals("DataSimulation", StringComparison.OrdinalIgnoreCase);
                if (isSimulation) {
                    // First keyword of the line is the simulation name.
                    result[i] = first;
                    blockStack.Push((indent, first));
                }
            }

            return result;
        }

        // ------------------------------------------------------------------
        // Explicit variable declarations (V / Va / ValueRanges)
        // ------------------------------------------------------------------

        /// <summary>
        /// Collects the numeric values of the explicit variable declarations from the fields the
        /// file already carries (<see cref="IPelreniaTextServices.ReadVariableExplicit"/>), which keeps
        /// unparenthesized uncertainties intact where the token scanner stops at the space. They
        /// are reported as value tokens at their location in the file, where a focused scan marks
        /// the value, and the declaration range itself is excluded from the token scanner. Each
        /// reported token carries its flag, so it is addressable like any other value token.
        /// </summary>
        private static void CollectExplicitVariableTokens(IPelreniaTextServices services, string sin,
            out List<(int Start, int End)> excluded, out List<NumberToken> valueTokens)
        {
            excluded = new List<(int, int)>();
            valueTokens = new List<NumberToken>();
            var variables = services.ReadVariableExplicit(sin);
            if (variables.Count == 0) {
                return;
            }

            int n = sin.Length;
            foreach (VariableFields v in variables) {
                // Nothing the token scanner produces may fall inside an explicit variable
                // declaration.
                if (v.Index >= 0 && v.Index < n && v.Length > 0) {
                    // The excluded range is inclusive and clipped to the text, matching
                    // IsInExcludedRange's inclusive test.
                    excluded.Add((v.Index, System.Math.Min(v.Index + v.Length - 1, n - 1)));
                }
                if (!TryLocateExplicitValue(services, sin, v, out int start, out int end)) {
                    continue;
                }
                char marker = sin[start] == '@' ? '@' : sin[start] == '!' ? '!' : ' ';
                valueTokens.Add(new NumberToken(start, end, marker));
            }
        }

        /// <summary>
        /// Locates the number of an explicit variable declaration in the text by scanning
        /// forward from the first <c>=</c> inside the declaration's reported range. Returns
        /// false when no plainly numeric value can be identified.
        /// </summary>
        private static bool TryLocateExplicitValue(IPelreniaTextServices services, string sin, VariableFields v, out int start, out int end)
        {
            start = end = -1;
            int n = sin.Length;
            // An equation variable, or one without a value, yields no token. Only its declaration
            // range is excluded.
            if (v.Index < 0 || v.Index >= n || v.Length <= 0
                || string.IsNullOrWhiteSpace(v.Value) || !string.IsNullOrWhiteSpace(v.Equation)) {
                return false; // equation variables resolve elsewhere; never adjustable as a value
            }

            int rangeEnd = System.Math.Min(v.Index + v.Length - 1, n - 1);
            // Only the first '=' from the declaration start counts, and it must fall inside the
            // declaration's own range.
            int eq = sin.IndexOf('=', v.Index);
            if (eq < 0 || eq > rangeEnd) {
                return false;
            }

            int p = eq + 1;
            while (p <= rangeEnd && (sin[p] == ' ' || sin[p] == '\t')) {
                p++;
            }
            if (p > rangeEnd) {
                return false;
            }

            start = end = p;
            return services.FitFixNumber(sin, ref start, ref end) != null
                && start >= 0 && start < n && end >= start && end < n;
        }

        /// <summary>
        /// The declared bounds of the explicit variable declarations, keyed by the offset of
        /// their value token: from the <c>rest=</c> fields (<c>rest={min 0.1 max 4}</c> /
        /// <c>rest={min 0}</c>). The first parseable <c>min</c> gives the lower bound and the
        /// first parseable other field the upper bound; values with neither are left out.
        /// </summary>
        internal static Dictionary<int, (double? Min, double? Max)> ExplicitValueLimits(IPelreniaTextServices services, string sin)
        {
            var result = new Dictionary<int, (double? Min, double? Max)>();
            if (string.IsNullOrEmpty(sin)) {
                return result;
            }
            foreach (VariableFields v in services.ReadVariableExplicit(sin)) {
                if (v.RestType == null || v.RestValue == null) {
                    continue;
                }
                if (!TryLocateExplicitValue(services, sin, v, out int start, out _)) {
                    continue;
                }
                double? min = null;
                double? max = null;
                for (int k = 0; k < v.RestType.Count && k < v.RestValue.Count; k++) {
                    if (!double.TryParse(v.RestValue[k].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double bound)) {
                        continue;
                    }
                    if (v.RestType[k] == "min") {
                        // ??= keeps the first parseable bound of each kind. A later min or max on
                        // the same variable is ignored.
                        min ??= bound;
                    } else {
                        max ??= bound;
                    }
                }
                if (min.HasValue || max.HasValue) {
                    // Keyed by the value token's start offset, which matches NumberToken.Offset
                    // from the enumeration.
                    result[start] = (min, max);
                }
            }
            return result;
        }

        /// <summary>
        /// Outermost <c>Va</c> entry blocks the File flags as void: their own line carries a
        /// single <c>x</c>, and every following line more deeply indented than the block belongs
        /// to it. Lines inside such a block carry file-flagged values that neither count nor
        /// anything else of Telchar's may touch: the main refinement reads those lines from the
        /// control flags alone, and stripping them would cut the <c>x</c> off — ending the void
        /// for good. The ranges run to the end of the last block line.
        /// </summary>
        internal static List<(int Start, int End)> VoidLineRanges(string sin)
        {
            var ranges = new List<(int Start, int End)>();
            int pos = 0;
            int n = sin.Length;
            int enclosingIndent = -1;
            while (pos < n) {
                int lineStart = pos;
                int lineEnd = sin.IndexOf('\n', pos);
                if (lineEnd < 0) {
                    lineEnd = n;
                }

                // Inside a void block: follow its lines while they are more deeply indented.
                if (enclosingIndent >= 0) {
                    // Blank and comment-only lines neither extend nor end a void block.
                    var (indent, word) = ReadIndentAndWord(sin[lineStart..lineEnd]);
                    if (word.Length == 0) {
                        pos = lineEnd + 1;
                        continue;
                    }
                    if (indent > enclosingIndent) {
                        // Extending the range to this line's end keeps a block as one contiguous
                        // range.
                        ranges[^1] = (ranges[^1].Start, lineEnd);
                        pos = lineEnd + 1;
                        continue;
                    }
                    // A line at or above the block indent ends the block. It is then tested below
                    // as a possible new Va line.
                    enclosingIndent = -1;
                }

                int s = lineStart;
                while (s < lineEnd && (sin[s] == ' ' || sin[s] == '\t')) {
                    s++;
                }
                int e = s;
                while (e < lineEnd && char.IsLetter(sin[e])) {
                    e++;
                }
                if (sin.AsSpan(s, e - s).Equals("Va", StringComparison.OrdinalIgnoreCase)) {
                    int t = e;
                    while (t < lineEnd && (sin[t] == ' ' || sin[t] == '\t')) {
                        t++;
                    }
                    // A Va line counts as void only when the keyword stands alone and is not an
                    // assignment ('Va = ...'). A Va followed by '=' is an explicit variable
                    // declaration.
                    if ((e == lineEnd || char.IsWhiteSpace(sin[e]) || sin[e] == '"' || sin[e] == '(')
                        && (t >= lineEnd || sin[t] != '=')) {
                        ranges.Add((lineStart, lineEnd));
                        enclosingIndent = ReadIndentAndWord(sin[lineStart..lineEnd]).Indent;
                    }
                }

                pos = lineEnd + 1;
            }
            return ranges;
        }

        /// <summary>
        /// Lines of a <c>ReferenceCell</c> entry: its numeric values form no continued value
        /// run, so the token scanner cannot count the parameters and leaves these lines alone.
        /// </summary>
        internal static List<(int Start, int End)> ReferenceCellLineRanges(string sin)
        {
            var ranges = new List<(int Start, int End)>();
            int pos = 0;
            int n = sin.Length;
            while (pos < n) {
                int lineStart = pos;
                int lineEnd = sin.IndexOf('\n', pos);
                if (lineEnd < 0) {
                    lineEnd = n;
                }
                int s = lineStart;
                while (s < lineEnd && (sin[s] == ' ' || sin[s] == '\t')) {
                    s++;
                }
                int e = s;
                while (e < lineEnd && char.IsLetter(sin[e])) {
                    e++;
                }
                if (sin.AsSpan(s, e - s).Equals("ReferenceCell", StringComparison.OrdinalIgnoreCase)
                    && (e == lineEnd || char.IsWhiteSpace(sin[e]))) {
                    int t = e;
                    while (t < lineEnd && (sin[t] == ' ' || sin[t] == '\t')) {
                        t++;
                    }
                    // 'ReferenceCell = ...' is an assignment rather than an entry and is not set
                    // aside.
                    if (t >= lineEnd || sin[t] != '=') {
                        ranges.Add((lineStart, lineEnd));
                    }
                }
                pos = lineEnd + 1;
            }
            return ranges;
        }

        private static bool IsInExcludedRange(int offset, List<(int Start, int End)> excluded)
        {
            for (int k = 0; k < excluded.Count; k++) {
                if (offset >= excluded[k].Start && offset <= excluded[k].End) {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Restores the mandatory tail slots on every line whose first word names an Indefinite entry.
        /// Pelrenia parses Indefinite with a tail run ending in the <c>*</c> terminator, so a line
        /// whose first and last values refine gets one bare <c>0</c> appended after its last value.
        /// <paramref name="saturatedLines"/> names the parameter lines that must not get a slot.
        /// </summary>
        public static string EnsureIndefiniteEntrySlots(IPelreniaTextServices services, string sin,
                                                         IReadOnlySet<int>? saturatedLines = null)
        {
            if (string.IsNullOrEmpty(sin)) {
                return sin;
            }

            var groups = new Dictionary<int, List<NumberToken>>();
            foreach (NumberToken tok in EnumerateNumberTokens(services, sin)) {
                // Tokens are grouped by the offset of their line start. LastIndexOf returns -1 on
                // the first line, which gives 0.
                int lineStart = sin.LastIndexOf('\n', tok.Offset) + 1;
                if (!groups.TryGetValue(lineStart, out List<NumberToken>? list)) {
                    groups[lineStart] = list = [];
                }
                list.Add(tok);
            }

            var inserts = new List<(int End, string Text)>();
            foreach (List<NumberToken> group in groups.Values) {
                if (group.Count == 0) {
                    continue;
                }
                group.Sort(static (a, b) => a.Offset.CompareTo(b.Offset));
                string first = services.GetFirstWordInLine(ref sin, group[0].Offset);
                if (string.IsNullOrWhiteSpace(first)) {
                    continue;
                }
                ClassInfo? info = ClassList.GetClassInfo(first.Trim());
                // Only classes with a declaration whose RepeatLastMax is -1 get a slot. This is
                // the same test as IsIndefiniteEntryKeyword.
                if (info == null || !info.Declaration.Any(static d => d.RepeatLastMax == -1)) {
                    continue;
                }
                if (saturatedLines != null && saturatedLines.Contains(CountNewlines(sin, group[0].Offset))) {
                    continue; // immutable line: no slot may be added to it
                }
                NumberToken head = group[0];
                NumberToken tail = group[^1];
                // A slot is appended only when the first value is free (@) and the last refines (@
                // or !).
                if (head.Marker != '@' || tail.Marker is not ('@' or '!')) {
                    continue; // a fully fixed line was emptied on purpose
                }
                // Inserts go right after the last token's inclusive end and are applied from the
                // highest offset down. Earlier offsets stay valid.
                inserts.Add((tail.End + 1, " 0"));
            }

            if (inserts.Count == 0) {
                return sin;
            }

            var sb = new StringBuilder(sin);
            foreach ((int End, string Text) ins in inserts.OrderByDescending(static i => i.End)) {
                sb.Insert(ins.End, ins.Text);
            }
            return sb.ToString();
        }

        /// <summary>
        /// True when the first word of a line names an Indefinite entry, whose tail run is bounded
        /// by the <c>*</c> terminator rather than a count.
        /// </summary>
        public static bool IsIndefiniteEntryKeyword(string keyword)
        {
            if (string.IsNullOrWhiteSpace(keyword)) {
                return false;
            }
            ClassInfo? info = ClassList.GetClassInfo(keyword.Trim());
            return info != null && info.Declaration.Any(static d => d.RepeatLastMax == -1);
        }

        /// <summary>
        /// Removes the last value slots of an Indefinite entry line whose terminator is a phase-PDF
        /// phase, where the whole list cannot go: that line is immutable. The cursor slot is always
        /// kept; an order counted differently from the token scan removes nothing.
        /// </summary>
        public static string TruncateIndefiniteEntrySaturated(IPelreniaTextServices services, string sin,
                                                               int line, int removeCount)
        {
            if (string.IsNullOrEmpty(sin) || removeCount < 1) {
                return sin;
            }
            var onLine = new List<NumberToken>();
            foreach (NumberToken tok in EnumerateNumberTokens(services, sin)) {
                if (CountNewlines(sin, tok.Offset) == line) {
                    onLine.Add(tok);
                }
            }
            if (onLine.Count <= 1) {
                return sin;
            }
            // The first slot is always kept. For example, five tokens with removeCount 3 keep
            // tokens 0 and 1, and the span from after token 1 to the end of token 4 becomes " 0".
            int first = System.Math.Max(1, onLine.Count - removeCount);
            if (first >= onLine.Count) {
                // Reached only when onLine.Count - removeCount < 1 and onLine.Count is 1, which
                // the check above already returns on. This check is a guard.
                return sin; // order counted differently: every slot is interior, do nothing
            }
            NumberToken keepLast = onLine[first - 1];
            NumberToken cut = onLine[^1];
            int cutStart = keepLast.End + 1;
            int cutEnd = cut.End + 1;
            if (cutStart < 0 || cutEnd > sin.Length || cutStart > cutEnd) {
                return sin;
            }
            return sin.Substring(0, cutStart) + " 0" + sin.Substring(cutEnd);
        }

        // ------------------------------------------------------------------
        // Atom parameter sanity (Uiso, site occupancy)
        // ------------------------------------------------------------------

        /// <summary>
        /// The parameters that cannot be adjusted as plain values — expressions, fixed numbers and
        /// references to named variables — keyed by their line and parameter order.
        /// </summary>
        internal static Dictionary<(int Line, int Order), UntouchedReason> UntouchableParameters(IPelreniaTextServices services, string sin)
        {
            var result = new Dictionary<(int Line, int Order), UntouchedReason>();
            if (string.IsNullOrEmpty(sin)) {
                return result;
            }
            foreach (ParameterSpan ps in services.EnumerateParameterSpans(ref sin)) {
                UntouchedReason? reason = ps.Type switch {
                    NodeType.ByCalculation or NodeType.ByCalculationDerivative => UntouchedReason.Expression,
                    NodeType.ByConstant
                        when services.ProcessTextServices.IndexFixedNumber(ref sin, ps.Offset, true) >= 0 => UntouchedReason.FixedNumber,
                    NodeType.ByVariable => UntouchedReason.NamedVariable,
                    _ => null,
                };
                if (reason.HasValue) {
                    result[(ps.Line, ps.Order)] = reason.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Why an untouchable parameter is not adjusted, phrased for the interface.
        /// </summary>
        internal static string DescribeUntouchedReason(UntouchedReason reason) => reason switch {
            UntouchedReason.Expression => "it is an expression, adjust it by hand",
            UntouchedReason.FixedNumber => "it is a fixed number (#), adjust it by hand",
            _ => "it refers to a named variable, adjust it where the variable is defined",
        };

        /// <summary>
        /// Moves the addressed parameters off their limits: each value is nudged about five
        /// percent of the value, and at least an absolute 1e-4, in the wanted direction. Values
        /// are read from the token scanner, matched by line and parameter order, and written back.
        /// Returns the text and the parameters that changed.
        /// </summary>
        public static (string Sin, List<(int Line, int Order)> Changed) AdjustProblemParameters(IPelreniaTextServices services, string sin, IReadOnlyList<ProblemAdjust> problems, bool fixAsLiteral = true)
        {
            var changed = new List<(int, int)>();
            if (string.IsNullOrEmpty(sin) || problems == null || problems.Count == 0) {
                return (sin, changed);
            }

            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (sin, changed);
            }
            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);

            var lineEdits = new List<(int Start, int End, string NewText)>();
            foreach (ProblemAdjust problem in problems) {
                // Problem lines are 1-based and token lines 0-based, hence the - 1. IndexInLine is
                // matched against the parameter order over all tokens, whatever their marker.
                int index = FindTokenByLineAllIndex(tokenLine, tokenOrder, problem.Line - 1, problem.IndexInLine);
                if (index < 0) {
                    continue;
                }
                double newValue = Nudge(problem.Value, problem.Action);
                // Nudge yields NaN or infinity only from an infinite input. Such values are
                // skipped rather than written into the file.
                if (double.IsNaN(newValue) || double.IsInfinity(newValue)) {
                    continue;
                }
                NumberToken tok = tokens[index];
                // Unless written as a literal, the parameter keeps its refinement flag.
                string? prefix = !fixAsLiteral ? (tok.Marker is '!' or '@' ? tok.Marker.ToString() : null) : null;
                // "R" with the invariant culture writes a round-trippable value with a '.' decimal
                // point, whatever the user's locale.
                string text = prefix + newValue.ToString("R", CultureInfo.InvariantCulture);
                var key = (tokenLine[index], tokenOrder[index]);
                // Several problems addressing the same parameter edit it once, by the first, and
                // report the key once, since two edits of one span would overlap.
                if (!changed.Contains(key)) {
                    lineEdits.Add((tok.Offset, tok.End, text));
                    changed.Add(key);
                }
            }
            return (ApplyEdits(sin, lineEdits), changed);
        }

        /// <summary>
        /// Switches the addressed parameters between <c>@</c> (free) and <c>!</c> (one-by-one):
        /// every addressed refinable number, counted by its rank among the refinable numbers of
        /// its line, gets the wanted marker. Returns the text and the addressed parameters.
        /// </summary>
        public static (string Text, List<(int Line, int Order)> Changed) SetParametersOneByOne(IPelreniaTextServices services, string sin, IReadOnlyList<(int Line, int Order)> targets, bool oneByOne)
        {
            var changed = new List<(int Line, int Order)>();
            if (string.IsNullOrEmpty(sin) || targets == null || targets.Count == 0) {
                return (sin, changed);
            }

            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (sin, changed);
            }

            var tokenLine = new int[tokens.Count];
            var tokenRefinableRank = new int[tokens.Count];
            var countersByLine = new Dictionary<int, int>();
            for (int i = 0; i < tokens.Count; i++) {
                int line = CountNewlines(sin, tokens[i].Offset);
                tokenLine[i] = line;
                if (tokens[i].Marker is '@' or '!') {
                    int rank = countersByLine.TryGetValue(line, out int c) ? c : 0;
                    tokenRefinableRank[i] = rank;
                    countersByLine[line] = rank + 1;
                } else {
                    tokenRefinableRank[i] = -1;
                }
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);

            char wanted = oneByOne ? '!' : '@';
            var lineEdits = new List<(int Start, int End, string NewText)>();
            foreach (var (line, refinableRank) in targets) {
                // Targets here address a token by its rank among the line's refinable numbers, not
                // by parameter order. The returned keys, however, use parameter order.
                int index = FindTokenByLineRefinableRank(tokenLine, tokenRefinableRank, line - 1, refinableRank);
                if (index < 0) {
                    continue;
                }
                NumberToken tok = tokens[index];
                if (tok.Marker is not ('@' or '!')) {
                    continue;
                }
                if (tok.Marker == wanted) {
                    // Already carrying the wanted marker still counts as addressed, so the caller
                    // sees every target that resolved.
                    var key = (tokenLine[index], tokenOrder[index]);
                    if (!changed.Contains(key)) {
                        changed.Add(key);
                    }
                    continue;
                }
                // Inserting at the token offset with End equal to Offset replaces the existing
                // one-character marker, since End is inclusive. For example, '@1.5' becomes '!1.5'
                // and not '!@1.5'.
                lineEdits.Add((tok.Offset, tok.Offset, wanted.ToString()));
                var key2 = (tokenLine[index], tokenOrder[index]);
                if (!changed.Contains(key2)) {
                    changed.Add(key2);
                }
            }

            return (lineEdits.Count == 0 ? sin : ApplyEdits(sin, lineEdits), changed);
        }

        /// <summary>
        /// Sets the marker of the addressed refinable parameters, addressing them by their line
        /// and parameter order. Returns the text and the addressed refinable parameters.
        /// </summary>
        public static (string Text, List<(int Line, int Order)> Changed) SetParametersOneByOneByKey(IPelreniaTextServices services, string sin, IReadOnlyCollection<(int Line, int Order)> keys, bool oneByOne)
        {
            var changed = new List<(int Line, int Order)>();
            if (string.IsNullOrEmpty(sin) || keys == null || keys.Count == 0) {
                return (sin, changed);
            }

            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (sin, changed);
            }

            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);
            char wanted = oneByOne ? '!' : '@';
            var lineEdits = new List<(int Start, int End, string NewText)>();

            for (int i = 0; i < tokens.Count; i++) {
                var key = (tokenLine[i], tokenOrder[i]);
                // keys.Contains on an IReadOnlyCollection is a linear scan for lists. This is one
                // lookup per token.
                if (!keys.Contains(key)) {
                    continue;
                }
                if (tokens[i].Marker is not ('@' or '!')) {
                    continue;
                }
                if (tokens[i].Marker != wanted) {
                    // End equals Offset, so exactly the old marker character is swapped for the
                    // wanted one.
                    lineEdits.Add((tokens[i].Offset, tokens[i].Offset, wanted.ToString()));
                }
                changed.Add(key);
            }

            return (lineEdits.Count == 0 ? sin : ApplyEdits(sin, lineEdits), changed);
        }

        /// <summary>
        /// Converts every one-by-one numeric parameter (<c>!</c>) in the whole text into free
        /// (<c>@</c>), except the addressed set in <paramref name="keepOneByOne"/> (line and order).
        /// </summary>
        public static (string Text, List<(int Line, int Order)> Changed) PromoteOneByOneToFree(IPelreniaTextServices services, string sin,
                                                                    IReadOnlyCollection<(int Line, int Order)>? keepOneByOne)
        {
            var changed = new List<(int Line, int Order)>();
            if (string.IsNullOrEmpty(sin)) {
                return (sin, changed);
            }

            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (sin, changed);
            }

            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);

            HashSet<(int Row, int Col)>? keepSet = keepOneByOne == null || keepOneByOne.Count == 0
                ? null
                : new HashSet<(int, int)>(keepOneByOne.Select(k => (k.Line, k.Order)));

            var targets = new List<(int Line, int Order)>();
            for (int i = 0; i < tokens.Count; i++) {
                if (tokens[i].Marker is not '!') {
                    continue;
                }
                var key = (tokenLine[i], tokenOrder[i]);
                if (keepSet != null && keepSet.Contains(key)) {
                    continue; // Stays one-by-one.
                }
                targets.Add(key);
            }
            if (targets.Count == 0) {
                return (sin, changed);
            }

            string text = SetParametersOneByOneByKey(services, sin, targets, oneByOne: false).Text;

            // Promotion may leave both a Zero and a Displacement entry refining at once; those
            // are marked one by one again.
            if (BothZeroAndDisplacementRefined(text)) {
                text = MarkZeroDisplacementOneByOne(text);
            }

            // The changed keys are re-read from the final text, so a Zero or Displacement entry
            // turned back to '!' is not reported as promoted.
            changed = KeysWithMarker(services, text, targets, '@');
            return (text, changed);
        }

        /// <summary>
        /// The addressed parameters a text carries with a given marker, read off the text itself
        /// rather than off the traces of the edits that produced it.
        /// </summary>
        public static List<(int Line, int Order)> KeysWithMarker(IPelreniaTextServices services, string sin, IReadOnlyCollection<(int Line, int Order)> keys, char marker)
        {
            var found = new List<(int Line, int Order)>();
            if (string.IsNullOrEmpty(sin) || keys == null || keys.Count == 0) {
                return found;
            }
            var wanted = new HashSet<(int Row, int Col)>(keys.Select(static k => (k.Line, k.Order)));
            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);
            for (int i = 0; i < tokens.Count; i++) {
                if (tokens[i].Marker == marker && wanted.Contains((tokenLine[i], tokenOrder[i]))) {
                    found.Add((tokenLine[i], tokenOrder[i]));
                }
            }
            return found;
        }


        /// <summary>
        /// The nudge that moves a parameter off its limit: about five percent of the value in the
        /// moving direction, and at least an absolute 1e-4.
        /// </summary>
        private static double Nudge(double value, ParameterProblemAction action)
        {
            if (double.IsNaN(value)) {
                // A NaN value gives a bare ±1e-4 step from zero, or 0 for any other action.
                return action == ParameterProblemAction.Decrease ? -1e-4
                     : action == ParameterProblemAction.Increase ? 1e-4 : 0;
            }
            // For example, 2.0 moves by 0.1, while 0.001 moves by the 1e-4 floor, since 5% would
            // be only 5e-5.
            double step = System.Math.Max(System.Math.Abs(value) * 0.05, 1e-4); // 5 percent of the value, at least 1e-4
            return action switch {
                ParameterProblemAction.Decrease => value - step,
                ParameterProblemAction.Increase => value + step,
                _ => value,
            };
        }

        private static int FindTokenByLineRefinableRank(int[] tokenLine, int[] tokenRefinableRank, int line, int refinableRank)
        {
            for (int i = 0; i < tokenLine.Length; i++) {
                if (tokenLine[i] == line && tokenRefinableRank[i] == refinableRank) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds a token by line and the 0-based parameter order within that line, counting every
        /// <c>NumberToken</c> regardless of marker. Unlike <see cref="FindTokenByLineRefinableRank"/>,
        /// this resolves addressed values that may be refined (<c>@</c>/<c>!</c>) or plain.
        /// </summary>
        private static int FindTokenByLineAllIndex(int[] tokenLine, int[] tokenIndexInLine, int line, int allIndex)
        {
            for (int i = 0; i < tokenLine.Length; i++) {
                if (tokenLine[i] == line && tokenIndexInLine[i] == allIndex) {
                    return i;
                }
            }
            return -1;
        }

        internal static string DetectNewLine(string text)
        {
            if (!string.IsNullOrEmpty(text)) {
                // CRLF is checked first because every CRLF file also contains '\n'. Text with no
                // newline falls back to the platform default.
                if (text.Contains("\r\n", StringComparison.Ordinal)) {
                    return "\r\n";
                }
                if (text.IndexOf('\n') >= 0) {
                    return "\n";
                }
            }
            return Environment.NewLine;
        }

        internal static int CountNewlines(string text, int offset)
        {
            int line = 0;
            // Counts newlines strictly before the offset, so this is the 0-based line of that
            // offset. Offsets past the end are clamped.
            int end = offset < text.Length ? offset : text.Length;
            for (int i = 0; i < end; i++) {
                if (text[i] == '\n') {
                    line++;
                }
            }
            return line;
        }


        /// <summary>
        /// Applies the edits in descending offset order so earlier offsets keep referring to the
        /// text before any edit, even though the lengths differ.
        /// </summary>
        public static string ApplyEdits(string sin, IReadOnlyList<(int Start, int End, string NewText)> edits)
        {
            var sb = new StringBuilder(sin);
            // Edits run from the highest start down, so each Remove/Insert only shifts text after
            // offsets still to be applied. Start and End are inclusive: an edit with End == Start
            // - 1 removes nothing and is a pure insertion, while End == Start replaces one
            // character. Overlapping edits are not merged, so callers must not address the same
            // span twice.
            foreach (var (Start, End, NewText) in edits.OrderByDescending(static e => e.Start)) {
                // Removes End - Start + 1 characters because End is inclusive. For example, a
                // token at 10..13 removes four characters before NewText goes in at 10.
                sb.Remove(Start, End - Start + 1);
                sb.Insert(Start, NewText);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Clamps the last value of each atom line into the given lower and upper bounds,
        /// reporting the parameters that were changed.
        /// </summary>
        public static (string Text, List<(int Line, int Order)> Changed) ClampImplausibleAtomUiso(IPelreniaTextServices services, string sin, Func<int, bool> isAtomLine, double lowerBound, double upperBound)
        {
            var changed = new List<(int Line, int Order)>();
            if (string.IsNullOrEmpty(sin) || isAtomLine == null) {
                return (sin, changed);
            }

            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (sin, changed);
            }

            var tokenLine = new int[tokens.Count];
            var lineToToken = new Dictionary<int, int>();
            for (int i = 0; i < tokens.Count; i++) {
                int line = CountNewlines(sin, tokens[i].Offset);
                tokenLine[i] = line;
                // Later tokens overwrite earlier ones, so each line maps to its last token. That
                // last value is taken as the Uiso.
                lineToToken[line] = i;
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);

            var lineEdits = new List<(int Start, int End, string NewText)>();
            foreach (var kvp in lineToToken) {
                int line = kvp.Key;
                int tokenIdx = kvp.Value;
                if (!isAtomLine(line)) {
                    continue;
                }
                NumberToken tok = tokens[tokenIdx];
                if (!TryParseTokenValue(sin, tok, out double value)) {
                    continue;
                }
                if (value >= lowerBound && value <= upperBound) {
                    continue;
                }
                // A NaN value fails both comparisons and reaches this point, where it is clamped
                // to the upper bound.
                double clamped = value < lowerBound ? lowerBound : upperBound;
                // The clamped value replaces the whole token. Any '@' or '!' marker and any
                // '{...}' block on it are dropped.
                lineEdits.Add((tok.Offset, tok.End, clamped.ToString("R", CultureInfo.InvariantCulture)));
                changed.Add((line, tokenOrder[tokenIdx]));
            }

            return lineEdits.Count == 0 ? (sin, changed) : (ApplyEdits(sin, lineEdits), changed);
        }

        /// <summary>
        /// Clamps implausible atom occupancies: the value at the occupancy order of its line is
        /// brought down to an upper bound when it exceeds it.
        /// </summary>
        public static (string Text, List<(int Line, int Order)> Changed) ClampImplausibleAtomOccupancy(IPelreniaTextServices services, string sin, Func<int, int> occupancyOrderOf, double upperBound)
        {
            var changed = new List<(int Line, int Order)>();
            if (string.IsNullOrEmpty(sin) || occupancyOrderOf == null) {
                return (sin, changed);
            }

            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (sin, changed);
            }

            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);

            var lineEdits = new List<(int Start, int End, string NewText)>();
            for (int i = 0; i < tokens.Count; i++) {
                int line = tokenLine[i];
                int occOrder = occupancyOrderOf(line);
                // A negative occupancy order means the line has none.
                if (occOrder < 0 || tokenOrder[i] != occOrder) {
                    continue;
                }
                NumberToken tok = tokens[i];
                if (!TryParseTokenValue(sin, tok, out double value)) {
                    continue;
                }
                // Only an upper clamp is applied. A negative occupancy is counted by
                // CountImplausibleAtomValues but left unchanged here.
                if (value <= upperBound) {
                    continue;
                }
                // As with the Uiso clamp, the marker and any brace block of the token are replaced
                // along with the number.
                lineEdits.Add((tok.Offset, tok.End, upperBound.ToString("R", CultureInfo.InvariantCulture)));
                changed.Add((line, tokenOrder[i]));
            }

            return lineEdits.Count == 0 ? (sin, changed) : (ApplyEdits(sin, lineEdits), changed);
        }

        /// <summary>
        /// The physically impossible atom values in the current text: a negative Uiso (the last
        /// value of a line with Uiso) and a negative occupancy or one above one (the value at the
        /// line's occupancy order).
        /// </summary>
        public static (int UisoNegative, int OccupancyImplausible) CountImplausibleAtomValues(IPelreniaTextServices services, string sin, Func<int, bool> atomHasUiso, Func<int, int> occupancyOrderOf)
        {
            if (string.IsNullOrEmpty(sin) || atomHasUiso == null || occupancyOrderOf == null) {
                return (0, 0);
            }
            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return (0, 0);
            }
            var tokenLine = new int[tokens.Count];
            var lineHasToken = new Dictionary<int, int>();
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
                // The last token on each line wins, so only that token is tested as the Uiso.
                lineHasToken[tokenLine[i]] = i;
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);

            int uisoNegative = 0;
            int occupancyBad = 0;
            for (int i = 0; i < tokens.Count; i++) {
                int line = tokenLine[i];
                if (!TryParseTokenValue(sin, tokens[i], out double value)) {
                    continue;
                }
                if (lineHasToken[line] == i && atomHasUiso(line) && value < 0d) {
                    uisoNegative++;
                }
                int occOrder = occupancyOrderOf(line);
                if (occOrder >= 0 && tokenOrder[i] == occOrder && (value < 0d || value > 1d)) {
                    occupancyBad++;
                }
            }
            return (uisoNegative, occupancyBad);
        }

        /// <summary>
        /// The parameters of the given 0-based lines that <paramref name="before"/> refined but
        /// <paramref name="after"/> refines no longer, read off both texts through their markers.
        /// </summary>
        public static List<(int Line, int Order)> KeysUnmarkedByRewrite(IPelreniaTextServices services, string before, string after, IReadOnlyCollection<int> lines)
        {
            var result = new List<(int Line, int Order)>();
            if (lines == null || lines.Count == 0 || string.IsNullOrEmpty(before) || string.IsNullOrEmpty(after)) {
                return result;
            }
            // Lines are 0-based here, and keys are (line, parameter order). A key that vanished
            // from the after-text is not reported.
            HashSet<(int Line, int Order)> refinedBefore = KeysWithMarker(services, before, lines, refined: true);
            if (refinedBefore.Count == 0) {
                return result;
            }
            foreach ((int Line, int Order) key in KeysWithMarker(services, after, lines, refined: false)) {
                if (refinedBefore.Contains(key)) {
                    result.Add(key);
                }
            }
            result.Sort();
            return result;
        }

        /// <summary>
        /// The parameters of the given 0-based lines that are refined or not refined.
        /// </summary>
        private static HashSet<(int Line, int Order)> KeysWithMarker(IPelreniaTextServices services, string sin, IReadOnlyCollection<int> lines, bool refined)
        {
            var keys = new HashSet<(int Line, int Order)>();
            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            if (tokens.Count == 0) {
                return keys;
            }
            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);
            for (int i = 0; i < tokens.Count; i++) {
                if (!lines.Contains(tokenLine[i])) {
                    continue;
                }
                bool isRefined = tokens[i].Marker is '@' or '!';
                if (isRefined == refined) {
                    keys.Add((tokenLine[i], tokenOrder[i]));
                }
            }
            return keys;
        }

        /// <summary>
        /// Replaces the parameters of a 1-based file line with a new, space-separated list while
        /// keeping the line's keyword intact. A trailing <c>// comment</c> that sits past the
        /// parameters is preserved as well, separated by two spaces.
        /// </summary>
        public static string ReplaceLineParameters(string sin, int lineOneBased, string keyword, string newParameters)
        {
            if (string.IsNullOrEmpty(sin) || lineOneBased < 1 || string.IsNullOrEmpty(keyword)) {
                return sin;
            }
            // Walk to the start offset of the requested line.
            int start = 0;
            for (int line = 1; line < lineOneBased; line++) {
                int nl = sin.IndexOf('\n', start);
                if (nl < 0) {
                    return sin;
                }
                start = nl + 1;
            }
            // Unreachable after the walk, since start is at most Length. Kept as a guard.
            if (start > sin.Length) {
                return sin;
            }
            int end = sin.IndexOf('\n', start);
            if (end < 0) {
                end = sin.Length;
            }
            // Leave a trailing '\r' outside the replaced span so it is preserved.
            int textEnd = end;
            if (textEnd > start && sin[textEnd - 1] == '\r') {
                textEnd--;
            }
            string line0 = sin[start..textEnd];
            // Find the keyword: first non-whitespace word at the start of the line.
            int i = 0;
            while (i < line0.Length && (line0[i] == ' ' || line0[i] == '\t')) {
                i++;
            }
            ReadOnlySpan<char> span = line0.AsSpan(i);
            // The keyword must match case-sensitively and be followed by a space, a tab or the
            // line end. This stops 'Zero' from matching 'ZeroShift'.
            if (!span.StartsWith(keyword, StringComparison.Ordinal) || (span.Length > keyword.Length && span[keyword.Length] != '\t' && span[keyword.Length] != ' ')) {
                return sin;
            }

            // Preserve a trailing line comment ("// ..."): it belongs to the line, not to its
            // parameter list, so it is re-appended after the new parameters.
            string head = line0.Substring(0, i + keyword.Length);
            string tail = line0.Substring(i + keyword.Length);
            // The first '//' after the keyword starts the comment. A '//' inside a quoted
            // parameter would also be taken as one.
            int commentStart = tail.IndexOf("//", StringComparison.Ordinal);
            string trailer = commentStart < 0 ? string.Empty : "  " + tail.Substring(commentStart).TrimEnd();
            string replaced = head + " " + newParameters + trailer;
            // The text from textEnd on, including any '\r' and the newline, is kept unchanged.
            return string.Concat(sin.AsSpan(0, start), replaced.AsSpan(), sin.AsSpan(textEnd));
        }

        /// <summary>
        /// Parses a token's value, ignoring the leading flag marker and a <c>{...}</c> block on
        /// the value: the full token span includes the block even though its contents are a
        /// separate field rather than part of the number.
        /// </summary>
        internal static bool TryParseTokenValue(string sin, NumberToken token, out double value)
        {
            value = 0d;
            // End is inclusive and must lie inside the text.
            if (token.Offset < 0 || token.End >= sin.Length || token.End < token.Offset) {
                return false;
            }
            ReadOnlySpan<char> span = sin.AsSpan(token.Offset, token.End - token.Offset + 1);
            if (span.Length > 0 && (span[0] == '@' || span[0] == '!')) {
                span = span[1..];
            }
            int braceStart = span.IndexOf('{');
            // A '{...}' rest block directly after the number is cut off before parsing.
            if (braceStart >= 0) {
                span = span[..braceStart];
            }
            return double.TryParse(span, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Reads the indent (leading whitespace; a tab counts 4) and the first word of a line,
        /// stopping at whitespace or <c>=</c>. The word is empty for blank lines and comment-only
        /// lines.
        /// </summary>
        internal static (int Indent, string Word) ReadIndentAndWord(string line)
        {
            int i = 0;
            int indent = 0;
            while (i < line.Length && (line[i] == ' ' || line[i] == '\t')) {
                // A tab counts as 4 columns, so mixed tab and space indents compare by that width.
                indent += line[i] == '\t' ? 4 : 1;
                i++;
            }
            // A lone '\r' left by splitting on '\n' reads as a blank line.
            if (i >= line.Length || line[i] == '\r') {
                return (indent, string.Empty);
            }
            if (line[i] == '/' && i + 1 < line.Length && line[i + 1] == '/') {
                return (indent, string.Empty);
            }

            int start = i;
            while (i < line.Length && line[i] != ' ' && line[i] != '\t' && line[i] != '\r' && line[i] != '=') {
                i++;
            }
            return (indent, line[start..i]);
        }

        /// <summary>
        /// Inserts a child entry keyword line directly below the <c>Experimental</c> block line,
        /// matching the child's indentation to the block's first existing child when there is one
        /// and to the block's own indent plus one tab when there is none. Returns the text
        /// unchanged when the file has no <c>Experimental</c> block.
        /// </summary>
        public static string InsertExperimentalChild(string sin, string childContent)
        {
            if (string.IsNullOrEmpty(sin)) {
                return sin;
            }
            string newLine = DetectNewLine(sin);
            // Split on the detected newline, so rejoining with the same string keeps the file's
            // line endings.
            string[] lines = sin.Split(newLine);
            int blockLine = -1;
            int blockIndent = 0;
            for (int i = 0; i < lines.Length; i++) {
                (int indent, string word) = ReadIndentAndWord(lines[i]);
                if (word.Length > 0 && word.Equals("Experimental", StringComparison.OrdinalIgnoreCase)) {
                    blockLine = i;
                    blockIndent = indent;
                    break;
                }
            }
            if (blockLine < 0) {
                return sin;
            }

            // Borrow the existing children's indentation, falling back to the block's own
            // indentation plus one tab when the block has no children yet.
            string? childIndent = null;
            for (int i = blockLine + 1; i < lines.Length; i++) {
                (int indent, string word) = ReadIndentAndWord(lines[i]);
                if (word.Length == 0) {
                    continue;
                }
                // The first non-blank line after the block decides: when it is not deeper, the
                // block has no children.
                if (indent <= blockIndent) {
                    break;
                }
                childIndent = LeadingWhitespace(lines[i]);
                break;
            }
            childIndent ??= LeadingWhitespace(lines[blockLine]) + "\t";

            var list = new List<string>(lines);
            list.Insert(blockLine + 1, childIndent + childContent);
            return string.Join(newLine, list);
        }

        /// <summary>
        /// Marks every <c>Zero</c> and <c>Displacement</c> entry whose value directly follows the
        /// keyword with <c>@</c> as one by one (<c>@</c> -> <c>!</c>). Returns the text unchanged
        /// when no such entry exists.
        /// </summary>
        public static string MarkZeroDisplacementOneByOne(string sin)
        {
            if (string.IsNullOrEmpty(sin)) {
                return sin;
            }
            string[] lines = sin.Split('\n');
            bool edited = false;
            for (int i = 0; i < lines.Length; i++) {
                (int _, string first) = ReadIndentAndWord(lines[i]);
                if (!first.Equals("Zero", StringComparison.OrdinalIgnoreCase)
                    && !first.Equals("Displacement", StringComparison.OrdinalIgnoreCase)) {
                    continue;
                }
                string line = lines[i];
                int s = 0;
                while (s < line.Length && (line[s] == ' ' || line[s] == '\t')) {
                    s++;
                }
                // The value position is taken right after the keyword and any spaces. Only an '@'
                // there is turned into '!'; a '!' already there is left.
                int e = s + first.Length;
                while (e < line.Length && (line[e] == ' ' || line[e] == '\t')) {
                    e++;
                }
                if (e < line.Length && line[e] == '@') {
                    lines[i] = line[..e] + "!" + line[(e + 1)..];
                    edited = true;
                }
            }
            return edited ? string.Join('\n', lines) : sin;
        }

        /// <summary>
        /// True when the text refines the value of BOTH the <c>Zero</c> and <c>Displacement</c>
        /// entries, the pairing <see cref="MarkZeroDisplacementOneByOne"/> marks one by one.
        /// </summary>
        public static bool BothZeroAndDisplacementRefined(string sin)
        {
            if (string.IsNullOrEmpty(sin)) {
                return false;
            }
            bool zeroRefined = false;
            bool displacementRefined = false;
            foreach (string line in sin.Split('\n')) {
                string first = ReadIndentAndWord(line).Word;
                bool isZero = first.Equals("Zero", StringComparison.OrdinalIgnoreCase);
                bool isDisplacement = first.Equals("Displacement", StringComparison.OrdinalIgnoreCase);
                if (!isZero && !isDisplacement) {
                    continue;
                }
                // A '@' or '!' before the entry's line comment marks its value refined.
                if (EntryValueRefined(line, first)) {
                    if (isZero) {
                        zeroRefined = true;
                    } else {
                        displacementRefined = true;
                    }
                }
            }
            return zeroRefined && displacementRefined;
        }

        private static bool EntryValueRefined(string line, string word)
        {
            // IndexOf finds the first case-insensitive match of the word. Because the word is the
            // line's first word, that is the keyword itself.
            int wordIndex = line.IndexOf(word, StringComparison.OrdinalIgnoreCase);
            if (wordIndex < 0) {
                return false;
            }
            int valueStart = wordIndex + word.Length;
            // Only markers before a line comment count, so an '@' inside the comment does not make
            // the value refine.
            int commentIndex = line.IndexOf("//", valueStart, StringComparison.Ordinal);
            int valueEnd = commentIndex >= 0 ? commentIndex : line.Length;
            for (int i = valueStart; i < valueEnd; i++) {
                if (line[i] == '@' || line[i] == '!') {
                    return true;
                }
            }
            return false;
        }

        internal static string LeadingWhitespace(string line)
        {
            int i = 0;
            while (i < line.Length && (line[i] == ' ' || line[i] == '\t')) {
                i++;
            }
            return line[..i];
        }

        // ------------------------------------------------------------------
        // Parameter anchors: addressing a parameter independently of the
        // flat token list, so file-local edits keep a previously resolved
        // parameter pointing at the same statement.
        // ------------------------------------------------------------------

        internal enum AnchorStatus
        {
            Resolved,
            Missing,       // The enclosing entry no longer exists.
            CountChanged,  // The line's parameter count changed.
            NotLiteral,    // The parameter is no longer a literal number.
            ValueChanged,  // The parameter is a literal but with another value.
        }

        internal enum UntouchedReason : byte
        {
            Expression,
            FixedNumber,
            NamedVariable,
        }

        internal readonly record struct ParameterAnchor(string Entry, int Occurrence, int ParameterCount, int Order, string Value);

        internal readonly record struct ProblemAdjust(int Line, int IndexInLine, double Value, ParameterProblemAction Action, bool IsLiteral = false);

        /// <summary>
        /// Describes the statement a token belongs to: the first word of its line, the index of
        /// that line among the lines starting with the same word, and how many parameters the
        /// statement carries. Null when the token has no editing line or the file has none.
        /// </summary>
        public static ParameterAnchor? DescribeParameterAnchor(IPelreniaTextServices services, string sin, int line, int order)
        {
            if (string.IsNullOrEmpty(sin)) {
                return null;
            }
            // Lines are split on the detected newline, while token lines count '\n'. For CRLF and
            // LF files the two agree.
            string[] lines = sin.Split(DetectNewLine(sin));
            if (line < 0 || line >= lines.Length) {
                return null;
            }
            string entry = ReadIndentAndWord(lines[line]).Word;
            if (entry.Length == 0) {
                return null;
            }
            NumberToken? tok = FindToken(services, sin, line, order);
            if (tok == null) {
                return null;
            }
            int occurrence = 0;
            for (int i = 0; i < line; i++) {
                if (ReadIndentAndWord(lines[i]).Word.Equals(entry, StringComparison.OrdinalIgnoreCase)) {
                    occurrence++;
                }
            }
            int parameterCount = ComputeLineParameterCounts(services, sin).GetValueOrDefault(line);
            NumberToken token = tok.Value;
            // The stored value is the raw token text, marker included. ResolveParameterAnchor
            // compares it character by character.
            return new ParameterAnchor(entry, occurrence, parameterCount, order, sin[token.Offset..(token.End + 1)]);
        }

        /// <summary>
        /// Finds the parameter an anchor describes in the current text, reporting why it cannot
        /// when it no longer resolves cleanly.
        /// </summary>
        public static (int Line, int Order, int Offset)? ResolveParameterAnchor(IPelreniaTextServices services, string sin, ParameterAnchor anchor, out AnchorStatus status)
        {
            status = AnchorStatus.Missing;
            if (string.IsNullOrEmpty(sin)) {
                return null;
            }
            string[] lines = sin.Split(DetectNewLine(sin));
            int line = -1;
            // The occurrence counts lines with the same first word, case-insensitively, in file
            // order. It matches the counting in DescribeParameterAnchor.
            for (int i = 0, seen = 0; i < lines.Length; i++) {
                if (ReadIndentAndWord(lines[i]).Word.Equals(anchor.Entry, StringComparison.OrdinalIgnoreCase)) {
                    if (seen++ == anchor.Occurrence) {
                        line = i;
                        break;
                    }
                }
            }
            if (line < 0) {
                return null;
            }
            // A changed parameter count on the line means the order may point at a different
            // value, so resolution stops.
            if (ComputeLineParameterCounts(services, sin).GetValueOrDefault(line) != anchor.ParameterCount) {
                status = AnchorStatus.CountChanged;
                return null;
            }
            NumberToken? tok = FindToken(services, sin, line, anchor.Order);
            if (tok == null) {
                return null;
            }
            // Only a plain literal resolves. A value that has since become refining is reported as
            // NotLiteral.
            if (tok.Value.Marker != ' ') {
                status = AnchorStatus.NotLiteral;
                return null;
            }
            if (!sin.AsSpan(tok.Value.Offset, tok.Value.End - tok.Value.Offset + 1).SequenceEqual(anchor.Value.AsSpan())) {
                status = AnchorStatus.ValueChanged;
                return null;
            }
            status = AnchorStatus.Resolved;
            return (line, anchor.Order, tok.Value.Offset);
        }

        /// <summary>
        /// Rewrites every numeric token of a 0-based line to <c>0</c>, keeping everything else.
        /// </summary>
        public static string ZeroLineParameters(IPelreniaTextServices services, string sin, int line)
        {
            var edits = new List<(int, int, string)>();
            foreach (NumberToken tok in EnumerateNumberTokens(services, sin)) {
                if (CountNewlines(sin, tok.Offset) == line) {
                    // Every token span on the line, including its marker, becomes a bare "0", so
                    // the line's values are left fixed.
                    edits.Add((tok.Offset, tok.End, "0"));
                }
            }
            return edits.Count == 0 ? sin : ApplyEdits(sin, edits);
        }

        /// <summary>
        /// How many of the parameters on a 0-based line carry a refining marker (<c>@</c> or
        /// <c>!</c>).
        /// </summary>
        public static int CountRefinedOnLine(IPelreniaTextServices services, string sin, int line)
            => EnumerateNumberTokens(services, sin).Count(t => t.Marker != ' ' && CountNewlines(sin, t.Offset) == line);

        /// <summary>
        /// How many parameters the file carries in total whose marker leaves them refining.
        /// </summary>
        public static int CountRefined(IPelreniaTextServices services, string sin)
            => EnumerateNumberTokens(services, sin).Count(static t => t.Marker != ' ');

        /// <summary>
        /// Removes one full line (by 0-based index) from the text.
        /// </summary>
        public static string RemoveLine(string sin, int line)
        {
            if (string.IsNullOrEmpty(sin)) {
                return sin;
            }
            string newLine = DetectNewLine(sin);
            List<string> lines = new(sin.Split(newLine));
            if (line < 0 || line >= lines.Count) {
                return sin;
            }
            lines.RemoveAt(line);
            // Joining with the detected newline keeps the file's line endings. A file without a
            // newline that has its only line removed becomes empty.
            return string.Join(newLine, lines);
        }

        private static NumberToken? FindToken(IPelreniaTextServices services, string sin, int line, int order)
        {
            List<NumberToken> tokens = EnumerateNumberTokens(services, sin);
            var tokenLine = new int[tokens.Count];
            for (int i = 0; i < tokens.Count; i++) {
                tokenLine[i] = CountNewlines(sin, tokens[i].Offset);
            }
            var tokenOrder = ComputeTokenOrders(services, sin, tokens, tokenLine);
            for (int i = 0; i < tokens.Count; i++) {
                if (tokenLine[i] == line && tokenOrder[i] == order) {
                    return tokens[i];
                }
            }
            return null;
        }
    }
}

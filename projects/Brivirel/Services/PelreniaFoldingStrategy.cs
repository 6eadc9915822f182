/*
 * Turns indentation structure into editor folds. GetBlocks scans each non-blank line, measures its
 * leading whitespace in tab-stop columns and keeps a stack of open header lines, closing each one
 * when a later line is indented no deeper. A closed header becomes a block only if some non-blank
 * line followed it; the block runs from the header's line end to the end of the last non-blank
 * line before the closer. ToFoldings maps blocks to NewFolding ranges, which UpdateFoldings hands
 * to an AvaloniaEdit FoldingManager.
 */
using System;
using System.Collections.Generic;
using AvaloniaEdit.Document;
using AvaloniaEdit.Folding;
using Pelrenia.ProcessCodeBasic;


namespace Brivirel.Services
{
    public sealed class PelreniaFoldingStrategy
    {
        /// <summary>
        /// Name shown in place of the collapsed text.
        /// </summary>
        private const string FoldingPlaceholder = "...";
        private const int TabSize = 4;

        private readonly IProcessTextServices _processTextServices;

        /// <summary>
        /// Uses the ProcessTextServices of a newly created PelreniaTextServices.
        /// </summary>
        public PelreniaFoldingStrategy()
            : this(new global::Pelrenia.Objects.PelreniaTextServices().ProcessTextServices)
        {
        }

        public PelreniaFoldingStrategy(IProcessTextServices processTextServices)
        {
            _processTextServices = processTextServices ?? throw new ArgumentNullException(nameof(processTextServices));
        }

        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            ArgumentNullException.ThrowIfNull(manager);
            ArgumentNullException.ThrowIfNull(document);

            // -1 tells the manager there was no parse error, so no old folding is kept just
            // because it lies past an error position.
            manager.UpdateFoldings(CreateNewFoldings(document), firstErrorOffset: -1);
        }

        public IReadOnlyList<NewFolding> CreateNewFoldings(TextDocument document)
        {
            ArgumentNullException.ThrowIfNull(document);

            return ToFoldings(GetBlocks(document));
        }

        public IReadOnlyList<NewFolding> ToFoldings(IReadOnlyList<PelreniaBlock> blocks)
        {
            ArgumentNullException.ThrowIfNull(blocks);

            List<NewFolding> foldings = new(blocks.Count);
            foreach (PelreniaBlock block in blocks)
            {
                // The fold starts at the header line's end, so the header stays visible when
                // collapsed.
                foldings.Add(new NewFolding(block.HeaderEndOffset, block.EndOffset)
                {
                    Name = FoldingPlaceholder
                });
            }

            return foldings;
        }

        public IReadOnlyList<PelreniaBlock> GetBlocks(TextDocument document)
        {
            ArgumentNullException.ThrowIfNull(document);

            List<PelreniaBlock> blocks = new();
            string text = document.Text;
            if (text.Length == 0)
            {
                return blocks;
            }

            Stack<(int indent, int line, int headerEnd)> openBlocks = new();
            int lastContentLine = -1;
            int lastContentEnd = -1;
            int lastContentColumn = 0;

            // Pops every open header at this indent or deeper; a header popped while it is still
            // the last content line (equal offsets) has no body and yields nothing. Example: A(0),
            // '  b'(2), D(0): at D, b pops with no body, then A pops with a body ending at b's
            // end.
            void CloseDownTo(int indent)
            {
                while (openBlocks.Count > 0 && openBlocks.Peek().indent >= indent)
                {
                    (int openIndent, int openLine, int openHeaderEnd) = openBlocks.Pop();
                    if (openHeaderEnd < lastContentEnd)
                    {
                        blocks.Add(new PelreniaBlock(
                            openLine,
                            lastContentLine,
                            openHeaderEnd,
                            lastContentEnd,
                            openIndent,
                            lastContentColumn));
                    }
                }
            }

            int lineCount = document.LineCount;
            for (int lineNumber = 1; lineNumber <= lineCount; lineNumber++)
            {
                DocumentLine line = document.GetLineByNumber(lineNumber);
                // Blank lines neither open nor close blocks, so a gap inside a body does not split
                // its fold.
                if (line.Length == 0 || _processTextServices.IsLineBlanck(ref text, line.Offset))
                {
                    continue;
                }

                int indent = GetVisualIndentation(text, line.Offset, line.EndOffset);
                CloseDownTo(indent);
                openBlocks.Push((indent, lineNumber, line.EndOffset));
                lastContentLine = lineNumber;
                lastContentEnd = line.EndOffset;
                lastContentColumn = indent;
            }

            // int.MinValue closes every header still open at the end of the text.
            CloseDownTo(int.MinValue);
            // Inner blocks are emitted before their outer ones, so sorting restores ascending
            // start order for the folding manager.
            blocks.Sort((a, b) => a.HeaderEndOffset.CompareTo(b.HeaderEndOffset));
            return blocks;
        }

        private static int GetVisualIndentation(string text, int lineStart, int lineEnd)
        {
            int column = 0;
            for (int offset = lineStart; offset < lineEnd; offset++)
            {
                char character = text[offset];
                if (character == '\t')
                {
                    // Advances to the next multiple of TabSize: column 2 goes to 4, column 4 goes
                    // to 8.
                    column += TabSize - (column % TabSize);
                    continue;
                }

                if (character != ' ')
                {
                    // Counting stops at the first character that is neither space nor tab.
                    break;
                }

                column++;
            }

            return column;
        }
    }
}

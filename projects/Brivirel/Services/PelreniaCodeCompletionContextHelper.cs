using Pelrenia.ProcessCodeBasic;
using Pelrenia.Objects;

namespace Brivirel.Services;

/// <summary>
/// Static helpers for Pelrenia code-editor completion logic.
/// Reuses <see cref="IProcessTextServices"/> from Pelrenia.ProcessCodeBasic for identifier and
/// token scanning so keyword detection matches the Pelrenia text region analyzer.
/// </summary>
public static class PelreniaCodeCompletionContextHelper
{
   /// <summary>
   /// A single shared instance serves every static call in this class.
   /// </summary>
   private static readonly PelreniaTextServices _pelreniaTextServices = new();

	/// <summary>
	/// Tries to resolve the first word in the caret's line when the caret still lies within that
	/// leading keyword token (including immediately after its last character). Uses Pelrenia text
	/// services for the same identifier rules as the text region analyzer.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
	/// <param name="context">Full first word and the editable prefix before the caret when true.</param>
	/// <returns>True when a non-empty first word covers the caret position.</returns>
	public static bool TryGetFirstWordContext(
			string text,
			int caretOffset,
			out PelreniaCodeCompletionContext context)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		context = default;
		if (text.Length == 0) return false;

		int scanOffset = caretOffset;
		if (scanOffset > 0)
		{
			// When the caret sits just after the keyword, as in "Data|" followed by a line break,
			// the character at the caret is not part of the identifier. The scan then steps back
			// one character so the finished word is still found.
			if (scanOffset >= text.Length || !IsIdentifierChar(text[scanOffset]))
			{
				scanOffset--;
			}
		}

		if (scanOffset < 0 || scanOffset >= text.Length) return false;

		int lineStart = scanOffset;
		_pelreniaTextServices.ProcessTextServices.GoStartLine(ref text, ref lineStart);
		_pelreniaTextServices.ProcessTextServices.SkipWhiteSpace(ref text, ref lineStart);
		// When the caret is at or before the first non-whitespace character, no prefix has been
		// typed.
		if (lineStart >= text.Length || caretOffset <= lineStart) return false;

		int wordSearchOffset = scanOffset;
		string firstWord = _pelreniaTextServices.GetFirstWordInLine(ref text, wordSearchOffset);
		if (string.IsNullOrEmpty(firstWord)) return false;

		// Worked example: on "  Rad|" the word start is 2 and the caret is 5, so the prefix length
		// is 3 and the prefix is "Rad". A caret beyond the word's end makes the length exceed the
		// word, and the method returns false.
		int prefixLength = caretOffset - lineStart;
		if (prefixLength > firstWord.Length) return false;

		// Everything between the word start and the caret must be identifier characters, so "Data
		// x|" is rejected.
		for (int index = lineStart; index < caretOffset; index++)
		{
			if (!_pelreniaTextServices.ProcessTextServices.IsIdentifierChar(text[index])) return false;
		}

		context = new PelreniaCodeCompletionContext(
				lineStart,
				firstWord.Substring(0, prefixLength));
		return context.Prefix.Length > 0;
	}

	/// <summary>
	/// Returns true when <paramref name="character"/> can appear in a code identifier.
	/// </summary>
	/// <param name="character">Character to test.</param>
	/// <returns>True for identifier characters.</returns>
	public static bool IsIdentifierChar(char character) =>
			_pelreniaTextServices.ProcessTextServices.IsIdentifierChar(character);

	/// <summary>
	/// Returns the first identifier token on the physical line starting at <paramref name="lineStart"/>
	/// after leading whitespace.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="lineStart">Start offset of the physical line.</param>
	/// <param name="wordStart">Offset of the first identifier character when true.</param>
	/// <param name="wordEnd">Offset one past the last identifier character (and trailing +/-).</param>
	/// <param name="firstWord">First word text when true.</param>
	/// <returns>True when an identifier token was found.</returns>
	public static bool TryGetFirstWordSpan(
			string text,
			int lineStart,
			out int wordStart,
			out int wordEnd,
			out string firstWord)
	{
		ArgumentNullException.ThrowIfNull(text);
		wordStart = 0;
		wordEnd = 0;
		firstWord = string.Empty;
		// lineStart must be a valid index into the text; the end of the text gives false.
		if (lineStart < 0 || lineStart >= text.Length) return false;

		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		int offset = lineStart;
		processTextServices.SkipWhiteSpace(ref text, ref offset);
		// A line whose first non-whitespace character is not an identifier character, such as a
		// quote, has no first word.
		if (offset >= text.Length || !processTextServices.IsIdentifierChar(text[offset])) return false;

		wordStart = offset;
		int index = offset;
		while (index < text.Length && processTextServices.IsIdentifierChar(text[index])) index++;
		wordEnd = index;
		// At most one trailing '+' or '-' is kept in the word, so "Scale+" spans six characters.
		// Callers use wordEnd as the start of the value part.
		if (wordEnd < text.Length && (text[wordEnd] == '+' || text[wordEnd] == '-')) wordEnd++;

		firstWord = text[wordStart..wordEnd];
		return true;
	}

	/// <summary>
	/// Finds identifier runs on a document line that start with an ASCII digit but extend past
	/// the digit run (invalid Pelrenia identifiers). Identifiers inside
	/// line comments or string constants are skipped.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="lineStart">Start offset of the physical line.</param>
	/// <param name="lineEnd">End offset of the physical line.</param>
	/// <returns>Offset and length pairs for invalid identifiers on the line.</returns>
	public static IReadOnlyList<(int Offset, int Length)> FindInvalidDigitIdentifiers(
			string text,
			int lineStart,
			int lineEnd)
	{
		ArgumentNullException.ThrowIfNull(text);
		// An empty or reversed range, or one outside the text, gives an empty list.
		if (lineStart < 0 || lineEnd > text.Length || lineStart >= lineEnd)
		{
			return [];
		}

		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		List<(int Offset, int Length)>? found = null;
		int index = lineStart;
		while (index < lineEnd)
		{
			if (!processTextServices.IsIdentifierChar(text[index]))
			{
				index++;
				continue;
			}

			int tokenStart = index;
			while (index < lineEnd && processTextServices.IsIdentifierChar(text[index])) index++;
			// tokenEnd is inclusive, which is why the length below adds one.
			int tokenEnd = index - 1;

			// A token is invalid when it starts with a digit and the number scanned from that
			// start ends before the token's last character. For example, "3abc" is invalid and
			// "42" is not.
			bool invalidDigit = char.IsDigit(text[tokenStart])
					&& processTextServices.IndexNumber(ref text, tokenStart, true) < tokenEnd;

			// The string and comment checks run only for digit-led tokens, because &&
			// short-circuits.
			if (invalidDigit
					&& !_pelreniaTextServices.IsInString(ref text, tokenStart)
					&& !processTextServices.IsInComment(ref text, tokenStart))
			{
				(found ??= []).Add((tokenStart, tokenEnd - tokenStart + 1));
			}
		}

		// The list is allocated only on the first hit, and no hits gives an empty list.
		return (IReadOnlyList<(int Offset, int Length)>?)found ?? [];
	}

	/// <summary>
	/// Returns true when identifier text ending at <paramref name="wordEnd"/> on the current line is
	/// followed on the same line by an assignment, optionally after one or more <c>{...}</c> blocks.
	/// Used for indexed declarations such as <c>NumberBackgroundParameter{3} = "constant"</c>.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="wordEnd">Offset one past the first identifier token on the line.</param>
	/// <returns>True when that token is a variable declaration.</returns>
	public static bool IsVariableDeclaration(string text, int wordEnd)
	{
		ArgumentNullException.ThrowIfNull(text);
		// wordEnd must index a character inside the text; the end of the text gives false.
		if (wordEnd < 0 || wordEnd >= text.Length) return false;

		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		int offset = wordEnd;
		processTextServices.SkipWhiteSpace(ref text, ref offset);
		if (processTextServices.IsEndLine(ref text, offset)) return false;

		// Each {...} group is skipped in turn. For example, "NumberBackgroundParameter{3} =" skips
		// "{3}" and then finds '='.
		while (text[offset] == '{')
		{
			int closingBrace = processTextServices.IndexBraces(ref text, offset);
			// An unmatched brace means the line is not a declaration.
			if (closingBrace < 0) return false;

			offset = closingBrace + 1;
			processTextServices.SkipWhiteSpace(ref text, ref offset);
			if (processTextServices.IsEndLine(ref text, offset)) return false;
		}

		// Only '=' right after the word and its brace groups counts as a declaration; any other
		// value does not.
		return text[offset] == '=';
	}

	/// <summary>
	/// Returns the first identifier-like token at the start of the current physical line (following
	/// Pelrenia's first-keyword rules), or <c>null</c> when the caret is on an empty line.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
	/// <returns>First keyword text, or <c>null</c>.</returns>
	public static string? GetCurrentLineFirstWord(string text, int caretOffset)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		if (text.Length == 0) return null;

		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		int offset = caretOffset;
		if (offset > 0 && !processTextServices.IsEndLineChar(text[offset - 1]))
		{
			// At the end of the text the caret is one past the last index, so the line-start scan
			// begins at the last character.
			int lineStart = offset >= text.Length ? text.Length - 1 : offset;
			processTextServices.GoStartLine(ref text, ref lineStart);
			offset = lineStart;
		}

		// A caret at the very end of the text, after a line break, has no line content left.
		if (offset >= text.Length) return null;

		if (processTextServices.IsLineBlanck(ref text, offset)) return null;

		string word = _pelreniaTextServices.GetFirstWordInLine(ref text, offset);
		if (string.IsNullOrEmpty(word)) return null;

		// Only the leading identifier run is kept, so characters such as a trailing '+' or '-' are
		// dropped.
		int length = 0;
		while (length < word.Length && IsIdentifierChar(word[length])) length++;
		return length > 0 ? word[..length] : null;
	}

	/// <summary>
	/// Returns true when the caret lies on a line (or line comment) covered by a code comment.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset.</param>
	/// <returns>True when comment completion should apply.</returns>
	public static bool IsCaretInComment(string text, int caretOffset)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		if (text.Length == 0) return false;

		// A caret at the end of the text is tested against the last character, since an offset
		// equal to the length cannot be indexed.
		int checkOffset = caretOffset >= text.Length ? text.Length - 1 : caretOffset;
		return _pelreniaTextServices.ProcessTextServices.IsInComment(ref text, checkOffset);
	}

	/// <summary>
	/// Returns true when the caret is on the leading whitespace of a line that contains no other
	/// non-whitespace characters (including when that line is empty). Used to offer block
	/// keyword completion when the user first types at the start of an empty line.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
	/// <returns>True when block completion should be offered.</returns>
	public static bool IsCaretInLeadingWhitespaceOfBlankLine(string text, int caretOffset)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		// For an empty text with the caret at 0, both loops are skipped and the method returns
		// true, so an empty document counts as a blank line.
		int lineStart = caretOffset;
		if (caretOffset > 0 && !_pelreniaTextServices.ProcessTextServices.IsEndLineChar(text[caretOffset - 1]))
		{
			lineStart = caretOffset - 1;
			_pelreniaTextServices.ProcessTextServices.GoStartLine(ref text, ref lineStart);
		}

		// The first loop checks the text before the caret, and the second checks the whole line,
		// including the text after the caret.
		for (int index = lineStart; index < caretOffset; index++)
		{
			if (!_pelreniaTextServices.ProcessTextServices.IsWhiteSpace(text[index])) return false;
		}

		for (int index = lineStart;
				index < text.Length && !_pelreniaTextServices.ProcessTextServices.IsEndLineChar(text[index]);
				index++)
		{
			if (!_pelreniaTextServices.ProcessTextServices.IsWhiteSpace(text[index])) return false;
		}

		return true;
	}

	/// <summary>
	/// Returns the enclosing block from the document start through the caret, derived from the
	/// nearest preceding line with lower indentation than the caret's line.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
	/// <returns>Parent block keyword and caret indentation.</returns>
	public static PelreniaBlockContext GetBlockContext(string text, int caretOffset)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		if (text.Length == 0) return new PelreniaBlockContext(null, 0);

		// A caret at the end of the text is moved onto the last character so that GoStartLine gets
		// a valid index.
		int anchor = caretOffset > 0 && caretOffset == text.Length ? caretOffset - 1 : caretOffset;
		if (anchor >= text.Length) anchor = text.Length - 1;
		_pelreniaTextServices.ProcessTextServices.GoStartLine(ref text, ref anchor);

		int indentation = GetIndentation(text, anchor);
		// A line with no indentation is top level and has no parent block.
		if (indentation == 0) return new PelreniaBlockContext(null, 0);

		int offset = anchor - 1;
		while (offset >= 0)
		{
			while (offset >= 0 && _pelreniaTextServices.ProcessTextServices.IsEndLineChar(text[offset])) offset--;
			if (offset < 0) break;

			int lineStart = offset;
			_pelreniaTextServices.ProcessTextServices.GoStartLine(ref text, ref lineStart);
			if (_pelreniaTextServices.ProcessTextServices.IsLineBlanck(ref text, lineStart))
			{
				offset = lineStart - 1;
				continue;
			}

			// Lines with the same or deeper indentation are siblings or nested lines, not the
			// parent, so they are skipped.
			if (GetIndentation(text, lineStart) >= indentation)
			{
				offset = lineStart - 1;
				continue;
			}

			string firstWord = _pelreniaTextServices.GetFirstWordInLine(ref text, lineStart);
			if (string.IsNullOrWhiteSpace(firstWord))
			{
				offset = lineStart - 1;
				continue;
			}

			return new PelreniaBlockContext(firstWord, indentation);
		}

		// When no less-indented line exists, the parent is null but the caret's indentation is
		// still reported.
		return new PelreniaBlockContext(null, indentation);
	}

	/// <summary>
	/// When the caret line belongs to a parent block introduced by its first line, returns every
	/// quoted string on that parent line. Used for completions such as chained
	/// <c>BackgroundFile</c> paths on indented lines under a <c>Data</c> declaration.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
	/// <param name="parentWord">First word of the parent block when found.</param>
	/// <returns>Quoted string literals on the parent block line.</returns>
	public static IReadOnlyList<string> GetParentBlockReferencedFileNames(
			string text,
			int caretOffset,
			out string? parentWord)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		parentWord = null;
		if (text.Length == 0) return [];

		// This scan mirrors GetBlockContext, so changes to how the parent is chosen must be made
		// in both places.
		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		int anchor = caretOffset > 0 && caretOffset == text.Length ? caretOffset - 1 : caretOffset;
		if (anchor >= text.Length) anchor = text.Length - 1;
		processTextServices.GoStartLine(ref text, ref anchor);

		int currentIndentation = GetIndentation(text, anchor);
		if (currentIndentation == 0) return [];

		int offset = anchor - 1;
		while (offset >= 0)
		{
			while (offset >= 0 && processTextServices.IsEndLineChar(text[offset])) offset--;
			if (offset < 0) break;

			int lineStart = offset;
			processTextServices.GoStartLine(ref text, ref lineStart);
			if (processTextServices.IsLineBlanck(ref text, lineStart))
			{
				offset = lineStart - 1;
				continue;
			}

			if (GetIndentation(text, lineStart) >= currentIndentation)
			{
				offset = lineStart - 1;
				continue;
			}

			string firstWord = _pelreniaTextServices.GetFirstWordInLine(ref text, lineStart);
			if (string.IsNullOrWhiteSpace(firstWord))
			{
				offset = lineStart - 1;
				continue;
			}

			parentWord = firstWord;
			int lineEnd = lineStart;
			while (lineEnd < text.Length && !processTextServices.IsEndLineChar(text[lineEnd])) lineEnd++;
			// Only the parent's header line is read, not its other body lines.
			return GetQuotedStrings(text, lineStart, lineEnd);
		}

		return [];
	}

	/// <summary>
	/// Returns string literals already present on the caret's row so quoted file suggestions can be
	/// filtered before the line is finished.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset in <paramref name="text"/>.</param>
	/// <returns>Quoted string literals on the current line.</returns>
	public static IReadOnlyList<string> GetCurrentLineReferencedFileNames(string text, int caretOffset)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		if (text.Length == 0) return [];

		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		int anchor = caretOffset > 0 && caretOffset == text.Length ? caretOffset - 1 : caretOffset;
		if (anchor >= text.Length) anchor = text.Length - 1;
		processTextServices.GoStartLine(ref text, ref anchor);

		int lineEnd = anchor;
		while (lineEnd < text.Length && !processTextServices.IsEndLineChar(text[lineEnd])) lineEnd++;
		// The whole line is read, including the text after the caret.
		return GetQuotedStrings(text, anchor, lineEnd);
	}

	/// <summary>
	/// Resolves the whitespace-separated token (or file name inside an open quote) that ends at the
	/// current caret position for extension completions.
	/// </summary>
	/// <param name="text">Full document text.</param>
	/// <param name="caretOffset">Caret offset.</param>
	/// <param name="tokenStart">Start offset of the replaceable token when found.</param>
	/// <param name="token">Token text before the caret.</param>
	/// <param name="insideOpenQuote">True when the caret is inside an unclosed string literal.</param>
	/// <returns>True when a token start was resolved.</returns>
	public static bool TryGetCurrentLineValueTypingToken(
			string text,
			int caretOffset,
			out int tokenStart,
			out string token,
			out bool insideOpenQuote)
	{
		ArgumentNullException.ThrowIfNull(text);
		if (caretOffset < 0 || caretOffset > text.Length)
		{
			throw new ArgumentOutOfRangeException(nameof(caretOffset));
		}

		tokenStart = caretOffset;
		token = string.Empty;
		insideOpenQuote = false;
		if (text.Length == 0) return false;

		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		int anchor = caretOffset;
		if (anchor > 0 && !processTextServices.IsEndLineChar(text[anchor - 1]))
		{
			int lineStart = anchor >= text.Length ? text.Length - 1 : anchor;
			processTextServices.GoStartLine(ref text, ref lineStart);
			anchor = lineStart;
		}

		if (anchor >= text.Length) return false;

		int lineEnd = anchor;
		while (lineEnd < text.Length && !processTextServices.IsEndLineChar(text[lineEnd])) lineEnd++;

		// valueStart is the end of the first word, so a token may only begin in the value part and
		// never inside the keyword.
		if (!TryGetFirstWordSpan(text, anchor, out _, out int valueStart, out _)) return false;

		int firstWordStart = anchor;

		int offset = caretOffset;
		// The scan walks back to whitespace or a quote. Worked example: on Data "scan.x| the token
		// is "scan.x" and it starts right after the quote.
		while (offset > anchor && !processTextServices.IsWhiteSpace(text[offset - 1]) && text[offset - 1] != '"')
		{
			offset--;
		}

		// Nothing typed since the last separator gives false.
		if (offset >= caretOffset) return false;
		if (offset < valueStart) return false;

		int quoteCount = 0;
		// The quote count covers the text from the line start up to the token start, so a quote
		// that opens the token is counted. Quotes in comments are not counted.
		for (int index = firstWordStart; index < offset; index++)
		{
			if (text[index] == '"' && !processTextServices.IsInComment(ref text, index)) quoteCount++;
		}

		insideOpenQuote = quoteCount % 2 != 0;

		// Only whitespace may follow the caret on the line.
		for (int index = caretOffset; index < lineEnd; index++)
		{
			if (!processTextServices.IsWhiteSpace(text[index])) return false;
		}

		tokenStart = offset;
		token = text[offset..caretOffset];
		return true;
	}

	/// <summary>
	/// Collects non-empty string literal contents between <paramref name="start"/> and
	/// <paramref name="end"/>, ignoring literals inside comments.
	/// </summary>
	private static IReadOnlyList<string> GetQuotedStrings(string text, int start, int end)
	{
		IProcessTextServices processTextServices = _pelreniaTextServices.ProcessTextServices;
		List<string>? result = null;
		int offset = start;
		while (offset < end)
		{
			// Only the opening quote is tested for a comment; the content runs to the next quote
			// whatever it contains.
			if (text[offset] == '"' && !processTextServices.IsInComment(ref text, offset))
			{
				int contentStart = offset + 1;
				int contentEnd = contentStart;
				while (contentEnd < end && text[contentEnd] != '"') contentEnd++;

				string content = text[contentStart..Math.Min(contentEnd, end)];
				// Literals that are empty or hold only whitespace are dropped.
				if (!string.IsNullOrWhiteSpace(content)) (result ??= []).Add(content);
				offset = contentEnd < end ? contentEnd + 1 : end;
			}
			else
			{
				offset++;
			}
		}

		return (IReadOnlyList<string>?)result ?? [];
	}

	private static int GetIndentation(string text, int lineOffset)
	{
		int indentation = 0;
		for (int index = lineOffset; index < text.Length && _pelreniaTextServices.ProcessTextServices.IsWhiteSpace(text[index]); index++)
		{
			// A tab counts as four columns and any other whitespace as one. For example, a tab
			// followed by two spaces gives an indentation of 6, so mixed indentation compares by
			// this width.
			indentation += text[index] == '\t' ? 4 : 1;
		}

		return indentation;
	}
}

/// <summary>
/// Enclosing Pelrenia block and indentation of the caret line.
/// </summary>
/// <param name="ParentWord">First word of the enclosing block when found.</param>
/// <param name="Indentation">Leading whitespace width of the caret line.</param>
public readonly record struct PelreniaBlockContext(string? ParentWord, int Indentation);

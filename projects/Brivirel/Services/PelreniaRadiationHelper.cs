/*
 * Answers questions about the Radiation lines nested under an Experimental line, for a given caret
 * offset. GetRadiationBlockInfo and TryGetDominantRadiationWavelength share one path: move the
 * caret to its line start, measure indent with GetLineIndent, find the enclosing less-indented
 * line with FindParentLine, require its first word to be Experimental, then walk the following
 * lines with NextLine until one is indented no deeper than that parent. Lines met on the way are
 * parsed for a wavelength, an optional intensity or a matching anode in RadiationList. Static
 * helpers turn uncertainties, intensities and a radiation position into display strings or a
 * preselection target.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pelrenia.Basic;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic;


namespace Brivirel.Services
{
    public class PelreniaRadiationHelper : IPelreniaRadiationHelper
    {
        /// <summary>
        /// Line, whitespace and number scanning primitives taken from the text services passed in;
        /// every instance method relies on them.
        /// </summary>
        private readonly IProcessTextServices _pts;

        public PelreniaRadiationHelper(IPelreniaTextServices pelreniaTextServices)
        {
            ArgumentNullException.ThrowIfNull(pelreniaTextServices);
            _pts = pelreniaTextServices.ProcessTextServices;
        }

        public void GetRadiationBlockInfo(
            string text,
            int caretOffset,
            out int radiationIndex,
            out Pelrenia.Basic.RadiationList.AnodeTube? lastAnode)
        {
            // Callers get these defaults on every early return, and also when the try block throws
            // before they are reassigned.
            radiationIndex = 1;
            lastAnode = null;

            if (string.IsNullOrEmpty(text) || caretOffset < 0 || caretOffset > text.Length)
            {
                return;
            }

            try
            {
                int i = caretOffset;

                // Unless the caret is at offset 0 or right after a line-end character, rewind it
                // to its line start; the Math.Min clamps keep the index inside the text when the
                // caret equals text.Length.
                if (i > 0 && !_pts.IsEndLineChar(text[Math.Min(i - 1, text.Length - 1)]))
                {
                    int startPos = Math.Min(i, text.Length - 1);
                    _pts.GoStartLine(ref text, ref startPos);
                    i = startPos;
                }

                // A caret past a trailing line break stands on an empty last line with nothing to
                // inspect.
                if (i >= text.Length)
                {
                    return;
                }

                int currentIndent = GetLineIndent(text, i);
                // At indent 0 no line can be less indented, so there is no parent.
                if (currentIndent == 0)
                {
                    return;
                }

                int parentLine = FindParentLine(text, i, currentIndent);
                if (parentLine < 0)
                {
                    return;
                }

                // The parent keyword match ignores case.
                if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(text, parentLine, out _, out _, out string? parentKeyword) ||
                    !string.Equals(parentKeyword, "Experimental", StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                int parentIndent = GetLineIndent(text, parentLine);
                // Collects start offsets of Radiation lines at exactly the caret line's indent;
                // deeper lines are passed over without ending the scan, and blank lines are
                // skipped.
                List<int> radiationLines = new();
                int sib = NextLine(text, parentLine);
                while (sib < text.Length)
                {
                    if (_pts.IsLineBlanck(ref text, sib))
                    {
                        sib = NextLine(text, sib);
                        continue;
                    }

                    int indent = GetLineIndent(text, sib);
                    if (indent <= parentIndent)
                    {
                        break;
                    }

                    if (indent == currentIndent &&
                        PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(text, sib, out _, out _, out string? keyword) &&
                        string.Equals(keyword, "Radiation", StringComparison.OrdinalIgnoreCase))
                    {
                        radiationLines.Add(sib);
                    }

                    sib = NextLine(text, sib);
                }

                if (radiationLines.Count == 0)
                {
                    return;
                }

                // Position is 1-based among those siblings; when the caret line is not one of them
                // the index stays 1. Example: the caret on the third of three Radiation lines
                // gives 3.
                int idx = radiationLines.IndexOf(i);
                radiationIndex = idx >= 0 ? idx + 1 : 1;

                // Walks back from the block's last Radiation line, lines after the caret included,
                // skipping the caret's own line; the first whose wavelength matches a known anode
                // wins.
                for (int r = radiationLines.Count - 1; r >= 0; r--)
                {
                    if (radiationLines[r] == i)
                    {
                        continue;
                    }

                    Pelrenia.Basic.RadiationList.AnodeTube? parsed = TryParseRadiationAnode(text, radiationLines[r]);
                    if (parsed.HasValue)
                    {
                        lastAnode = parsed;
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        public bool TryGetDominantRadiationWavelength(string text, int caretOffset, out double lambda)
        {
            lambda = 0.0;

            if (string.IsNullOrEmpty(text) || caretOffset < 0 || caretOffset > text.Length)
            {
                return false;
            }

            try
            {
                int i = caretOffset;

                if (i > 0 && !_pts.IsEndLineChar(text[Math.Min(i - 1, text.Length - 1)]))
                {
                    int startPos = Math.Min(i, text.Length - 1);
                    _pts.GoStartLine(ref text, ref startPos);
                    i = startPos;
                }

                if (i >= text.Length)
                {
                    return false;
                }

                int currentIndent = GetLineIndent(text, i);
                if (currentIndent == 0)
                {
                    return false;
                }

                int parentLine = FindParentLine(text, i, currentIndent);
                if (parentLine < 0)
                {
                    return false;
                }

                if (!PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(text, parentLine, out _, out _, out string? parentKeyword) ||
                    !string.Equals(parentKeyword, "Experimental", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                int parentIndent = GetLineIndent(text, parentLine);

                // have and bestIntensity track the line with the largest explicit intensity;
                // haveFallback and firstLambda keep the first parsed wavelength for blocks where
                // no line states an intensity.
                bool have = false;
                double bestIntensity = double.NegativeInfinity;
                double bestLambda = 0.0;
                bool haveFallback = false;
                double firstLambda = 0.0;

                int sib = NextLine(text, parentLine);
                while (sib < text.Length)
                {
                    if (_pts.IsLineBlanck(ref text, sib))
                    {
                        sib = NextLine(text, sib);
                        continue;
                    }

                    if (GetLineIndent(text, sib) <= parentIndent)
                    {
                        break;
                    }

                    // Unlike GetRadiationBlockInfo, any indentation deeper than the parent counts
                    // here, not only the caret line's.
                    if (PelreniaCodeCompletionContextHelper.TryGetFirstWordSpan(text, sib, out _, out _, out string? keyword) &&
                        string.Equals(keyword, "Radiation", StringComparison.OrdinalIgnoreCase) &&
                        TryParseRadiationLambdaIntensity(text, sib, out double l, out double inten, out bool hasInten))
                    {
                        if (!haveFallback)
                        {
                            firstLambda = l;
                            haveFallback = true;
                        }

                        // The strict comparison keeps the earliest line on an intensity tie.
                        // Example: wavelength 2.0 with intensity 10 and 3.0 with intensity 30 give
                        // 3.0.
                        if (hasInten && inten > bestIntensity)
                        {
                            bestIntensity = inten;
                            bestLambda = l;
                            have = true;
                        }
                    }

                    sib = NextLine(text, sib);
                }

                if (have)
                {
                    lambda = bestLambda;
                    return true;
                }

                // No line carried an intensity, so the first parsed wavelength is used.
                if (haveFallback)
                {
                    lambda = firstLambda;
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Expected layout: leading whitespace, a keyword of letters, an optional '@' or '!'
        /// marker, the wavelength, an optional {...} group directly after it, then an optional
        /// marker and the intensity. Returns false only when no wavelength can be read; a missing
        /// or unreadable intensity still returns true with hasIntensity false.
        /// </summary>
        public bool TryParseRadiationLambdaIntensity(
            string text,
            int lineStart,
            out double lambda,
            out double intensity,
            out bool hasIntensity)
        {
            lambda = 0.0;
            intensity = 0.0;
            hasIntensity = false;

            if (string.IsNullOrEmpty(text) || lineStart < 0 || lineStart >= text.Length)
            {
                return false;
            }

            int i = lineStart;
            _pts.SkipWhiteSpace(ref text, ref i);

            while (i < text.Length && char.IsLetter(text[i]))
            {
                i++;
            }

            _pts.SkipWhiteSpace(ref text, ref i);
            SkipFitMarker(text, ref i);

            if (!TryReadNumber(text, ref i, out lambda))
            {
                return false;
            }

            SkipBraces(text, ref i);

            _pts.SkipWhiteSpace(ref text, ref i);
            // End of text, a line end or a '/' ends the line before any intensity.
            if (i >= text.Length || _pts.IsEndLineChar(text[i]) || text[i] == '/')
            {
                return true;
            }

            SkipFitMarker(text, ref i);
            if (TryReadNumber(text, ref i, out double parsedIntensity))
            {
                intensity = parsedIntensity;
                hasIntensity = true;
            }

            return true;
        }

        /// <summary>
        /// IndexNumber yields the offset of the number's last character, or a value below i when no
        /// number starts there. The cursor moves past the number even if double.TryParse then
        /// rejects it.
        /// </summary>
        private bool TryReadNumber(string text, ref int i, out double value)
        {
            value = 0.0;
            if (i < 0 || i >= text.Length)
            {
                return false;
            }

            int end = _pts.IndexNumber(ref text, i, true);
            if (end < i)
            {
                return false;
            }

            string literal = text.Substring(i, end + 1 - i);
            i = end + 1;
            return double.TryParse(
                literal,
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out value);
        }

        private void SkipBraces(string text, ref int i)
        {
            if (i < text.Length && text[i] == '{')
            {
                // On a negative result the cursor stays on the '{'.
                int braceEnd = _pts.IndexBraces(ref text, i);
                if (braceEnd >= 0)
                {
                    i = braceEnd + 1;
                }
            }
        }

        /// <summary>
        /// Skips at most one '@' or '!' before a number.
        /// </summary>
        private static void SkipFitMarker(string text, ref int i)
        {
            if (i < text.Length && (text[i] == '@' || text[i] == '!'))
            {
                i++;
            }
        }

        /// <summary>
        /// Which characters count is decided by _pts.IsWhiteSpace; a tab adds 4 and anything else 1
        /// with no tab-stop alignment, so ' \t' gives 5 here while PelreniaFoldingStrategy measures
        /// it as 4.
        /// </summary>
        public int GetLineIndent(string text, int lineOffset)
        {
            int indent = 0;
            int i = lineOffset;
            while (i < text.Length && _pts.IsWhiteSpace(text[i]))
            {
                indent += text[i] == '\t' ? 4 : 1;
                i++;
            }

            return indent;
        }

        /// <summary>
        /// Scans backwards line by line from just before the current line, skipping line-end
        /// characters and blank lines, and returns the start of the nearest line indented less than
        /// currentIndent, or -1 once the start of the text is reached.
        /// </summary>
        public int FindParentLine(string text, int currentLineStart, int currentIndent)
        {
            int pos = currentLineStart - 1;

            while (pos >= 0)
            {
                while (pos >= 0 && _pts.IsEndLineChar(text[pos]))
                {
                    pos--;
                }

                if (pos < 0)
                {
                    break;
                }

                int lineStart = pos;
                _pts.GoStartLine(ref text, ref lineStart);

                if (_pts.IsLineBlanck(ref text, lineStart))
                {
                    // Continues from the character before this line's start, which is the previous
                    // line's terminator.
                    pos = lineStart - 1;
                    continue;
                }

                int indent = GetLineIndent(text, lineStart);
                if (indent < currentIndent)
                {
                    return lineStart;
                }

                pos = lineStart - 1;
            }

            return -1;
        }

        /// <summary>
        /// Returns the offset just past this line's terminator, treating \r\n, \r and \n each as
        /// one break; on an unterminated last line this is text.Length, which ends the callers'
        /// loops.
        /// </summary>
        public static int NextLine(string text, int lineStart)
        {
            int i = lineStart;
            while (i < text.Length && text[i] != '\r' && text[i] != '\n')
            {
                i++;
            }

            if (i < text.Length && text[i] == '\r')
            {
                i++;
            }

            if (i < text.Length && text[i] == '\n')
            {
                i++;
            }

            return i;
        }

        /// <summary>
        /// Needs no text services: skips spaces and tabs, the keyword and an optional marker, then
        /// takes the token up to '{', a space or tab, a line end or '/' as the wavelength.
        /// </summary>
        public static Pelrenia.Basic.RadiationList.AnodeTube? TryParseRadiationAnode(string text, int lineStart)
        {
            int i = lineStart;
            while (i < text.Length && (text[i] == ' ' || text[i] == '\t'))
            {
                i++;
            }

            while (i < text.Length && char.IsLetter(text[i]))
            {
                i++;
            }

            while (i < text.Length && (text[i] == ' ' || text[i] == '\t'))
            {
                i++;
            }

            if (i >= text.Length)
            {
                return null;
            }

            SkipFitMarker(text, ref i);
            int numStart = i;
            while (i < text.Length &&
                   text[i] != '{' &&
                   text[i] != ' ' &&
                   text[i] != '\t' &&
                   text[i] != '\r' &&
                   text[i] != '\n' &&
                   text[i] != '/')
            {
                i++;
            }

            if (i == numStart)
            {
                return null;
            }

            string tok = text.Substring(numStart, i - numStart);
            if (!double.TryParse(tok, NumberStyles.Any, CultureInfo.InvariantCulture, out double lambda))
            {
                return null;
            }

            // Picks the RadiationList entry with the nearest Lambda, the first entry winning ties,
            // and accepts it only within 0.01; an empty list leaves bestDelta at MaxValue and
            // gives null.
            Pelrenia.Basic.RadiationList.AnodeTube? best = null;
            double bestDelta = double.MaxValue;
            foreach (RadiationInfo info in Pelrenia.Basic.RadiationList.Radiations)
            {
                double d = Math.Abs(info.Lambda - lambda);
                if (d < bestDelta)
                {
                    bestDelta = d;
                    best = info.Anode;
                }
            }

            return bestDelta < 0.01 ? best : null;
        }

        public static string FormatEsd(double esd)
        {
            // Zero and negative values print as "0".
            if (esd <= 0.0)
            {
                return "0";
            }

            // "E0" gives a one-digit mantissa and an exponent with a sign and at least three
            // digits; reparsing the exponent drops the padding and the '+'. Example: 0.00123 gives
            // "1E-003", then "1E-3"; 12345 gives "1E4".
            string e = esd.ToString("E0", CultureInfo.InvariantCulture);
            int eIdx = e.IndexOf('E');
            if (eIdx < 0)
            {
                // Output without an 'E', as for NaN, is returned in plain invariant form.
                return esd.ToString(CultureInfo.InvariantCulture);
            }

            string mant = e.Substring(0, eIdx);
            int exp = int.Parse(e.Substring(eIdx + 1), CultureInfo.InvariantCulture);
            return $"{mant}E{exp}";
        }

        public static string FormatIntensity(double value)
        {
            // Up to six decimals with trailing zeros dropped: 3.0 gives "3", 12.5000001 gives
            // "12.5".
            return value.ToString("0.######", CultureInfo.InvariantCulture);
        }

        public static (string kind, string familyAlias)? ResolvePreSelectionTarget(
            int radiationIndex,
            Pelrenia.Basic.RadiationList.AnodeTube? lastAnode)
        {
            // Only positions 1 to 3 map to a line kind.
            if (radiationIndex < 1 || radiationIndex > 3)
            {
                return null;
            }

            string kind = radiationIndex switch
            {
                1 => "Kalpha1",
                2 => "Kalpha2",
                _ => "Kbeta"
            };

            // The first radiation always targets the Cu anode; later ones need the anode found on
            // another Radiation line, and without one the method returns null.
            string targetAlias = radiationIndex == 1
                ? Pelrenia.Basic.RadiationList.AnodeTube.Cu.ToString()
                : (lastAnode?.ToString() ?? string.Empty);

            return string.IsNullOrEmpty(targetAlias) ? null : (kind, targetAlias);
        }
    }
}

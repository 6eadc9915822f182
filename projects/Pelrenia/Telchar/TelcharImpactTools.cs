using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelrenia.ProcessCodeBasic;
using Pelrenia.Objects;
using Pelrenia.Results;
using Pelrenia.Services;

namespace Pelrenia.Telchar;

/// <summary>
/// Helpers that relate the windowed impact set and the run's errors to the story's candidate
/// parameters, next to <see cref="TelcharTextTools"/>' composition helpers.
/// </summary>
internal static class TelcharImpactTools
{
    /// <summary>
    /// Indices of the candidates, keyed by (line 0-based, hint) in the run's display
    /// coordinates, that an error names: matched by line and, where the error carries one,
    /// by hint. Returned deduplicated and ascending.
    /// </summary>
    public static List<int> CandidatesRejectedByDerivativeRun(
        IReadOnlyList<(int Line, int HintDisplay)> candidateKeys,
        IReadOnlyList<Error> errors)
    {
        List<int> rejected = [];
        // Null inputs give an empty list rather than an exception.
        if(candidateKeys == null || errors == null)
        {
            return rejected;
        }

        foreach(Error error in errors)
        {
            // Error lines are 1-based and keys are 0-based. An error line of 0 or less names no
            // candidate and is skipped.
            int line = error.Line - 1;
            if(line < 0)
            {
                continue;
            }

            for(int i = 0; i < candidateKeys.Count; i++)
            {
                if(candidateKeys[i].Line != line)
                {
                    continue;
                }

                // An error without a hint names every candidate on its line.
                if(error.Hint.HasValue && candidateKeys[i].HintDisplay != error.Hint.GetValueOrDefault())
                {
                    continue;
                }

                // Several errors can name the same candidate, so it is listed only once.
                if(!rejected.Contains(i))
                {
                    rejected.Add(i);
                }
            }
        }

        // Indices are found in error order, so sorting returns them ascending.
        rejected.Sort();
        return rejected;
    }

    /// <summary>
    /// Matches prepared candidate sites to their impacts. The impacts are grouped by the
    /// line of the transformed text they fall on, in ascending position; the candidates on
    /// each line take them in their own order, and a line whose counts differ stays
    /// unmatched. Returns the matched pairs (candidate index, impact) in candidate order and
    /// the unmatched candidate indices.
    /// </summary>
    public static (List<(int CandidateIndex, ParameterImpact Impact)> Matched, List<int> Unmatched) MatchImpactsToCandidates(
        IPelreniaTextServices services,
        string copy,
        IReadOnlyList<(int Line, int HintDisplay)> candidateKeys,
        IReadOnlyList<ParameterImpact> impacts)
    {
        List<(int CandidateIndex, ParameterImpact Impact)> matched = [];
        // Any candidate not flagged here is reported unmatched, so empty inputs leave all
        // candidates unmatched.
        bool[] consumed = new bool[candidateKeys.Count];

        if(impacts.Count > 0 && candidateKeys.Count > 0)
        {
            string sinText = services.TransformVariableImplicit(copy, []);
            Dictionary<int, List<ParameterImpact>> sampleSites = [];
            // Sorting by position puts each line's impacts in text order. That is the order in
            // which they pair with that line's candidates.
            foreach(ParameterImpact impact in impacts.OrderBy(p => p.IndexSinText))
            {
                if(impact.IndexSinText < 0 || impact.IndexSinText >= sinText.Length)
                {
                    continue; // not of this copy
                }

                // The count of newlines before the position is the line key that is compared with
                // the candidates' Line values.
                int site = TelcharTextTools.CountNewlines(sinText, impact.IndexSinText);
                if(!sampleSites.TryGetValue(site, out List<ParameterImpact> impactsAtSite))
                {
                    sampleSites[site] = impactsAtSite = [];
                }

                impactsAtSite.Add(impact);
            }

            // Candidate indices per line, in candidate order.
            Dictionary<int, List<int>> candidateRanks = [];
            for(int c = 0; c < candidateKeys.Count; c++)
            {
                if(!candidateRanks.TryGetValue(candidateKeys[c].Line, out List<int> ranksOnLine))
                {
                    candidateRanks[candidateKeys[c].Line] = ranksOnLine = [];
                }

                ranksOnLine.Add(c);
            }

            foreach(KeyValuePair<int, List<int>> ranks in candidateRanks)
            {
                if(!sampleSites.TryGetValue(ranks.Key, out List<ParameterImpact> impactsAtLine) || impactsAtLine.Count != ranks.Value.Count)
                {
                    continue; // never silently mispair: any count mismatch leaves these unmatched
                }

                // The j-th candidate on a line takes the j-th impact by position.
                for(int j = 0; j < ranks.Value.Count; j++)
                {
                    consumed[ranks.Value[j]] = true;
                    matched.Add((ranks.Value[j], impactsAtLine[j]));
                }
            }

            // Candidate order.
            matched.Sort((a, b) => a.CandidateIndex.CompareTo(b.CandidateIndex));
        }

        List<int> unmatched = [];
        for(int i = 0; i < consumed.Length; i++)
        {
            if(!consumed[i])
            {
                unmatched.Add(i);
            }
        }

        return (matched, unmatched);
    }

    /// <summary>
    /// The error's code followed by its distinct, trimmed message texts, or the code alone
    /// when it carries none.
    /// </summary>
    public static string DescribeRejection(Error error)
    {
        // Blank messages are dropped, and identical trimmed texts appear once, so " x " and "x"
        // give "code: x".
        string detail = string.Join(", ", new[] { error.MessageError, error.MessageObject }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim())
            .Distinct(System.StringComparer.Ordinal));

        return detail.Length == 0
            ? error.Code.ToString(CultureInfo.InvariantCulture)
            : FormattableString.Invariant($"{error.Code}: {detail}");
    }
}

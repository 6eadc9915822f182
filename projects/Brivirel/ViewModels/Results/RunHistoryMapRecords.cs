using Brivirel.Business.Results;
using Brivirel.Models.Results;
using Pelrenia.Results.Text;
using Pelrenia.Runs;
using System.Collections.Generic;
using Brivirel.ViewModels.Base;
using Pelrenia.Results;
using Pelrenia.Workspace;
using BaseLibrary.Collections;


namespace Brivirel.ViewModels.Results;

/// <summary>
/// Represents construction params.
/// </summary>
internal sealed record RunHistoryMapOptions(
        RunHistoryMapMode Mode = RunHistoryMapMode.QualityMap,
        bool CurrentPathOnly = false,
        IReadOnlySet<int>? ExpandedSegments = null);

/// <summary>
/// Represents one node.
/// </summary>
internal sealed record RunHistoryMapPoint(
        int Number,
        IReadOnlyList<int> Runs,
        int? ParentNumber,
        int Depth,
        double X,
        double Y,
        int Lane,
        int BranchKey,
        RunHistoryShape Shape,
        bool IsAgent,
        bool IsPinned,
        bool HasWarning,
        bool IsHead,
        bool OnCurrentPath,
        bool Chi2InScale,
        RunHistoryEntry? Entry)
{
    /// <summary>
    /// True if segment.
    /// </summary>
    public bool IsSegment => Runs.Count > 1;
}

/// <summary>
/// Represents one edge.
/// </summary>
public sealed record RunHistoryMapLink(
        int FromNumber,
        int ToNumber,
        double X1,
        double Y1,
        double X2,
        double Y2,
        int BranchKey,
        string? Label,
        bool OnCurrentPath,
        bool DataChanged,
        bool DataUnknown);

/// <summary>
/// Represents one branch line.
/// </summary>
public sealed record RunHistoryMapBranch(int Key, string Name, int ColorIndex, int Lane, bool OnCurrentPath);

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Which of the history page's two pictures is showing (branches-history page, §4.8):
/// the browsable policy map or the tree of the signed backbone. Lives here so the
/// page view model and the adapters that poke its pictures share it.
/// </summary>
public enum RunHistoryMapMode
{
    /// <summary>The policy map — dots placed by plan, layout and guidance, tools on the selection.</summary>
    QualityMap,

    /// <summary>The tree of the signed backbone — hierarchy, base mark, click opens the record.</summary>
    Tree,
}

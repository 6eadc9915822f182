using Brivirel.Business.COD;

namespace Brivirel.ViewModels.Main;

/// <summary>
/// The label of the compound-database index as it is shown: the COD page and
/// the status-bar button use one function.
/// </summary>
public static class CodStatusText
{
    /// <summary>
    /// Offline, or an index that cannot be reached, reads "COD: offline"; a
    /// database in any state without a notice carries no label at all.
    /// </summary>
    public static string For(CodDatabaseState state, bool online)
    {
        // No network wins over every other state, so the offline label is the only one shown while
        // offline.
        if (!online || state == CodDatabaseState.Offline)
        {
            return "COD: offline";
        }

        return state switch
        {
            CodDatabaseState.NoDatabase => "COD: not installed",
            CodDatabaseState.IncrementalAvailable => "COD: update available",
            CodDatabaseState.CorrectionAvailable => "COD: important correction",
            _ => null!
        };
    }

    /// <summary>
    /// Whether the label needs the user's attention. An important correction
    /// seen online is the one case that does.
    /// </summary>
    public static bool NeedsAttention(CodDatabaseState state, bool online) =>
        online && state == CodDatabaseState.CorrectionAvailable;
}

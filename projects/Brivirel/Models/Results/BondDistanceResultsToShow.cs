/*
 * Exposes one bond distance for display. Its only mutable state is whether the bond is drawn.
 * Setting IsDrawn notifies both that property and the DrawingText derived from it.
 */
using System.ComponentModel;
using System.Globalization;

using Pelrenia.Results;

namespace Brivirel.Models.Results;

public class BondDistanceResultsToShow(
    ResultsBondDistance result
) : INotifyPropertyChanged
{
    /// <summary>
    /// -1 is the default when no row is given at initialisation.
    /// </summary>
    public int Row { get; init; } = -1;

    public string SymmetryTip { get; init; } = string.Empty;

    private bool isDrawn = true;

    public event PropertyChangedEventHandler PropertyChanged;

    public bool IsDrawn
    {
        get => isDrawn;
        set
        {
            // Setting the same value raises no events.
            if (isDrawn == value)
            {
                return;
            }

            isDrawn = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDrawn)));
            // DrawingText is computed from isDrawn and has no setter of its own. Without this
            // notification, its "Not drawn" text would stay stale after a toggle.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DrawingText)));
        }
    }

    public string DrawingText => isDrawn ? string.Empty : "Not drawn";

    public string Central => result.CentralLabel;
    public string Neighbor => result.NeighborLabel;
    public int CentralSiteIndex => result.CentralSiteIndex;
    public int NeighborSiteIndex => result.NeighborSiteIndex;
    public bool CentralHasLabel => !result.CentralUnlabeled;
    public bool NeighborHasLabel => !result.NeighborUnlabeled;
    public double Distance => result.Distance;
    public string DistanceText => result.Distance.ToString("F4", CultureInfo.InvariantCulture);
    public string DistanceWithEsdText => result.DistanceNumber.NumberText;
    public string Symmetry => result.Symmetry;
    public string DistanceEsdText => ResultsNumberText.Finite(result.DistanceEsd, "F4");
    /// <summary>
    /// As with the angle, a corrected esd of zero, a negative value or NaN shows as empty.
    /// </summary>
    public string DistanceEsdCorrectedText => result.DistanceEsdCorrected > 0d ? ResultsNumberText.Finite(result.DistanceEsdCorrected, "F4") : string.Empty;
    public string EsdSource => result.EsdSource ?? string.Empty;
}

/*
 * Holds the title, centring text and row list for a Wyckoff positions page. Populate replaces all
 * three together, turning each tuple into a WyckoffRow with the multiplicity and letter converted
 * to strings. Positions exposes the ObservableCollection as read-only, so bound views still see
 * its collection-change events.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Brivirel.ViewModels.Base;
using ReactiveUI;

namespace Brivirel.ViewModels.Tools.Crystallography;

public class WyckoffPositionsPageViewModel : ViewModelBase, INotifyPropertyChanged
{
    public WyckoffPositionsPageViewModel()
    {
        PageName = "Wyckoff positions";
        // Gives the property a non-null value before any Populate call, since the backing field
        // starts as null!.
        CentringText = "";
        _positions = [];
    }

    private string _centringText = null!;
    public string CentringText
    {
        get => _centringText;
        private set => this.RaiseAndSetIfChanged(ref _centringText, value);
    }

    private readonly ObservableCollection<WyckoffRow> _positions;
    public IReadOnlyList<WyckoffRow> Positions => _positions;

    public void Populate(
        string name,
        string? centringText,
        IEnumerable<(char Letter, int Multiplicity, string SiteSymmetry, string CoordsDisplay)> rows)
    {
        PageName = name;
        // A null centring text becomes empty, so CentringText never holds null.
        CentringText = centringText ?? "";
        // Clearing first removes rows left from an earlier Populate; each later Add raises its own
        // collection change.
        _positions.Clear();
        foreach (var (letter, multiplicity, siteSymmetry, coords) in rows)
            _positions.Add(new WyckoffRow
            {
                Multiplicity = multiplicity.ToString(),
                Letter = letter.ToString(),
                SiteSymmetry = siteSymmetry,
                CoordinatesDisplay = coords
            });
    }
}

/*
 * Holds one bindable row of a Wyckoff table. Every setter stores the new value and raises
 * PropertyChanged only when it differs from the stored one, so assigning an equal value raises no
 * event. CoordinatesDisplay is init-only and is fixed once the object is built, while IsOccupied
 * and Atoms can change later.
 */
using System.ComponentModel;

namespace Brivirel.ViewModels.Tools.Crystallography;

public class WyckoffRow : INotifyPropertyChanged
{
    private string? _coordinatesDisplay;
    private string? _letter;
    private string? _multiplicity;
    private string? _siteSymmetry;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string? Multiplicity
    {
        get => _multiplicity;
        set
        {
            // String != compares by value, so an equal but separate string instance raises no
            // event.
            if (_multiplicity != value)
            {
                _multiplicity = value;
                OnPropertyChanged(nameof(Multiplicity));
            }
        }
    }

    public string? Letter
    {
        get => _letter;
        set
        {
            if (_letter != value)
            {
                _letter = value;
                OnPropertyChanged(nameof(Letter));
            }
        }
    }

    public string? SiteSymmetry
    {
        get => _siteSymmetry;
        set
        {
            if (_siteSymmetry != value)
            {
                _siteSymmetry = value;
                OnPropertyChanged(nameof(SiteSymmetry));
            }
        }
    }

    public string? CoordinatesDisplay
    {
        get => _coordinatesDisplay;
        // Inside an object initializer no handler has subscribed yet, so the event raised here
        // reaches no one.
        init
        {
            if (_coordinatesDisplay != value)
            {
                _coordinatesDisplay = value;
                OnPropertyChanged(nameof(CoordinatesDisplay));
            }
        }
    }

    /// <summary>
    /// Starts false, and Populate never sets it.
    /// </summary>
    public bool IsOccupied
    {
        get => _isOccupied;
        set
        {
            if (_isOccupied != value)
            {
                _isOccupied = value;
                OnPropertyChanged(nameof(IsOccupied));
            }
        }
    }

    private bool _isOccupied;

    /// <summary>
    /// Starts null, and Populate never sets it.
    /// </summary>
    private string? _atoms;
    public string? Atoms
    {
        get => _atoms;
        set
        {
            if (_atoms != value)
            {
                _atoms = value;
                OnPropertyChanged(nameof(Atoms));
            }
        }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        // The null-conditional call skips raising when nothing is subscribed; the name tells
        // binders which property to refresh.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// A lattice row of the edit panel.
/// </summary>
public sealed partial class SimulatorLatticeFieldViewModel : Brivirel.ViewModels.Base.ViewModelBase
{
    private bool showing;

    internal SimulatorLatticeFieldViewModel(int index, string name, string tip, double minimum, double maximum, Action<int, double> edited)
    {
        Index = index;
        Name = name;
        Tip = tip;
        Minimum = minimum;
        Maximum = maximum;

        // Skip(1) drops the value WhenAnyValue emits on subscription, and the showing check drops
        // values set by Show. Only the user's edits reach the callback, with this row's Index.
        this.WhenAnyValue(x => x.Value).Skip(1).Where(_ => !showing).Subscribe(v => edited(Index, v));
    }

    public int Index { get; }

    public string Name { get; }

    public string Tip { get; }

    public double Minimum { get; }

    public double Maximum { get; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double Value { get; set; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool IsFree { get; private set; }

    /// <summary>
    /// Sets the field on behalf of a model change, so that the panel showing itself is not mistaken for the analyst editing.
    /// </summary>
    internal void Show(double value, bool isFree)
    {
        showing = true;
        // The flag is cleared in finally, so a failing setter cannot leave the row ignoring later
        // user edits.
        try
        {
            Value = value;
            IsFree = isFree;
        }
        finally
        {
            showing = false;
        }
    }
}

/// <summary>
/// An occupant of a site.
/// </summary>
public sealed partial class SimulatorOccupantViewModel : Brivirel.ViewModels.Base.ViewModelBase
{
    private bool showing;

    internal SimulatorOccupantViewModel(int site, int index, Action<int, int, string> elementEdited, Action<int, int, double> occupancyEdited, Action<int, int> removed)
    {
        Site = site;
        Index = index;

        // A blank or whitespace element, such as from a cleared combo box, is never reported.
        this.WhenAnyValue(x => x.Element).Skip(1).Where(e => !showing && !string.IsNullOrWhiteSpace(e)).Subscribe(e => elementEdited(Site, Index, e));
        this.WhenAnyValue(x => x.Occupancy).Skip(1).Where(_ => !showing).Subscribe(o => occupancyEdited(Site, Index, o));

        // The command can run only while CanRemove is true, and CanRemove is set only through
        // Show.
        RemoveCommand = ReactiveCommand.Create(() => removed(Site, Index), this.WhenAnyValue(x => x.CanRemove));
    }

    public int Site { get; }

    public int Index { get; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial string Element { get; set; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double Occupancy { get; set; }

    /// <summary>
    /// The elements the occupant may take.
    /// </summary>
    [ReactiveUI.SourceGenerators.Reactive]
    public partial IReadOnlyList<string> Choices { get; private set; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool CanRemove { get; private set; }

    public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> RemoveCommand { get; }

    internal void Show(string element, double occupancy, bool canRemove, IReadOnlyList<string> elements)
    {
        // Every property set inside this block is treated as a model change and is not reported
        // back.
        showing = true;
        try
        {
            // The model's element has to be a choice, or the combo box has nothing to show for it.
            Choices = elements.Contains(element) ? elements : [element, .. elements];
            // Choices is set before Element, so the element is already in the list when the combo
            // box selects it.
            Element = element;
            Occupancy = occupancy;
            CanRemove = canRemove;
        }
        finally
        {
            showing = false;
        }
    }
}

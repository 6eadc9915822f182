using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI.SourceGenerators;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>A structural site offered in the polyhedra displayer's site combobox.</summary>
public sealed partial class PolyhedronSiteOption : ReactiveObject
{
    /// <summary>
    /// The changed callback runs on every later IsShown toggle, including toggles set from code,
    /// not only user clicks.
    /// </summary>
    internal PolyhedronSiteOption(PolyhedronSite site, Action changed)
    {
        ArgumentNullException.ThrowIfNull(site);
        ArgumentNullException.ThrowIfNull(changed);

        // Values are copied once at construction; the option does not follow later changes to the
        // site.
        Label             = site.Label;
        LegacyLabel       = site.LegacyLabel;
        CompositionShape  = site.CompositionShape;
        Polyhedra         = site.Polyhedra;
        Reason            = site.Reason ?? string.Empty;
        // An unavailable site never starts shown, whatever its default flag says.
        IsShown           = site.IsAvailable && site.ShownByDefault;

        // Miss the initial subscription pump: only toggles the user makes afterwards
        // recompute the coordination circles, so the shells appearing on load are not
        // redrawn once each.
        this.WhenAnyValue(x => x.IsShown).Skip(1).Subscribe(_ => changed());
    }

    /// <summary>The site's display name (a species when its atom type could tell).</summary>
    public string Label { get; }

    /// <summary>The site's label as past versions wrote it, for matching ids saved then.</summary>
    internal string LegacyLabel { get; }

    /// <summary>
    /// The charge-less sorted element composition (say <c>Ag-Sb-S</c>), a fallback
    /// matching a saved id whose element part FIND_TYPE named where the center's atom
    /// type could not.
    /// </summary>
    internal string CompositionShape { get; }

    /// <summary>Whether the site's center is present and unconstrained.</summary>
    public bool IsAvailable => Polyhedra.Count > 0;

    /// <summary>Why the site cannot be displayed, empty when it can.</summary>
    public string Reason { get; }

    /// <summary>
    /// The polyhedron ids keyed by this site, as the structure describes them (see
    /// <see cref="PolyhedronSite"/>).
    /// </summary>
    internal IReadOnlyList<int> Polyhedra { get; }

    /// <summary>Whether this site's polyhedra are drawn.</summary>
    [Reactive]
    public partial bool IsShown { get; set; }
}

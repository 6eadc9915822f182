using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI;
using Viewer3D;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>The display controls of one structure "Appearance" row.</summary>
/// <seealso cref="AppearanceRowKind"/>
public sealed partial class AppearanceRowOption : ReactiveObject
{
    /// <summary>Set while the view-model loads a selection into the controls, so the property change notifications do not refresh during loading.</summary>
    private bool loading;

    /// <summary>Creates a row.</summary>
    /// <param name="kind">The kind.</param>
    /// <param name="title">The displayed title.</param>
    /// <param name="element">The element symbol, or the empty string.</param>
    /// <param name="site">The structure site index, or the negative value.</param>
    /// <param name="changed">Called with the row and the property name whenever a control changes outside loading.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="changed"/> is <see langword="null"/>.</exception>
    internal AppearanceRowOption(AppearanceRowKind kind, string title, string element, int site,
        System.Action<AppearanceRowOption, string> changed)
    {
        // The callback is checked before any subscription so a null never gets captured by the
        // Notify closures.
        System.ArgumentNullException.ThrowIfNull(changed);
        Kind = kind;
        Title = title;
        Element = element;
        Site = site;
        // Each row gets its own choice objects wrapping the shared palette, so a choice knows
        // which row it belongs to; order matches AppearancePresets.Colors.
        List<AppearanceRowColorChoice> choices = [];
        choices.AddRange(System.Linq.Enumerable.Select(AppearancePresets.Colors, option => new AppearanceRowColorChoice(this, option)));
        ColorChoices = choices.AsReadOnly();
        // WhenAnyValue emits the current value on subscription; Notify drops that first value, so
        // construction itself never calls back.
        Notify(this.WhenAnyValue(x => x.IsShown).Select(_ => "IsShown"), changed);
        Notify(this.WhenAnyValue(x => x.Color).Select(_ => "Color"), changed);
        Notify(this.WhenAnyValue(x => x.Opacity).Select(_ => "Opacity"), changed);
        Notify(this.WhenAnyValue(x => x.RadiusScale).Select(_ => "RadiusScale"), changed);
        Notify(this.WhenAnyValue(x => x.ShowFaces).Select(_ => "ShowFaces"), changed);
        Notify(this.WhenAnyValue(x => x.ShowEdges).Select(_ => "ShowEdges"), changed);
        Notify(this.WhenAnyValue(x => x.MaxBondLength).Select(_ => "MaxBondLength"), changed);
    }

    /// <summary>Notifies a changed control, ignoring the loading of a selection and the initial value.</summary>
    private void Notify(IObservable<string> field, System.Action<AppearanceRowOption, string> changed)
    {
        // Skip(1) drops the value emitted at subscription; the loading check drops the assignments
        // made by Load, so only user edits reach the callback.
        field.Skip(1).Where(_ => !loading).Subscribe(name => changed(this, name));
    }

    /// <summary>The row kind.</summary>
    public AppearanceRowKind Kind { get; }

    /// <summary>The palette this row offers for its Color control (AppearancePresets.Colors, in order).</summary>
    public IReadOnlyList<AppearanceRowColorChoice> ColorChoices { get; }

    /// <summary>The displayed title.</summary>
    public string Title { get; }

    /// <summary>The element symbol, or the empty string.</summary>
    internal string Element { get; }

    /// <summary>The structure site index, or the negative value.</summary>
    internal int Site { get; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool IsShown { get; set; } = true;

    [ReactiveUI.SourceGenerators.Reactive]
    public partial Rgba Color { get; set; }

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double Opacity { get; set; } = 1.0;

    [ReactiveUI.SourceGenerators.Reactive]
    public partial double RadiusScale { get; set; } = 1.0;

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool ShowFaces { get; set; } = true;

    [ReactiveUI.SourceGenerators.Reactive]
    public partial bool ShowEdges { get; set; } = true;

    /// <summary>The maximum bond length (bonds only), rounded to 0.01 when loaded, or null when not given.</summary>
    [ReactiveUI.SourceGenerators.Reactive]
    public partial decimal? MaxBondLength { get; set; }

    /// <summary>Loads a view selection into the controls without refreshing.</summary>
    /// <param name="isShown">Whether the element(s) are plotted.</param>
    /// <param name="color">The colour.</param>
    /// <param name="opacity">The opacity.</param>
    /// <param name="radiusScale">The radius scale.</param>
    /// <param name="showFaces">Whether the polyhedron faces are drawn (polyhedra only).</param>
    /// <param name="showEdges">Whether the polyhedron edges are drawn (polyhedra only).</param>
    /// <param name="maxBondLength">The maximum neighbour distance (bonds only, null when not given).</param>
    internal void Load(bool isShown, Rgba color, double opacity, double radiusScale,
        bool showFaces, bool showEdges, double? maxBondLength = null)
    {
        // The flag must be set before the first assignment; otherwise each property set in Load
        // would call back once.
        loading = true;
        try
        {
            // The assignments run synchronously, so every notification they raise sees the flag
            // still set.
            IsShown = isShown;
            Color = color;
            Opacity = opacity;
            RadiusScale = radiusScale;
            ShowFaces = showFaces;
            ShowEdges = showEdges;
            // Non-finite or missing lengths become null; finite ones are rounded to two decimals,
            // e.g. 2.3456 becomes 2.35.
            MaxBondLength = maxBondLength.HasValue && double.IsFinite(maxBondLength.Value)
                ? System.Math.Round((decimal)maxBondLength.Value, 2)
                : null;
        }
        finally
        {
            // Cleared in finally so an exception mid-load does not leave the row silently ignoring
            // later edits.
            loading = false;
        }
    }
}

using System.Collections.Generic;

namespace Brivirel.ViewModels.Tools.Diffractometer.Scene;

/// <summary>The drawing vocabulary of a dose scene: line, polygon, arc and
/// polyline. Each primitive carries a key, the option group that gates it, the
/// role it represents and a tooltip; colours and styling are left to the
/// renderer.
///
/// <para>Angles are degrees, +X right / +Y up; a renderer with a different
/// screen convention mirrors at paint time.</para></summary>
public abstract record ScenePrimitive(string Key, OptionGroup Group, SceneRole Role, string Tooltip);

/// <summary>A straight segment between two millimetre-space points.
///
/// <para>How a rendering draws dashes is its own choice; this carries only the
/// <c>IsDashed</c> flag, which a renderer may honour or not.</para></summary>
public sealed record SceneLine : ScenePrimitive
{
    /// <summary>
    /// The positional parameters are written out as init properties so that derived records get
    /// these members, and with-expressions still work.
    /// </summary>
    public ScenePoint From { get; init; }
    public ScenePoint To { get; init; }
    public bool IsDashed { get; init; }

    /// <summary>
    /// The parameter names are PascalCase so that they match the properties, as a positional record
    /// would. Named arguments therefore use the property names.
    /// </summary>
    public SceneLine(string Key, OptionGroup Group, SceneRole Role, string Tooltip, ScenePoint From, ScenePoint To, bool IsDashed = false)
        : base(Key, Group, Role, Tooltip)
    {
        this.From = From;
        this.To = To;
        this.IsDashed = IsDashed;
    }

    /// <summary>
    /// This hand-written Deconstruct returns all seven values in the constructor's order, so a
    /// positional pattern lists the base fields first and IsDashed last.
    /// </summary>
    public void Deconstruct(out string Key, out OptionGroup Group, out SceneRole Role, out string Tooltip, out ScenePoint From, out ScenePoint To, out bool IsDashed)
    {
        Key = this.Key;
        Group = this.Group;
        Role = this.Role;
        Tooltip = this.Tooltip;
        From = this.From;
        To = this.To;
        IsDashed = this.IsDashed;
    }
}

/// <summary>A filled polygon in millimetre space.</summary>
public sealed record ScenePolygon : ScenePrimitive
{
    /// <summary>
    /// The list is stored by reference, not copied. Record equality compares the reference, so two
    /// polygons with equal points in different lists are unequal.
    /// </summary>
    public IReadOnlyList<ScenePoint> Points { get; init; }

    public ScenePolygon(string Key, OptionGroup Group, SceneRole Role, string Tooltip, IReadOnlyList<ScenePoint> Points)
        : base(Key, Group, Role, Tooltip)
    {
        this.Points = Points;
    }

    public void Deconstruct(out string Key, out OptionGroup Group, out SceneRole Role, out string Tooltip, out IReadOnlyList<ScenePoint> Points)
    {
        Key = this.Key;
        Group = this.Group;
        Role = this.Role;
        Tooltip = this.Tooltip;
        Points = this.Points;
    }
}

/// <summary>An arc in millimetre space around <c>Center</c> with radius
/// <c>RadiusMm</c>, starting at <c>StartDeg</c> and sweeping <c>SweepDeg</c>
/// degrees, +X right / +Y up.</summary>
public sealed record SceneArc : ScenePrimitive
{
    public ScenePoint Center { get; init; }
    public double RadiusMm { get; init; }
    public double StartDeg { get; init; }
    /// <summary>
    /// A zero sweep describes no visible arc. Nothing here rejects negative sweeps, so the sign is
    /// passed straight through to the renderer's direction convention.
    /// </summary>
    public double SweepDeg { get; init; }
    public bool IsDashed { get; init; }

    public SceneArc(string Key, OptionGroup Group, SceneRole Role, string Tooltip, ScenePoint Center, double RadiusMm, double StartDeg, double SweepDeg, bool IsDashed = false)
        : base(Key, Group, Role, Tooltip)
    {
        this.Center = Center;
        this.RadiusMm = RadiusMm;
        this.StartDeg = StartDeg;
        this.SweepDeg = SweepDeg;
        this.IsDashed = IsDashed;
    }

    public void Deconstruct(out string Key, out OptionGroup Group, out SceneRole Role, out string Tooltip, out ScenePoint Center, out double RadiusMm, out double StartDeg, out double SweepDeg, out bool IsDashed)
    {
        Key = this.Key;
        Group = this.Group;
        Role = this.Role;
        Tooltip = this.Tooltip;
        Center = this.Center;
        RadiusMm = this.RadiusMm;
        StartDeg = this.StartDeg;
        SweepDeg = this.SweepDeg;
        IsDashed = this.IsDashed;
    }
}

/// <summary>An open multi-point path in millimetre space.</summary>
public sealed record ScenePolyline : ScenePrimitive
{
    /// <summary>
    /// This follows the same rule as ScenePolygon.Points: the list is held by reference, and
    /// equality compares that reference rather than the points.
    /// </summary>
    public IReadOnlyList<ScenePoint> Points { get; init; }
    public bool IsDashed { get; init; }

    public ScenePolyline(string Key, OptionGroup Group, SceneRole Role, string Tooltip, IReadOnlyList<ScenePoint> Points, bool IsDashed = false)
        : base(Key, Group, Role, Tooltip)
    {
        this.Points = Points;
        this.IsDashed = IsDashed;
    }

    public void Deconstruct(out string Key, out OptionGroup Group, out SceneRole Role, out string Tooltip, out IReadOnlyList<ScenePoint> Points, out bool IsDashed)
    {
        Key = this.Key;
        Group = this.Group;
        Role = this.Role;
        Tooltip = this.Tooltip;
        Points = this.Points;
        IsDashed = this.IsDashed;
    }
}

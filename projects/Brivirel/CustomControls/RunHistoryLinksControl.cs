/*
 * Draws a run history map's link curves, the dashed cut guides, and either the χ² axis or the
 * branch names, all from item collections whose coordinates are already computed, and gives
 * tooltips and hit testing over that same geometry. Styled properties hold the collections and the
 * plot bounds. The static constructor makes each of them trigger a redraw and keeps a change
 * subscription on whichever collection is current. Render draws the axis or the names first, then
 * the cuts, then the links on top. Branch-name placement comes from BranchNameOrigins, which both
 * drawing and hover use, so hit areas match the drawn text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Rendering;
using Brivirel.ViewModels.Results;

namespace Brivirel.CustomControls;

/// <summary>
/// The links of the run history map. Links are dashed where the data is unknown and thicker on the
/// current path. The control also draws the cut marks with their label, the χ² axis and the branch names.
/// Positions arrive on the items.
/// </summary>
public sealed class RunHistoryLinksControl : Control, ICustomHitTest
{
    /// <summary>
    /// Cuts, links and branch names all pick between these two values by their OnCurrentPath flag.
    /// </summary>
    internal const double OnPathOpacity = 1;
    internal const double OffPathOpacity = 0.4;
    internal const double OnPathThickness = 3;
    internal const double OffPathThickness = 2;

    /// <summary>
    /// Pointer distance in pixels, measured from a link's midpoint rather than from its curve.
    /// </summary>
    internal const double HoverRadius = 12;
    internal const string DataUnknownToolTip = "The data of one of these runs was not recorded.";
    internal const string BranchNameToolTip = "Double-click to rename this branch, or select a run of it and press F2.";
    internal const string DataChangedText = "Data changed";
    internal const string AxisTitle = "χ², log scale";
    internal const string AxisHint = "Lower is better";
    internal const string NotAvailableText = "n/a";

    // The axis' own space: left of the branch lanes
    private const double AxisX = 48;
    private const double FallbackFontSize = 11;

    public static readonly StyledProperty<IEnumerable> LinksProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, IEnumerable>(nameof(Links));

    public static readonly StyledProperty<IEnumerable> CutsProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, IEnumerable>(nameof(Cuts));

    public static readonly StyledProperty<IEnumerable> TicksProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, IEnumerable>(nameof(Ticks));

    public static readonly StyledProperty<IEnumerable> BranchesProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, IEnumerable>(nameof(Branches));

    public static readonly StyledProperty<IEnumerable> PointsProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, IEnumerable>(nameof(Points));

    public static readonly StyledProperty<RunHistoryMapMode> ModeProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, RunHistoryMapMode>(nameof(Mode));

    public static readonly StyledProperty<double> PlotTopProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, double>(nameof(PlotTop));

    public static readonly StyledProperty<double> PlotBottomProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, double>(nameof(PlotBottom));

    public static readonly StyledProperty<double?> NotAvailableYProperty =
        AvaloniaProperty.Register<RunHistoryLinksControl, double?>(nameof(NotAvailableY));

    /// <summary>
    /// Each side of a branch-name box grows by this many pixels before the pointer is tested
    /// against it.
    /// </summary>
    internal const double NameHitMargin = 2;

    static RunHistoryLinksControl()
    {
        // This only reacts when a property gets a new value, not when items are added to or
        // removed from the collection it already holds.
        AffectsRender<RunHistoryLinksControl>(LinksProperty, CutsProperty, TicksProperty,
            BranchesProperty, PointsProperty, ModeProperty, PlotTopProperty, PlotBottomProperty,
            NotAvailableYProperty);

        foreach (var property in new StyledProperty<IEnumerable>[] {
                     LinksProperty, CutsProperty, TicksProperty, BranchesProperty, PointsProperty })
        {
            // Moves the CollectionChanged subscription from the old collection to the new one, so
            // that in-place edits also redraw.
            property.Changed.AddClassHandler<RunHistoryLinksControl>((control, e) => control.OnCollectionReplaced(e));
        }
    }

    public IEnumerable Links
    {
        get => GetValue(LinksProperty);
        set => SetValue(LinksProperty, value);
    }

    public IEnumerable Cuts
    {
        get => GetValue(CutsProperty);
        set => SetValue(CutsProperty, value);
    }

    public IEnumerable Ticks
    {
        get => GetValue(TicksProperty);
        set => SetValue(TicksProperty, value);
    }

    public IEnumerable Branches
    {
        get => GetValue(BranchesProperty);
        set => SetValue(BranchesProperty, value);
    }

    public IEnumerable Points
    {
        get => GetValue(PointsProperty);
        set => SetValue(PointsProperty, value);
    }

    public RunHistoryMapMode Mode
    {
        get => GetValue(ModeProperty);
        set => SetValue(ModeProperty, value);
    }

    public double PlotTop
    {
        get => GetValue(PlotTopProperty);
        set => SetValue(PlotTopProperty, value);
    }

    public double PlotBottom
    {
        get => GetValue(PlotBottomProperty);
        set => SetValue(PlotBottomProperty, value);
    }

    public double? NotAvailableY
    {
        get => GetValue(NotAvailableYProperty);
        set => SetValue(NotAvailableYProperty, value);
    }

    internal static double OpacityOf(RunHistoryMapLink link) => link.OnCurrentPath ? OnPathOpacity : OffPathOpacity;

    internal static double ThicknessOf(RunHistoryMapLink link) => link.OnCurrentPath ? OnPathThickness : OffPathThickness;

    /// <summary>
    /// G3 keeps three significant digits and switches to exponent form for larger magnitudes: 123.4
    /// gives "123" and 12345 gives "1.23E+04".
    /// </summary>
    internal static string TickText(double chi2) => chi2.ToString("G3", CultureInfo.InvariantCulture);

    internal static Geometry PathOf(RunHistoryMapLink link)
    {
        var geometry = new StreamGeometry();

        using var context = geometry.Open();

        var from = new Point(link.X1, link.Y1);
        var to = new Point(link.X2, link.Y2);

        context.BeginFigure(from, false);

        // Ends less than half a pixel apart vertically count as the same lane and get a straight
        // line.
        if (Math.Abs(link.Y1 - link.Y2) < 0.5)
        {
            context.LineTo(to);
        }
        else
        {
            // An S-curve from one lane to the other
            var middle = (link.X1 + link.X2) / 2;

            // Both control points sit at the middle x, so the curve leaves and arrives
            // horizontally. For (0,10) to (100,50) the control points are (50,10) and (50,50).
            context.CubicBezierTo(new Point(middle, link.Y1), new Point(middle, link.Y2), to);
        }

        context.EndFigure(false);

        return geometry;
    }

    /// <summary>
    /// Only links with DataUnknown are considered. The nearest midpoint within HoverRadius wins,
    /// and on equal distance the earlier link wins because OrderBy is stable. If no such link is
    /// close enough, none is returned.
    /// </summary>
    internal static RunHistoryMapLink? DataUnknownAt(IEnumerable<RunHistoryMapLink> links, Point point)
        => links.Where(l => l.DataUnknown)
            .Select(l => (Link: l, Distance: Distance(Middle(l), point)))
            .Where(c => c.Distance <= HoverRadius)
            .OrderBy(c => c.Distance)
            .Select(c => c.Link)
            .FirstOrDefault();

    protected override void OnPointerMoved(Avalonia.Input.PointerEventArgs e)
    {
        base.OnPointerMoved(e);

        var point = e.GetPosition(this);

        // A branch name takes precedence over a nearby unknown-data link.
        var tip = BranchNameAt(point) is not null
            ? BranchNameToolTip
            : DataUnknownAt(Typed<RunHistoryMapLink>(Links), point) is not null
                ? DataUnknownToolTip
                : null;

        // The tip is written only when it differs, so moving the pointer does not reset it on
        // every event.
        if (!Equals(ToolTip.GetTip(this), tip))
        {
            ToolTip.SetTip(this, tip);
        }
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        // A missing theme resource falls back to 11 px text and gray brushes.
        var fontSize = Resource("Brivirel.Font.Caption") as double? ?? FallbackFontSize;
        var text = Resource("Brivirel.Brush.TextMuted") as IBrush ?? Brushes.Gray;
        var axis = Resource("Brivirel.Chart.Axis") as IBrush ?? Brushes.Gray;

        // Duplicate branch keys would make ToDictionary throw.
        var branches = Typed<RunHistoryMapBranch>(Branches).ToDictionary(b => b.Key);

        if (Mode == RunHistoryMapMode.QualityMap)
        {
            DrawAxis(context, axis, text, fontSize);
        }
        else
        {
            DrawBranchNames(context, branches.Values, fontSize);
        }

        foreach (var cut in Typed<RunHistoryMapCut>(Cuts))
        {
            // A 1 px guide dashed 4 on, 4 off, spanning from PlotTop to PlotBottom.
            var guide = new Pen(axis, 1, new DashStyle(new double[] { 4, 4 }, 0));

            using (context.PushOpacity(cut.OnCurrentPath ? OnPathOpacity : OffPathOpacity))
            {
                context.DrawLine(guide, new Point(cut.X, PlotTop), new Point(cut.X, PlotBottom));

                DrawText(context, DataChangedText, text, fontSize, new Point(cut.X + 4, PlotTop), false);
            }
        }

        foreach (var link in Typed<RunHistoryMapLink>(Links))
        {
            // A link whose branch key is not found uses color index 0, which is series brush 1.
            var brush = BranchBrush(branches.TryGetValue(link.BranchKey, out var branch) ? branch.ColorIndex : 0);
            // A 2 on, 3 off dash marks links whose data is unknown.
            var dash = link.DataUnknown ? new DashStyle(new double[] { 2, 3 }, 0) : null;
            var pen = new Pen(brush, ThicknessOf(link), dash);

            using (context.PushOpacity(OpacityOf(link)))
            {
                context.DrawGeometry(null, pen, PathOf(link));

                var middle = Middle(link);

                if (link.DataUnknown)
                {
                    // The "?" sits one font size plus 2 px above the midpoint. Unknown links show
                    // only this mark and never their label.
                    DrawText(context, "?", text, fontSize, new Point(middle.X, middle.Y - fontSize - 2), false);
                }
                else if (!string.IsNullOrWhiteSpace(link.Label))
                {
                    // Other labels go 2 px below the midpoint.
                    DrawText(context, link.Label!, text, fontSize, new Point(middle.X, middle.Y + 2), false);
                }
            }
        }
    }

    private void DrawAxis(DrawingContext context, IBrush axis, IBrush text, double fontSize)
    {
        // No plot area yet: the axis would be drawn from 0 to 0 — and would be wrong
        if (!(PlotBottom > PlotTop))
        {
            return;
        }

        var pen = new Pen(axis, 1);

        context.DrawLine(pen, new Point(AxisX, PlotTop), new Point(AxisX, PlotBottom));

        foreach (var tick in Typed<RunHistoryMapTick>(Ticks))
        {
            // A 4 px tick to the left of the axis. Its label is right-aligned 6 px left of the
            // axis and roughly centered on the tick.
            context.DrawLine(pen, new Point(AxisX - 4, tick.Y), new Point(AxisX, tick.Y));

            DrawText(context, TickText(tick.Chi2), text, fontSize, new Point(AxisX - 6, tick.Y - fontSize / 2 - 1), true);
        }

        // The hint goes 4 px below the plot bottom.
        DrawText(context, AxisTitle, text, fontSize, new Point(4, AxisTitleTop(PlotTop, NotAvailableY, fontSize)), false);
        DrawText(context, AxisHint, text, fontSize, new Point(4, PlotBottom + 4), false);

        if (NotAvailableY is { } y)
        {
            DrawText(context, NotAvailableText, text, fontSize, new Point(AxisX - 6, NotAvailableTop(y, fontSize)), true);
        }
    }

    /// <summary>
    /// With the n/a line at y 200 and an 11 px font this gives 193.5. AxisTitleTop then yields
    /// 193.5 − 11 − 8 = 174.5. Without n/a and with PlotTop 20 it yields 1, and results below 0 are
    /// clamped to 0.
    /// </summary>
    internal static double NotAvailableTop(double notAvailableY, double fontSize) => notAvailableY - fontSize / 2 - 1;

    // Above the axis end, clear of the n/a label
    internal static double AxisTitleTop(double plotTop, double? notAvailableY, double fontSize)
        => Math.Max(0, (notAvailableY is { } y ? NotAvailableTop(y, fontSize) : plotTop) - fontSize - 8);

    private void DrawBranchNames(DrawingContext context, IEnumerable<RunHistoryMapBranch> branches, double fontSize)
    {
        // A branch starts at the first point whose Number equals its Key. Branches with no such
        // point get no name.
        var starts = Typed<RunHistoryPointViewModel>(Points).GroupBy(p => p.Number)
            .ToDictionary(g => g.Key, g => new Point(g.First().X, g.First().Y));

        foreach (var (branch, origin) in BranchNameOrigins(branches, starts, fontSize))
        {
            using (context.PushOpacity(branch.OnCurrentPath ? OnPathOpacity : OffPathOpacity))
            {
                DrawText(context, branch.Name, BranchBrush(branch.ColorIndex), fontSize, origin, false);
            }
        }
    }

    /// <summary>The branch whose name is under the pointer, in the Diagonal map only.</summary>
    internal RunHistoryMapBranch? BranchNameAt(Point point)
        => Mode != RunHistoryMapMode.Tree ? null : BranchNameAt(BranchNameBoxes(), point);

    /// <summary>Where a branch name is drawn in the Diagonal map, if it is.</summary>
    internal Point? BranchNameOrigin(int key)
        => Mode != RunHistoryMapMode.Tree
           || BranchNameBoxes().FirstOrDefault(b => b.Branch.Key == key) is not { Branch: not null } box
            ? null
            : box.Box.TopLeft;

    /// <summary>
    /// Falls back to the default tuple when no box is hit, so the returned branch is null.
    /// </summary>
    internal static RunHistoryMapBranch? BranchNameAt(
        IEnumerable<(RunHistoryMapBranch Branch, Rect Box)> boxes, Point point)
        // The border of the rectangle counts, too
        => boxes.FirstOrDefault(b => b.Box.Inflate(NameHitMargin).Contains(point)).Branch;

    /// <summary>
    /// The box of each branch name, built from the same origin the text is drawn at.
    /// </summary>
    private IReadOnlyList<(RunHistoryMapBranch Branch, Rect Box)> BranchNameBoxes()
    {
        // This rebuilds the same font size and start points that Render uses, so the boxes match
        // what DrawBranchNames drew.
        var fontSize = Resource("Brivirel.Font.Caption") as double? ?? FallbackFontSize;
        var starts = Typed<RunHistoryPointViewModel>(Points).GroupBy(p => p.Number)
            .ToDictionary(g => g.Key, g => new Point(g.First().X, g.First().Y));

        return BranchNameOrigins(Typed<RunHistoryMapBranch>(Branches), starts, fontSize)
            .Select(o =>
            {
                // Measured with the same parameters the drawing uses
                var text = new FormattedText(o.Branch.Name, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    Typeface.Default, fontSize, Brushes.Gray);

                // The brush passed to FormattedText does not change the measured width or height.
                return (Branch: o.Branch, Box: new Rect(o.Origin, new Size(text.Width, text.Height)));
            })
            .ToList();
    }

    /// <summary>
    /// The control counts as hit only where a tooltip would appear, so elsewhere the pointer is not
    /// captured by it.
    /// </summary>
    public bool HitTest(Point point) => BranchNameAt(point) is not null || DataUnknownAt(Typed<RunHistoryMapLink>(Links), point) is not null;

    /// <summary>Where each branch name is drawn: the origin of its text and of its hit area (Diagonal map).</summary>
    internal static IReadOnlyList<(RunHistoryMapBranch Branch, Point Origin)> BranchNameOrigins(
        IEnumerable<RunHistoryMapBranch> branches, IReadOnlyDictionary<int, Point> starts, double fontSize)
    {
        // Branches are visited left to right by start X. Those without a start sort last and are
        // then skipped.
        var origins = new List<(RunHistoryMapBranch, Point)>();
        var lanes = new HashSet<int>();

        foreach (var branch in branches.OrderBy(b => starts.TryGetValue(b.Key, out var start) ? start.X : double.MaxValue))
        {
            if (!starts.TryGetValue(branch.Key, out var start))
            {
                continue;
            }

            // The first branch met in each lane is named at the left edge (x 4). Later branches of
            // that lane are named 8 px right of their start. With an 11 px font, a later branch
            // starting at (120, 300) is named at (128, 275).
            var x = lanes.Add(branch.Lane) ? 4 : start.X + 8;

            origins.Add((branch, new Point(x, start.Y - fontSize - 14)));
        }

        return origins;
    }

    private static void DrawText(DrawingContext context, string value, IBrush brush, double fontSize, Point origin, bool alignRight)
    {
        var text = new FormattedText(value, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            Typeface.Default, fontSize, brush);

        // Right alignment moves the text left by its measured width, so the origin marks where the
        // text ends.
        context.DrawText(text, alignRight ? new Point(origin.X - text.Width, origin.Y) : origin);
    }

    private IBrush BranchBrush(int colorIndex)
    {
        // Indices fold onto series 1 to 8: −3 gives 4 and 9 gives 2.
        return Resource("Brivirel.Chart.Series." + (Math.Abs(colorIndex) % 8 + 1).ToString(CultureInfo.InvariantCulture)) as IBrush
            ?? Brushes.Gray;
    }

    private object? Resource(string key)
    {
        // The lookup uses the control's current theme variant and gives null if the key is not
        // found.
        return this.TryFindResource(key, ActualThemeVariant, out var value) ? value : null;
    }

    /// <summary>
    /// This point also lies on the S-curve. A cubic at t = 0.5 with control points at the middle x,
    /// y1 and y2 evaluates to exactly this x and the mean y.
    /// </summary>
    private static Point Middle(RunHistoryMapLink link) => new((link.X1 + link.X2) / 2, (link.Y1 + link.Y2) / 2);

    private static double Distance(Point a, Point b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    /// <summary>
    /// A null source yields an empty sequence, and items of other types are skipped silently.
    /// </summary>
    private static IEnumerable<T> Typed<T>(IEnumerable? source) => source?.OfType<T>() ?? [];

    private void OnCollectionReplaced(AvaloniaPropertyChangedEventArgs e)
    {
        // Unsubscribing the replaced collection stops its later edits from redrawing this control.
        if (e.OldValue is INotifyCollectionChanged old) old.CollectionChanged -= OnCollectionChanged;
        if (e.NewValue is INotifyCollectionChanged cur) cur.CollectionChanged += OnCollectionChanged;
    }

    /// <summary>
    /// A change inside a collection only redraws the control. Layout and measure are not
    /// invalidated.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => InvalidateVisual();
}

namespace Brivirel.ViewModels.Chart;

/// <summary>
/// Named colour palette for chart rendering. Holds the handful of *roles* a
/// chart uses (observed data, calculated curve, difference, background, axis,
/// grid) plus the analytical-series cycle, so any sink can restyle the same
/// chart.
/// </summary>
/// <remarks>
/// Colours are ARGB packed as <c>0xAARRGGBB</c> (matching <c>ColorArgbType</c>)
/// rather than as a drawing-colour type: this assembly references no rendering
/// library, and each sink converts at its own boundary. The palette is an
/// immutable value object - a "theme" is just another instance, so swapping
/// appearance is a rebind, never a mutation.
/// </remarks>
public sealed record ChartPalette
{
    /// <summary>Colour used for the default (un-analysed) data.</summary>
    public uint Observed { get; init; }
    /// <summary>Colour used for calculated curves.</summary>
    public uint Calculated { get; }
    /// <summary>Colour used for difference traces.</summary>
    public uint Difference { get; }
    /// <summary>Chart background colour.</summary>
    public uint Background { get; }
    /// <summary>Axis line and tick colour.</summary>
    public uint Axis { get; }
    /// <summary>Grid and interaction-guide colour.</summary>
    public uint Grid { get; }
    /// <summary>Colour cycle assigned to analytical series overlays.</summary>
    public IReadOnlyList<uint> Series { get; }
    /// <summary>Colour of axis caption and tick labels.</summary>
    public uint AxisText { get; init; } = 0xFF808080u;

    /// <summary>
    /// Parameter names match the property names so named arguments read like a record's positional
    /// syntax; AxisText is left out and keeps its 0xFF808080 default unless set with an init.
    /// </summary>
    public ChartPalette(uint Observed, uint Calculated, uint Difference, uint Background, uint Axis, uint Grid, IReadOnlyList<uint> Series)
    {
        this.Observed = Observed;
        this.Calculated = Calculated;
        this.Difference = Difference;
        this.Background = Background;
        this.Axis = Axis;
        this.Grid = Grid;
        // Series is stored as given, not copied, so a caller holding a mutable list can still
        // change the colours after construction.
        this.Series = Series;
    }

    /// <summary>The palette in force when none has been customised.</summary>
    public static ChartPalette Default { get; } =
        new(Observed: 0xFF_64_64_64,
            Calculated: 0xFF_6A_1B_9A,
            Difference: 0xFF_2E_7D_32,
            Background: 0xFF_8D_6E_63,
            Axis: 0xFF_9E_9E_9E,
            Grid: 0xFF_E0_E0_E0,
            Series:
            [
                0xFF_19_76_D2,
                0xFF_2E_7D_32,
                0xFF_E5_39_35,
                0xFF_FF_6F_00,
                0xFF_D8_1B_60,
                0xFF_00_89_7B,
                0xFF_FF_A0_00,
                0xFF_90_A4_AE,
            ]);

    /// <summary>Returns the colour for the <paramref name="index"/>-th series,
    /// cycling through <see cref="Series"/>.</summary>
    public uint SeriesAt(int index)
    {
        // An empty cycle would make the modulo below divide by zero, so an empty Series falls back
        // to the Default cycle.
        if (Series.Count == 0)
        {
            // The double modulo wraps negative indexes too: with 8 colours, -1 % 8 is -1, then (-1
            // + 8) % 8 gives 7, the last colour.
            return Default.Series[((index % Default.Series.Count) + Default.Series.Count) % Default.Series.Count];
        }

        // Same wrap as above: index 10 over 8 colours gives 2, and index -9 gives 7.
        return Series[((index % Series.Count) + Series.Count) % Series.Count];
    }
}

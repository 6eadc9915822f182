/*
 * Checks two view helpers: the tab-separated text built when a results table is copied, and the
 * converter between colour-picker colours and the view model's byte arrays.
 */
using System.Globalization;
using Avalonia.Media;
using Brivirel.Converters;
using Brivirel.CustomControls;

namespace Brivirel.Tests.Views;

/// <summary>Rules the views rest on: copying a results table, the settings' colour pickers.</summary>
public sealed class ViewRulesTests
{
    [Fact]
    public void A_copied_table_pastes_as_one_row_per_line_and_one_cell_per_tab()
    {
        // A tab or line break inside a cell would split the grid on paste. Each one becomes a
        // single space, and rows are joined with Environment.NewLine.
        string text = TabSeparatedTable.Build(["h", "k"], [["1", "a\tb"], ["2", "two\r\nlines"]]);

        Assert.Equal(string.Join(Environment.NewLine, "h\tk", "1\ta b", "2\ttwo lines"), text);
    }

    [Fact]
    public void A_picked_colour_goes_back_to_the_view_model_as_argb_bytes()
    {
        var converter = new ColorAvaloniaArrayByteConverter();
        // The bytes are in alpha, red, green, blue order.
        byte[] accent = [0xFF, 0x46, 0x82, 0xB4];

        var color = (Color)converter.Convert(accent, typeof(Color), null, CultureInfo.InvariantCulture)!;
        Assert.Equal(Color.FromArgb(0xFF, 0x46, 0x82, 0xB4), color);
        // A three-byte array is read as red, green and blue with full alpha, so 255,0,0 gives
        // opaque red.
        Assert.Equal(Colors.Red, converter.Convert(new byte[] { 255, 0, 0 }, typeof(Color), null, CultureInfo.InvariantCulture));
        // ConvertBack always gives the four-byte ARGB form, matching the original array.
        Assert.Equal(accent, converter.ConvertBack(color, typeof(byte[]), null, CultureInfo.InvariantCulture));
    }
}

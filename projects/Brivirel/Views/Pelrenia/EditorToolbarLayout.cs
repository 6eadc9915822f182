/*
 * Picks a toolbar mode from the available width and maps a mode to a style class. A width at or
 * above wideWidth gives Wide, at or above compactWidth gives Compact, and anything smaller gives
 * Narrow. A NaN or non-positive width gives Compact, and ClassOf returns null for Compact.
 */
namespace Brivirel.Views.Pelrenia;

internal static class EditorToolbarLayout
{
    public static string ClassOf(EditorToolbarMode mode)
    {
        return mode switch
        {
            EditorToolbarMode.Wide => "wide",
            EditorToolbarMode.Narrow => "narrow",
            _ => null
        };
    }

    public static EditorToolbarMode Choose(double available, double wideWidth, double compactWidth)
    {
        if (double.IsNaN(available) || available <= 0)
        {
            return EditorToolbarMode.Compact;
        }

        if (available >= wideWidth)
        {
            return EditorToolbarMode.Wide;
        }

        if (available >= compactWidth)
        {
            return EditorToolbarMode.Compact;
        }

        return EditorToolbarMode.Narrow;
    }
}

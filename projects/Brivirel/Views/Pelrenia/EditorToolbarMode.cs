/*
 * Lists three toolbar layout modes: wide, compact and narrow.
 */
namespace Brivirel.Views.Pelrenia;

internal enum EditorToolbarMode
{
    Wide,
    Compact,
    Narrow
}

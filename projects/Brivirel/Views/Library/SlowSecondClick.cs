using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace Brivirel.Views.Library
{
    /// <summary>
    /// Windows-Explorer-style rename gesture for browse rows: a second
    /// left-click on the already-selected row — delayed past the double-click window
    /// so it never fires together with the open gesture — opens inline rename.
    /// </summary>
    internal static class SlowSecondClick
    {
        /// <summary>
        /// Both conditions must hold; a first click only selects the row, and a click that lands
        /// within the double-click window belongs to the open gesture.
        /// </summary>
        public static bool IsRename(bool wasSelected, TimeSpan sinceLastClick, TimeSpan doubleClickTime)
        {
            // The comparison is strict, so a gap exactly equal to the double-click time does not
            // start a rename.
            return wasSelected && sinceLastClick > doubleClickTime;
        }
    }
}

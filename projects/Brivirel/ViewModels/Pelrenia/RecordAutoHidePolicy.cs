namespace Brivirel.ViewModels.Pelrenia
{
    /// <summary>
    /// The rules that put the definition record away.
    /// Pure functions, so the rule can be tested without a view or a clock.
    /// </summary>
    internal static class RecordAutoHidePolicy
    {
        /// <summary>The record lost the focus.</summary>
        public static bool HideOnRecordFocusLost(bool recordFocused,
                                                 bool isAutoShow,
                                                 bool isPinned,
                                                 bool isShow,
                                                 bool heldByError)
        {
            // Focus still inside the record, a pin, a record the user opened, or an error holding
            // it each keep it shown.
            return !recordFocused && CanAutoHide(isAutoShow, isPinned, isShow) && !heldByError;
        }

        /// <summary>The editor got the input focus while a record is shown.</summary>
        public static bool HideOnEditorFocus(bool editorFocused,
                                             bool isAutoShow,
                                             bool isPinned,
                                             bool isShow,
                                             bool heldByError)
        {
            // Same as the focus lost rule but triggered by the editor gaining focus; an error
            // still keeps the record open.
            return editorFocused && CanAutoHide(isAutoShow, isPinned, isShow) && !heldByError;
        }

        /// <summary>Typing in the editor puts the record away.</summary>
        public static bool HideOnEditorTyping(bool isAutoShow, bool isPinned, bool isShow)
        {
            // Typing ignores any error hold, so an automatically shown, unpinned record always
            // hides when typing.
            return CanAutoHide(isAutoShow, isPinned, isShow);
        }

        /// <summary>Automatic hiding only ever acts on a record that was opened automatically.</summary>
        private static bool CanAutoHide(bool isAutoShow, bool isPinned, bool isShow)
        {
            // A record must be shown, opened automatically and not pinned before any rule can hide
            // it.
            return isAutoShow && !isPinned && isShow;
        }
    }
}

/*
 * Declares a notification contract whose default overloads chain downward: the two-action form
 * drops its second action, the one-action form drops its action, and both end at the basic
 * three-argument method.
 */
using System;
using System.Threading;

namespace SolteLin
{
    public interface IGOSNotification
    {
        public void AddNotification(byte severity, string message, bool showBallon);

        public bool UIContextIsNull { get; }

        public void SetUIContext(SynchronizationContext uiContext);

        /// <summary>
        /// Optional extended overload with action button support.
        /// </summary>
        public void AddNotification(byte severity, string message, bool showBallon,
                                    string actionText, Action action)
                                    => AddNotification(severity, message, showBallon);

        /// <summary>
        /// Implementers that override only the one-action overload still receive calls made here,
        /// minus the second action.
        /// </summary>
        public void AddNotification(byte severity, string message, bool showBallon,
                            string actionText, Action action,
                            string secondActionText, Action secondAction)
                            => AddNotification(severity, message, showBallon, actionText, action);
    }
}

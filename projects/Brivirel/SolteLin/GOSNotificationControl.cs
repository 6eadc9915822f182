/*
 * Collects notifications from any thread into Items, shows them in a flyout list under a bell
 * button and can pop one up as a balloon. Add posts each item to the UI context given by
 * SetUIContext, or to the Avalonia UI thread when none is set. Show then inserts the item at the
 * top and, if asked, shows a balloon built by the same ItemView as the list. A single one-shot
 * timer hides the balloon after six seconds, and the close button of an item removes it from the
 * list and hides the balloon if it shows that item.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace SolteLin
{
    /// <summary>
    /// The notifier of the window: a button with the count of notifications that opens their list,
    /// each with its action buttons and a close button; a notification with showBallon also pops up
    /// beside the button for a few seconds. Severity 1 is success, 2 warning, 3 error, others
    /// information. Notifications may come from any thread: they are posted to the UI context given,
    /// else to the UI thread.
    /// </summary>
    public class GOSNotificationControl : UserControl, IGOSNotification
    {
        private static readonly TimeSpan BalloonTime = TimeSpan.FromSeconds(6);

        /// <summary>
        /// The newest item is at index 0. Items must be changed on the UI thread.
        /// </summary>
        public ObservableCollection<NotificationItem> Items { get; } = new();

        /// <summary>
        /// When this is null, Add falls back to Dispatcher.UIThread.
        /// </summary>
        private SynchronizationContext? uiContext;
        private readonly TextBlock count = new() { VerticalAlignment = VerticalAlignment.Center };
        private readonly NotificationBalloonFlyout balloon = new() { Placement = PlacementMode.BottomEdgeAlignedRight };
        private readonly DispatcherTimer balloonTimer = new() { Interval = BalloonTime };

        public GOSNotificationControl()
        {
            Styles.Add(new DorbeViaControlTheme());

            var list = new ItemsControl { ItemsSource = Items, ItemTemplate = new FuncDataTemplate<NotificationItem>((item, _) => ItemView(item)) };
            var clear = new Button { Content = "Clear all", HorizontalAlignment = HorizontalAlignment.Right };
            // Clearing the list leaves a visible balloon in place until its timer fires.
            clear.Click += (_, _) => Items.Clear();
            // The dock is set before the panel fills, and the scroll viewer, being the last child,
            // takes the remaining space.
            DockPanel.SetDock(clear, Dock.Bottom);

            var button = new Button
            {
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 4,
                    Children = { new PathIcon { Data = Bell, Width = 14, Height = 14 }, count }
                },
                Flyout = new Flyout
                {
                    Placement = PlacementMode.BottomEdgeAlignedRight,
                    Content = new DockPanel
                    {
                        Width = 360,
                        MaxHeight = 480,
                        Children = { clear, new ScrollViewer { Content = list } }
                    }
                }
            };
            button.Classes.Add("notifier");
            ToolTip.SetTip(button, "Notifications");
            Content = button;

            // The count is blank when no notifications remain.
            Items.CollectionChanged += (_, _) => count.Text = Items.Count > 0 ? Items.Count.ToString() : string.Empty;
            // The timer stops on its first tick, so it hides the balloon once per Start.
            balloonTimer.Tick += (_, _) =>
            {
                balloonTimer.Stop();
                balloon.Hide();
            };
        }

        public bool UIContextIsNull => uiContext is null;

        public void SetUIContext(SynchronizationContext uiContext) => this.uiContext = uiContext;

        public void AddNotification(byte severity, string message, bool showBallon)
            => Add(new NotificationItem(severity, message, showBallon));

        public void AddNotification(byte severity, string message, bool showBallon, string actionText, Action action)
            => Add(new NotificationItem(severity, message, showBallon, actionText, action));

        public void AddNotification(byte severity, string message, bool showBallon, string actionText, Action action, string secondActionText, Action secondAction)
            => Add(new NotificationItem(severity, message, showBallon, actionText, action, secondActionText, secondAction));

        private void Add(NotificationItem item)
        {
            // Post is asynchronous, so AddNotification returns before the item is in Items.
            if (uiContext is not null)
                uiContext.Post(_ => Show(item), null);
            else
                Dispatcher.UIThread.Post(() => Show(item));
        }

        /// <summary>The newest notification goes first; a balloon needs the control on screen.</summary>
        private void Show(NotificationItem item)
        {
            Items.Insert(0, item);
            // Without a top level the control is not on screen, so the item is listed but no
            // balloon appears.
            if (!item.ShowBallon || TopLevel.GetTopLevel(this) is null)
                return;

            // The balloon gets its own view of the item, separate from the one in the list.
            balloon.Content = ItemView(item);
            balloon.ShowAt(this);
            // Stop then Start restarts the countdown, so each new balloon gets the full six
            // seconds.
            balloonTimer.Stop();
            balloonTimer.Start();
        }

        private Control ItemView(NotificationItem item)
        {
            var text = new SelectableTextBlock { Text = item.Message, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
            var close = new Button { Content = "✕", VerticalAlignment = VerticalAlignment.Top };
            close.Classes.Add("subtle");
            ToolTip.SetTip(close, "Remove this notification");
            close.Click += (_, _) =>
            {
                Items.Remove(item);
                // The balloon is hidden only when the view it shows carries this item as its
                // DataContext, the one set on the Border below.
                if (balloon.Content is Control { DataContext: var shown } && ReferenceEquals(shown, item))
                    balloon.Hide();
            };
            Grid.SetColumn(close, 1);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4, Margin = new Thickness(0, 4, 0, 0) };
            if (item.HasAction)
                actions.Children.Add(new Button { Content = item.ActionText, Command = item.ActionCommand });
            if (item.HasSecondAction)
                actions.Children.Add(new Button { Content = item.SecondActionText, Command = item.SecondActionCommand });
            // An empty action row is hidden so its top margin adds no space.
            actions.IsVisible = actions.Children.Count > 0;
            Grid.SetRow(actions, 1);

            var border = new Border
            {
                DataContext = item,
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    RowDefinitions = new RowDefinitions("Auto,Auto"),
                    Children = { text, close, actions }
                }
            };
            border.Classes.Add("notification");
            // The class name selects the style; unknown values such as 0 or 4 get "information".
            border.Classes.Add(item.Severity switch { 1 => "success", 2 => "warning", 3 => "error", _ => "information" });
            return border;
        }

        private static readonly Geometry Bell = Geometry.Parse(
            "M12 2C8.7 2 6 4.7 6 8v5l-2 3v1h16v-1l-2-3V8c0-3.3-2.7-6-6-6zm0 20c1.1 0 2-.9 2-2h-4c0 1.1.9 2 2 2z");
    }
}

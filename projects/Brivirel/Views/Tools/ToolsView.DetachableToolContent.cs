using System;
using Avalonia;
using Avalonia.Controls;
using System.ComponentModel;
using Brivirel.ViewModels.Base;

namespace Brivirel.Views.Tools
{
    /// <summary>
    /// Moves one tool's content back and forth between the dockable
    /// panel and its own floating window, driven by the tool's detached state.
    /// </summary>
    public sealed class DetachableToolContent
    {
        private readonly Avalonia.Controls.Control view;
        private readonly Decorator panelHost;
        private readonly Avalonia.Controls.Control content;
        private readonly string title;
        private readonly System.Action? changed;
        private DetachToWindowViewModel? state;
        private object? tool;
        private ToolContentWindowHost? window;

        public DetachableToolContent(
            Avalonia.Controls.Control view,
            Decorator panelHost,
            Avalonia.Controls.Control content,
            string title,
            System.Action? changed = null)
        {
            ArgumentNullException.ThrowIfNull(view);
            ArgumentNullException.ThrowIfNull(panelHost);
            ArgumentNullException.ThrowIfNull(content);
            ArgumentNullException.ThrowIfNull(title);

            this.view = view;
            this.panelHost = panelHost;
            this.content = content;
            this.title = title;
            this.changed = changed;
        }

        public bool IsDetached => state?.IsDetached == true;
        public ToolContentWindowHost? Window => window;

        /// <summary>Attaches one tool instance and its detach state to the host panel and its window.</summary>
        public void Bind(DetachToWindowViewModel? newState, object? newTool)
        {
            // Unhook the previous state first, so a rebind never leaves two states driving the
            // same content.
            if (state is not null)
            {
                state.PropertyChanged -= OnStatePropertyChanged;
                // Another tool's state takes the panel, so the content comes back from the old
                // tool's window. Without a new state the window keeps it open, and a view bound to
                // that state later takes the window over.
                if (newTool is not null && newState is not null && newState != state)
                {
                    PlaceOnPanel();
                }
            }

            // A state without a tool, or a tool without a state, counts as unbound. Both fields
            // are cleared together and the window is dropped.
            state = newTool is null ? null : newState;
            tool = state is null ? null : newTool;
            if (state is null || tool is null)
            {
                window = null;
                return;
            }

            // The owner window is resolved lazily, because the view may not be in a visual tree
            // yet when Bind runs.
            window = ToolContentWindowHost.Attach(state, tool, title, () => TopLevel.GetTopLevel(view) as Avalonia.Controls.Window);
            state.PropertyChanged += OnStatePropertyChanged;
            // Deferred to the UI dispatcher so a tool that is already detached moves only after
            // the view has had a chance to join its top level.
            Avalonia.Threading.Dispatcher.UIThread.Post(TakeOverWindow);
        }

        /// <summary>Moves the content to its window when the tool is already detached.</summary>
        public void TakeOverWindow()
        {
            if (IsDetached)
            {
                MoveToWindow();
            }
        }

        private void OnStatePropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DetachToWindowViewModel.IsDetached))
            {
                return;
            }

            if (IsDetached)
            {
                MoveToWindow();
            }
            else
            {
                PlaceOnPanel();
                changed?.Invoke();
            }
        }

        private void MoveToWindow()
        {
            // The content moves only while it sits in the panel and the view has a top level. A
            // repeated or early call does nothing.
            if (tool is null || window is null || content.Parent != panelHost || TopLevel.GetTopLevel(view) is null)
            {
                return;
            }

            // Recorded before the move, so the old tree can be laid out again once the content has
            // left it.
            var previousTopLevel = TopLevel.GetTopLevel(content);
            // The content carries the tool as its DataContext inside the window. PlaceOnPanel
            // clears it again to fall back on the inherited one.
            content.DataContext = tool;
            // The panel must release the content first, since a control can have only one parent.
            panelHost.Child = null;
            window.Show(content);
            changed?.Invoke();

            // Settle the layout of both trees after the move.
            SettleAfterMove(previousTopLevel);
        }

        private void SettleAfterMove(TopLevel? origin)
        {
            var target = TopLevel.GetTopLevel(content);
            // When the move left the content in the same top level, or in none, there is nothing
            // to re-lay out.
            if (target is null || ReferenceEquals(target, origin))
            {
                return;
            }

            target.UpdateLayout();
            origin?.UpdateLayout();
        }

        private void PlaceOnPanel()
        {
            // The window is closed only while it still shows this content.
            if (window is not null && window.Content == content)
            {
                window.Close();
            }

            // The content is put back only when both the panel and the content are free, so it
            // never displaces another child.
            if (panelHost.Child is null && content.Parent is null)
            {
                panelHost.Child = content;
            }

            content.ClearValue(StyledElement.DataContextProperty);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using FluentAvalonia.UI.Controls;
using Brivirel.ViewModels.Chart;

namespace Brivirel.CustomControls;

/// <summary>
/// Adapts the shared chart export commands to menus: FluentAvalonia items or native
/// Avalonia menu items, each with a tooltip and an automation name. Two host styles:
/// appended to an existing flyout's items, or a context flyout built wholesale — both
/// refresh their enabled states when the flyout opens.
/// </summary>
public static class ChartExportMenuItems
{
    /// <summary>Tag marking the items this class adds, so <see cref="AppendTo(FAMenuFlyout,ChartExportCommands)"/> removes a previous batch but keeps the receiver's own items.</summary>
    public const string ItemTag = "chart-export";

    /// <summary>The batch for one export model's commands.</summary>
    public static IReadOnlyList<FAMenuFlyoutItem> Create(ChartExportViewModel export)
    {
        return Create(ChartExportCommands.From(export));
    }

    /// <summary>One FluentAvalonia item per command, in the commands' order, without
    /// labels or separators.</summary>
    public static IReadOnlyList<FAMenuFlyoutItem> Create(ChartExportCommands commands)
    {
        ArgumentNullException.ThrowIfNull(commands);
        var items = new List<FAMenuFlyoutItem>();
        items.AddRange(commands.Items().Select(Item));
        // Returned as a fresh array so callers cannot add to the built batch.
        return [.. items];
    }

    /// <summary>Native-menu projection of the same batch: Avalonia MenuItems in the same
    /// order, for hosts whose popup is a plain MenuFlyout, where FA items cannot live.</summary>
    public static IReadOnlyList<MenuItem> CreateMenuItems(ChartExportCommands commands)
    {
        ArgumentNullException.ThrowIfNull(commands);
        var items = new List<MenuItem>();
        items.AddRange(commands.Items().Select(MenuItemOf));
        return [.. items];
    }

    /// <summary>Appends the batch to an existing FA menu-flyout's items. Idempotent: a
    /// previous batch (see <see cref="ItemTag"/>) is removed first, so a receiver can
    /// simply append again.</summary>
    public static void AppendTo(FAMenuFlyout flyout, ChartExportViewModel export)
    {
        AppendTo(flyout, ChartExportCommands.From(export));
    }

    /// <summary>The injected-commands <see cref="AppendTo(FAMenuFlyout,ChartExportViewModel)"/>
    /// overload, for receivers without an export model of their own.</summary>
    public static void AppendTo(FAMenuFlyout flyout, ChartExportCommands commands)
    {
        ArgumentNullException.ThrowIfNull(flyout);
        // The matches are copied to a list first so removing them does not change the collection
        // while it is being enumerated.
        foreach (var previous in flyout.Items.Cast<object?>().Where(IsExportItem).ToList())
        {
            flyout.Items.Remove(previous);
        }

        // The separator carries the tag as well, so the next append removes it along with the
        // items.
        flyout.Items.Add(new FAMenuFlyoutSeparator { Tag = ItemTag });
        foreach (var item in Create(commands))
        {
            flyout.Items.Add(item);
        }

        // Attached once per flyout however often this append runs, so repeated appends add no
        // extra handlers.
        RefreshOnOpening(flyout, () => flyout.Items.Cast<object?>());
    }

    /// <summary>Plain-Avalonia overload for receivers whose popup is
    /// <see cref="MenuFlyout"/>, using the items of <see cref="CreateMenuItems"/>.</summary>
    public static void AppendTo(MenuFlyout flyout, ChartExportCommands commands)
    {
        ArgumentNullException.ThrowIfNull(flyout);
        foreach (var previous in flyout.Items.Cast<object?>().Where(IsExportItem).ToList())
        {
            flyout.Items.Remove(previous);
        }

        flyout.Items.Add(new Separator { Tag = ItemTag });
        foreach (var item in CreateMenuItems(commands))
        {
            flyout.Items.Add(item);
        }

        RefreshOnOpening(flyout, () => flyout.Items.Cast<object?>());
    }

    /// <summary>A standalone context flyout for a receiver with no existing flyout to
    /// append to.
    /// <para>
    /// Optional second chart: <paramref name="second"/>'s batch lands in a nested
    /// <see cref="FAMenuFlyoutSubItem"/> under a separator, titled
    /// <paramref name="secondTitle"/>. <paramref name="showSecond"/> decides on each
    /// opening whether that part is visible.</para>
    /// </summary>
    public static FAMenuFlyout CreateFlyout(
        ChartExportViewModel export,
        ChartExportViewModel? second = null,
        string? secondTitle = null,
        Func<bool>? showSecond = null)
    {
        var flyout = CreateFlyout(ChartExportCommands.From(export));
        if (second is null)
        {
            return flyout;
        }

        var separator = new FAMenuFlyoutSeparator();
        // When no title is given, the submenu is labelled "Second chart".
        var sub = new FAMenuFlyoutSubItem { Text = secondTitle ?? "Second chart" };
        foreach (var item in Create(second))
        {
            sub.Items.Add(item);
        }

        flyout.Items.Add(separator);
        flyout.Items.Add(sub);
        flyout.Opening += (_, _) =>
        {
            // Without a predicate, the second chart's part is always shown.
            var show = showSecond?.Invoke() ?? true;
            separator.IsVisible = show;
            sub.IsVisible = show;
            foreach (var child in sub.Items.Cast<object?>())
            {
                if (child is FAMenuFlyoutItem { Command: ChartExportCommand command })
                {
                    command.Refresh();
                }
            }
        };
        return flyout;
    }

    /// <summary>The injected-commands context flyout, refreshed on opening like the others.</summary>
    public static FAMenuFlyout CreateFlyout(ChartExportCommands commands)
    {
        var flyout = new FAMenuFlyout();
        Fill(flyout, commands);
        RefreshOnOpening(flyout, () => flyout.Items.Cast<object?>());
        return flyout;
    }

    /// <summary>Context flyout whose items rebuild from <paramref name="current"/> on each
    /// opening — for receivers that gain charts after the flyout first opens. Rebuilding
    /// per opening also re-reads the export models' current values.</summary>
    public static FAMenuFlyout CreateFlyout(Func<ChartExportCommands> current)
    {
        ArgumentNullException.ThrowIfNull(current);
        var flyout = new FAMenuFlyout();
        // This handler is registered before the refresh one, so the rebuilt items are the ones
        // refreshed on that opening.
        flyout.Opening += (_, _) => Fill(flyout, current());
        RefreshOnOpening(flyout, () => flyout.Items.Cast<object?>());
        return flyout;
    }

    private static void Fill(FAMenuFlyout flyout, ChartExportCommands commands)
    {
        flyout.Items.Clear();
        foreach (var item in Create(commands))
        {
            flyout.Items.Add(item);
        }
    }

    // Flyouts that already carry the refresh wiring (PopupFlyoutBase has no handler
    // enumeration, so the attachment is recorded here instead).
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<PopupFlyoutBase, object> RefreshAttached = [];

    // Refreshes the export commands of the flyout's items on each opening, so their
    // enabled states are current when the menu shows.
    private static void RefreshOnOpening(PopupFlyoutBase flyout, Func<IEnumerable<object?>> items)
    {
        // Records attachment per flyout weakly, so the table does not keep a closed flyout alive.
        if (RefreshAttached.TryGetValue(flyout, out _))
        {
            return;
        }

        RefreshAttached.Add(flyout, new object());
        flyout.Opening += (_, _) =>
        {
            foreach (var item in items())
            {
                // Both FluentAvalonia and native items are handled, because one refresh hook
                // serves both kinds of flyout.
                if (item is FAMenuFlyoutItem { Command: ChartExportCommand command })
                {
                    command.Refresh();
                }
                else if (item is MenuItem { Command: ChartExportCommand nativeCommand })
                {
                    nativeCommand.Refresh();
                }
            }
        };
    }

    /// <summary>True for an item or separator this class placed.</summary>
    private static bool IsExportItem(object? item)
    {
        // Either check catches tagged items; the second covers the native MenuItem and Separator.
        return item is FAMenuFlyoutItemBase { Tag: ItemTag }
            || item is Avalonia.Controls.Control { Tag: ItemTag };
    }

    private static FAMenuFlyoutItem Item(ChartExportItem export)
    {
        var item = new FAMenuFlyoutItem { Text = export.Text, Command = export.Command, Tag = ItemTag };
        Avalonia.Controls.ToolTip.SetTip(item, export.Tip);
        AutomationProperties.SetName(item, export.Text);
        return item;
    }

    private static MenuItem MenuItemOf(ChartExportItem export)
    {
        var item = new MenuItem { Header = export.Text, Command = export.Command, Tag = ItemTag };
        Avalonia.Controls.ToolTip.SetTip(item, export.Tip);
        AutomationProperties.SetName(item, export.Text);
        return item;
    }

}

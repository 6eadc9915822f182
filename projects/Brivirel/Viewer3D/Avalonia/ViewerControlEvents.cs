/*
 * Immutable event arguments carry viewer interaction data: the pick and pointer position for
 * hovers and clicks, key modifiers for clicks, and an item id, ray, position and cancel flag for
 * drags. Each value is set once in a constructor and is read-only afterward.
 */
using Avalonia;
using Avalonia.Input;
using System;
using System.Numerics;
using Viewer3D;

namespace Viewer3D.Avalonia;

public sealed class ItemHoveredEventArgs : EventArgs
{
    public ItemHoveredEventArgs(PickResult pick, Point position)
    {
        Pick = pick;
        Position = position;
    }

    public PickResult Pick { get; }
    public Point Position { get; }
}

public sealed class ItemClickedEventArgs : EventArgs
{
    public ItemClickedEventArgs(PickResult pick, Point position, KeyModifiers modifiers)
    {
        Pick = pick;
        Position = position;
        Modifiers = modifiers;
    }

    /// <summary>
    /// Chains to the full constructor with KeyModifiers.None, so handlers see this click as one
    /// made with no keys held.
    /// </summary>
    public ItemClickedEventArgs(PickResult pick, Point position)
        : this(pick, position, KeyModifiers.None)
    {
    }

    public PickResult Pick { get; }
    public Point Position { get; }
    public KeyModifiers Modifiers { get; }
}

public sealed class ItemDragEventArgs : EventArgs
{
    public ItemDragEventArgs(int itemId, Ray ray, Point position, bool canceled)
    {
        ItemId = itemId;
        Ray = ray;
        Position = position;
        Canceled = canceled;
    }

    /// <summary>
    /// Drags identify the item by a plain id rather than by a PickResult as hovers and clicks do.
    /// </summary>
    public int ItemId { get; }
    public Ray Ray { get; }
    public Point Position { get; }
    public bool Canceled { get; }
}

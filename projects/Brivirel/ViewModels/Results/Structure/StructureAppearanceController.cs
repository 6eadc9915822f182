using System;
using System.Collections.Generic;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// The interactive half of <see cref="CrystalAppearance"/>: a current value with an undo
/// history, and the <see cref="Changed"/> notification the view listens on. Holds no rendering
/// types and no view-model knowledge, so the whole edit-and-undo behaviour is testable without
/// a window.
///
/// Two halves, for two jobs:
/// <list type="bullet">
///   <item><description><see cref="Apply"/> is the interactive edit — one undoable step per
///   call, with same-key coalescing so a run of edits rewrites one step rather than stacking
///   them.</description></item>
///   <item><description><see cref="Reset"/> is a replacement — the document's own appearance
///   arriving: history cleared, nothing notified, since the caller is already reapplying the
///   value.</description></item>
/// </list>
/// </summary>
public sealed class StructureAppearanceController
    {
    public CrystalAppearance Current { get; private set; } = CrystalAppearance.Default;

    /// <summary>
    /// This is a linked list, not a stack, so the oldest step can be dropped from the front once
    /// the limit is passed.
    /// </summary>
    readonly LinkedList<(CrystalAppearance Before, string? Key)> undo = new();
    readonly Stack<CrystalAppearance> redo = new();

    /// <summary>True while <see cref="Apply"/> has history to step back over.</summary>
    public bool CanUndo => undo.Count > 0;

    /// <summary>True while a stepped-back edit can be replayed.</summary>
    public bool CanRedo => redo.Count > 0;

    /// <summary>
    /// Fired after an edit that changed the value and after undo/redo steps — never after
    /// <see cref="Reset"/>, whose caller is already reapplying.
    /// </summary>
    public Action? Changed { get; set; }

    /// <summary>
    /// An optional rule applied to every value that <see cref="Apply"/> or <see cref="Reset"/>
    /// would set.
    /// </summary>
    public Func<CrystalAppearance, CrystalAppearance>? Constraint { get; set; }

    CrystalAppearance Constrained(CrystalAppearance appearance) =>
        Constraint is { } constraint ? constraint(appearance) : appearance;

    /// <summary>
    /// One interactive edit from <see cref="Current"/>; the constrained result wins over the
    /// request. A <paramref name="coalesceKey"/> keeps a named run of edits as one undo step —
    /// a colour component's own drag.
    /// </summary>
    public void Apply(Func<CrystalAppearance, CrystalAppearance> edit, string? coalesceKey = null)
        {
        ArgumentNullException.ThrowIfNull(edit);
        // Equality is checked after the constraint, so an edit that the constraint undoes is a
        // no-op: no history entry and no notification.
        var next = Constrained(edit(Current));
        if (next == Current)
            {
            return;
            }

        // Coalescing applies only when the newest undo step has the same key and nothing is
        // waiting to redo. The step keeps its original Before, so one undo reverts the whole run.
        if (!(coalesceKey is not null && undo.Last is { } last && last.Value.Key == coalesceKey && redo.Count == 0))
            {
            undo.AddLast((Current, coalesceKey));
            // History holds at most 100 steps; the 101st push discards the oldest.
            if (undo.Count > 100)
                {
                undo.RemoveFirst();
                }
            }
        // Any real edit invalidates the redo branch.
        redo.Clear();

        Current = next;
        Changed?.Invoke();
        }

    public void Undo()
        {
        if (undo.Last is not { } entry)
            {
            return;
            }
        undo.RemoveLast();
        redo.Push(Current);
        Current = entry.Value.Before;
        Changed?.Invoke();
        }

    public void Redo()
        {
        if (redo.Count == 0)
            {
            return;
            }
        // A redo step has no key, so a later keyed edit starts a fresh step instead of merging
        // into the replayed one.
        undo.AddLast((Current, null));
        Current = redo.Pop();
        Changed?.Invoke();
        }

    /// <summary>
    /// Replaces the value wholesale — a file load — discarding the history: the loaded
    /// document's appearance is the new baseline. Nothing is notified.
    /// </summary>
    public void Reset(CrystalAppearance appearance)
        {
        ArgumentNullException.ThrowIfNull(appearance);
        undo.Clear();
        redo.Clear();
        // The history is cleared before the value is set, so the loaded appearance cannot be
        // undone back to the previous document's value.
        Current = Constrained(appearance);
        }
    }

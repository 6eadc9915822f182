namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Phase of one drag sequence (S009 §6.2). A step within the sequence, not a mode of the
/// page: starting a drag turns no persistent mode on, so the page can never leave the drag
/// stuck — a sequence ends on release or cancel, and every phase ends the previous one.
/// </summary>
public enum CrystalDragPhase
{
    /// <summary>The pointer went down on a dragged piece.</summary>
    Start,

    /// <summary>The pointer moved while the sequence is active.</summary>
    Move,

    /// <summary>The pointer went up — the sequence ends here.</summary>
    End,

    /// <summary>The canvas lost control (R145) — the sequence is abandoned.</summary>
    Cancel,
}

using System.Reactive;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// The per-bond drawing oracle surface as a view model wants it (S009 §4.2, §4.4):
/// removed rows for the canvas and the rows the picker highlights. Pure
/// contract — the branches-history page's oracle implements it, the lists and panel hosts
/// talk to it, neither has to know about workspaces or records.
/// </summary>
/// <remarks>
/// <para>
/// <b>Held in their order — the S009 R133 step.</b> Restoring bonds, removal and the
/// computation are each one step of the order; none tracks another, and no "go back"
/// exists. The holders are per-item lists whence a restored entry returns in its set
/// order (<c>AutomaticBondHolder.RestoreBonds</c>), so the registers mark and return
/// arbitrary element rows while the row order is preserved.
/// </para>
/// <para>
/// <b>The only channel between bonds and the models is this oracle (S006 §11).</b> The
/// removal is live truth in the holders — one source, the list edits and the canvas shows
/// the same. The saved copy is the plan: a view whose record is not the live one (a
/// branches page backed by an occurrence, a replayed run) opens it on its plan only, then
/// runs the data once — "nothing done" after opening a record is empty marks followed by
/// one computation; a plan carrying no marks computes unchanged and discards its marks.
/// </para>
/// </remarks>
public interface IBondDrawingTarget
{
    /// <summary>
    /// Rows of the data's live <c>BondList</c> the user removed since the engine took the data
    /// (S009 §4.4) — the holders' live truth, answered fresh at read.
    /// </summary>
    IReadOnlySet<int> RemovedBondRows { get; }

    /// <summary>
    /// A holder answered a bond-drawing request by publishing a new set of bonds (a new
    /// <c>BondList</c>) — the shape of the data's <c>BondList</c> changed since the last request,
    /// so now that the calculation is finished the canvas can be shown as it is on it.
    /// </summary>
    IObservable<Unit> BondDrawingChanged { get; }

    /// <summary>
    /// Emits the rows last handed to <see cref="SelectBondRows"/>, so the canvas can mark them.
    /// </summary>
    IObservable<IReadOnlyList<int>> SelectedBondRows { get; }

    /// <summary>
    /// Rows to remove from the bonds drawn on the crystal (S009 R122) — a model holder's
    /// per-item <c>RemoveBonds</c> is the live surface; union and uniqueness when the bond
    /// repeats across items come from its per-item store (R130). Increment per row, so it
    /// coexists with report cuts (S008 §9.3), which grow their own increment slot.
    /// </summary>
    void RemoveBondRows(IReadOnlyCollection<int> rows);

    /// <summary>
    /// Rows of the live <c>BondList</c> restored since the engine took the data (S009 R122,
    /// S006 §11.3) — a model holder's per-item <c>RestoreBonds</c> is the live surface, and a
    /// bond shown on every image fans into one restore per item (R130): the click arrives once
    /// per bond, and the bond is restored wherever it lies (R133) — one step of the order;
    /// nothing holds back.
    /// </summary>
    void RestoreBondRows(IReadOnlyCollection<int> rows);

    /// <summary>
    /// The rows the last picking touched (S009 R86); they come back out through
    /// <see cref="SelectedBondRows"/>.
    /// </summary>
    void SelectBondRows(IReadOnlyCollection<int> rows);
}

using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// The pointer half of the scene the view model writes over the renderer's own orbit and
/// zoom: what a pick means, and carrying a dragged piece between press and release (S009
/// §6). Grab and drop — pointer down on a dragged piece, move, up — not rubber-band
/// selection; the crystal engine renders, does not select. The hit context is the same
/// one the left-click picking reads, so it arrives with the call instead of hanging off
/// the view model like every other context does — the canvas owns its context (S009 R141,
/// R145).
/// </summary>
public interface ICrystalSceneInteraction
{
    /// <summary>Left-click fan (S009 §4.4) — a handler reports whether it took the pick.</summary>
    bool TryHandleClick(CrystalItemInfo item);

    /// <summary>Whether the item under the pointer may be dragged at all (S009 §6.2).</summary>
    bool CanDrag(CrystalItemInfo item);

    /// <summary>
    /// One leg of a drag sequence. <paramref name="origin"/> and <paramref name="direction"/>
    /// are the ray through the pointer in crystal space, under the view's current rotation
    /// and zoom; each tool resolves it against its own carried piece (S009 §6.2).
    /// </summary>
    void Drag(CrystalItemInfo item, System.Numerics.Vector3 origin, System.Numerics.Vector3 direction,
        CrystalDragPhase phase);
}

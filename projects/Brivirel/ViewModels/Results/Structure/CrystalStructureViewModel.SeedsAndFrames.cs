using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Brivirel.ViewModels.Base;
using Pelrenia.Analysis;
using Pelrenia.Math;
using Pelrenia.Results;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
    /// <summary>
    /// Seeds an atom row over the default: own fields stand and the default fills
    /// the rest, except that an own "shown" flag yields to a default that hides.
    /// </summary>
    private static AtomStyle AtomSeed(AtomStyle defaults, AtomStyle own)
    {
        // Only an own "shown" flag over a hiding default is dropped, so the default's hiding wins;
        // an own "hidden" flag always stands.
        bool shown = own.Visible == true && defaults.Visible == false;
        var asserted = shown ? own with { Visible = null } : own;
        return asserted.Over(defaults);
    }

    private static BondStyle BondSeed(BondStyle defaults, BondStyle own) => own.Over(defaults);

    /// <summary>
    /// Polyhedron rows seeded like bond rows: own fields stand, the default only
    /// fills.
    /// </summary>
    private static PolyhedronStyle PolyhedronSeed(
        PolyhedronStyle defaults,
        PolyhedronStyle own) => own.Over(defaults);

    /// <summary>
    /// Writes every frame of the sequence as an image into the work's frames
    /// folder, away from the UI thread, and reports how many were saved.
    /// </summary>
    private async Task SaveFramesAsync()
    {
        string? folder = FramesFolder();
        if (folder == null)
        {
            Notify("The frames were not saved: there is no active work.", false);
            return;
        }

        // A renderer that reports zero or fewer frames is treated like one that could not be
        // built, so nothing is written for an empty sequence.
        if (Sequence == null
            || CreateFrameRenderer?.Invoke(1d) is not { } renderer
            || renderer.Item1 <= 0)
        {
            Notify("The frames were not saved: the frames could not be drawn.", false);
            return;
        }

        // The source is published in framesCancel so a stop request from elsewhere can reach the
        // loop while it runs.
        var cancel = new CancellationTokenSource();
        framesCancel = cancel;
        IsSavingFrames = true;
        int count = renderer.Item1;
        int done = 0;
        Func<string, byte[], Task> write = WriteImageFile;
        try
        {
            done = await Task.Run(async () =>
            {
                Directory.CreateDirectory(folder);
                int written = 0;
                // Cancellation is checked before drawing and again after, so a stop during a slow
                // draw writes no further file.
                for (int i = 0; i < count && !cancel.IsCancellationRequested; i++)
                {
                    byte[] bytes = renderer.Item2(i);
                    if (cancel.IsCancellationRequested)
                        break;
                    // Frame names take the total count, so the file names of one save share one
                    // scheme across all frames.
                    await write(Path.Combine(folder, SceneSequence.FrameFileName("frame", i, count)), bytes);
                    written++;
                }
                return written;
            });
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            Notify(
                "The frames were not saved: "
                + (ex is IOException ? "the folder could not be written" : "the folder is protected")
                + ". Choose another work, then save again.",
                false);
            return;
        }
        catch (Exception ex)
        {
            Notify("The frames were not saved: drawing a frame failed. Save the frames again; the frames already written stay in the folder.", false);
            SendException(ex, null, null, false);
            return;
        }
        finally
        {
            IsSavingFrames = false;
            framesCancel = null;
            cancel.Dispose();
        }

        // Fewer written than counted only happens after a stop request, since any failure has
        // already returned above.
        if (done < count)
            Notify(string.Create(CultureInfo.InvariantCulture,
                $"Saving the frames was stopped: {done} of {count} were saved in '{folder}'."), false);
        else
            Notify(string.Create(CultureInfo.InvariantCulture,
                $"The {count} frames were saved in '{folder}'."), true);
    }
}

/// <summary>
/// Converts a parsed ResultsCell into a CrystalStructure.
/// </summary>
public static class InscriptionStructureAdapter
{
    /// <summary>
    /// Fills a structure viewmodel from a parsed results cell and returns the
    /// built structure, or null when the cell carries none.
    /// </summary>
    public static CrystalStructure? Show(
        CrystalStructureViewModel vm,
        ResultsCell? cell)
    {
        // A null cell is allowed and clears the view, since every part passed on is then null.
        if (vm == null) throw new ArgumentNullException(nameof(vm));

        var input = ResultsStructureAdapter.FromCell(cell);
        vm.SetStructure(
            input?.Structure,
            input?.Describer,
            input?.Displacements,
            input?.Polyhedra,
            input?.BondCandidates,
            input?.Coordination);
        return input?.Structure;
    }

    /// <summary>
    /// Builds the crystal structure described by a results cell, or null when it
    /// carries none.
    /// </summary>
    public static CrystalStructure? ToStructure(ResultsCell? cell)
        => ResultsStructureAdapter.FromCell(cell)?.Structure;
}

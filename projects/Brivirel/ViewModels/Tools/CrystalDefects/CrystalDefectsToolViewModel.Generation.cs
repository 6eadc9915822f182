/*
 * Builds a crystal-defect animation in three phases: a UI-thread step that marks the view model
 * busy, a gated engine step that parses the structure text and runs the animator on the parsed
 * cell, and a closing UI-thread step that either restores the previous view or shows the outcome.
 * Each UI step first checks that the ticket still equals the shared generation counter and that
 * the tool is open, so a superseded or closed run changes no state. A small record supplies
 * display text for a metal choice.
 */
using Pelrenia.CIF;
using Pelrenia.Objects.Crystallography.Defects;
using Pelrenia.Results;

namespace Brivirel.ViewModels.Tools.CrystalDefects;

public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, Results.Structure.ICrystalSceneInteraction
{
   /// <summary>
   /// The snapshot becomes the shown request only if the closing step displays a non-null result.
   /// </summary>
   private async Task GenerateAsync(int ticket, CancellationToken token, GenerationRequest request, DefectAnimationKind mechanism, StartedRequest snapshot)
   {
      await ui.RunOnUIThreadAsync(() =>
      {
         if (ticket != Volatile.Read(ref generation) || isClosed)
         {
            return;
         }
         IsBuildingAnimation = true;
         AnimationBusyText = BuildingAnimationText;
      }).ConfigureAwait(false);
      global::Pelrenia.CIF.CellInscriptionResult? read = null;
      DefectAnimation? result = null;
      DefectAnimation? compared = null;
      string? failure = null;
      bool canceled = false;
      // Without a reader nothing runs, and the closing step shows this failure text through
      // ShowAnimationResult.
      if (reader is null)
      {
         failure = "The engine reader is not available.";
      }
      else
      {
         try
         {
            DefectAnimationRequest animationRequest = new(mechanism, request.Request)
            {
               Frames = request.Frames,
               // When comparing, the series share the cap, each half.
               MaxAtomFrames = request.ComparesWith is null ? MaxAtomFrames : MaxAtomFrames / 2,
               Case = request.Case,
               StackingFaultEnergy = request.StackingFaultEnergy,
               ShearModulus = request.ShearModulus,
               MaterialLattice = request.MaterialLattice,
               Jumps = request.Jumps,
               Seed = request.Seed,
               BoundaryAngleDegrees = request.BoundaryAngleDegrees,
               Dislocations = request.Dislocations,
               Stage = request.Stage,
               TwinLayers = request.TwinLayers,
               FreeSurfaces = true,
               PeierlsValleys = true
            };
            (bool Ran, (global::Pelrenia.CIF.CellInscriptionResult Read, DefectAnimation? Animation, DefectAnimation? Reference) Generated) run
                = await engineGate.RunAsync(() => ticket == Volatile.Read(ref generation) && !token.IsCancellationRequested, () =>
                {
                   // The first delegate passed to the gate is a staleness check; if it rejects the
                   // run, Ran comes back false.
                   global::Pelrenia.CIF.CellInscriptionResult reading = reader.Read(request.Text);
                   // A failed or null read returns the reading with no animations, so the display
                   // step can still report the parse outcome.
                   global::Pelrenia.Results.ResultsCell? cell = reading?.Success == true ? reading.Cell : null;
                   if (cell is null)
                   {
                      return (reading, null, null);
                   }
                   DefectAnimation? animation = animator.Generate(cell, animationRequest, token);
                   // The comparison reuses the same request with only Model replaced by the
                   // compared species, so both series share frames, seed and the halved atom cap.
                   DefectAnimation? reference = request.ComparesWith is { } species
                       ? animator.Generate(cell, animationRequest with { Model = species }, token)
                       : null;
                   return (reading, animation, reference);
                }).ConfigureAwait(false);
            if (run.Ran)
            {
               (read, result, compared) = run.Generated;
            }
            else
            {
               // A gate that declined to run is handled exactly like a cancellation.
               canceled = true;
            }
         }
         catch (OperationCanceledException) when (token.IsCancellationRequested)
         {
            // Only cancellation raised by this token counts here; any other
            // OperationCanceledException falls through to the general handler and is reported as a
            // failure.
            canceled = true;
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
            failure = AnimationFailedText;
         }
      }
      DefectSceneOptions? options = null;
      (int ignored, DefectFrames? resolvedFrames, DefectFrames? resolvedReferenceFrames) composed
          = (0, null, null);
      // An animation that rendered no atoms at all is treated as a failed generation.
      if (compared is not { Frames: [{ Atoms.Count: > 0 }, .. ]})
      {
         // Dropping an empty comparison still lets the main animation be shown alone.
         compared = null;
      }
      if (!canceled && result is { Frames: [{ Atoms.Count: > 0 }, .. ] } animationResult)
      {
         // FrameOptions is read on the UI thread and passed in, so composition does not touch
         // view-model state.
         options = await ui.RunOnUIThreadAsync(() => FrameOptions).ConfigureAwait(false);
         try
         {
            composed = await ComposeFramesAsync(animationResult, compared, options, request.Request,
                  AlongGlidePlane(mechanism), false, token)
               .ConfigureAwait(false);
            // Composition returning no resolved frames is taken as cancellation rather than
            // failure.
            canceled = composed.resolvedFrames is null;
         }
         catch (Exception exception)
         {
            faults.OnNext(exception);
            failure = AnimationFailedText;
            // Clearing the result keeps the snapshot from being recorded as the shown request.
            result = null;
         }
      }
      await ui.RunOnUIThreadAsync(() =>
      {
         if (ticket != Volatile.Read(ref generation) || isClosed)
         {
            return;
         }
         IsBuildingAnimation = false;
         if (canceled)
         {
            frameOnNextBlock = false;
            // A canceled run shows nothing new and puts back the view of the last shown request.
            RestoreShownRequest();
         }
         else
         {
            ShowAnimationResult(read, result, compared, composed.resolvedFrames, composed.resolvedReferenceFrames, options,
                                request.Request, failure, AlongGlidePlane(mechanism));
            if (result is not null)
            {
               shownRequest = snapshot;
            }
         }
      }).ConfigureAwait(false);
   }
}

public sealed record FaultMetalChoice(string Key, string Name)
{
   /// <summary>
   /// Returning Name makes bound lists and combo boxes display the readable name instead of the
   /// record text.
   /// </summary>
   public override string ToString() => Name;
}

/*
 * Keeps the displayed state of the six pipeline steps (Pending, Running, Done, Stale) and their
 * status text. The steps form two lanes that can run independently: steps one to five, and
 * SearchMatch alone. A run goes BeginRun, then Begin and Complete per step, then EndRun, Stopped
 * or Failed. Abandon handles a single step that was started outside an active run. A per-step Slot
 * remembers the state before the step started, its start time and whether it completed in this
 * run, so an interrupted step returns to its earlier state. Completing a step turns later Done
 * steps Stale, and Begin, Complete and Abandon do nothing when called off the UI thread.
 */
using System;
using System.Collections.Generic;

namespace Brivirel.ViewModels.DiffractogramProcessing;

internal sealed class ProcessingStepTracker
{
    private readonly Func<bool> isOnUiThread;
    private readonly TimeProvider time;
    private readonly ProcessingStepViewModel[] steps;
    /// <summary>
    /// One slot per step, at index kind minus one, holding that step's run bookkeeping.
    /// </summary>
    private readonly Slot[] slots = new Slot[6];
    /// <summary>
    /// Index 0 is the lane of steps one to five and index 1 is SearchMatch; true while a lane-level
    /// run is in progress.
    /// </summary>
    private readonly bool[] laneActive = new bool[2];

    internal ProcessingStepTracker(
        TimeProvider time,
        IReadOnlyList<ProcessingStepViewModel> steps,
        Func<bool>? isOnUiThread = null)
    {
        ArgumentNullException.ThrowIfNull(time);
        ArgumentNullException.ThrowIfNull(steps);

        if (steps.Count != 6)
        {
            throw new ArgumentException($"Expected {6} steps.", nameof(steps));
        }

        this.time = time;
        // Without a thread check every call is treated as being on the UI thread.
        this.isOnUiThread = isOnUiThread ?? (() => true);
        this.steps = new ProcessingStepViewModel[6];
        for (int i = 0; i < 6; i++)
        {
            ProcessingStepViewModel s = steps[i]
                ?? throw new ArgumentNullException(nameof(steps));

            // Each step's Kind must equal its position plus one, which is what lets Index map a
            // kind straight to its array slot.
            if ((int)s.Kind != i + 1)
            {
                throw new ArgumentException("Steps must be in pipeline order.", nameof(steps));
            }

            this.steps[i] = s;
            slots[i] = new Slot();
        }
    }

    internal bool IsLaneActive(ProcessingStepKind kind) => laneActive[LaneIndex(kind)];

    internal void BeginRun(ProcessingStepKind target)
    {
        // Run marks for the whole lane are cleared first so that leftovers from an earlier run
        // cannot affect this one.
        foreach (int i in Lane(target))
        {
            slots[i].InRun = false;
            slots[i].CompletedInRun = false;
        }

        laneActive[LaneIndex(target)] = true;
        Begin(target);
    }

    internal void Begin(ProcessingStepKind kind)
    {
        if (!isOnUiThread())
        {
            return;
        }

        int index = Index(kind);
        Slot slot = slots[index];
        ProcessingStepViewModel step = steps[index];

        // A repeated Begin within the same run keeps the first Prior and Start, so elapsed time
        // counts from the first start, and a step already Running records Pending as its prior
        // state.
        if (!slot.InRun)
        {
            slot.InRun = true;
            slot.Prior = step.State == ProcessingStepState.Running ? ProcessingStepState.Pending : step.State;
            slot.Start = time.GetTimestamp();
        }

        step.State = ProcessingStepState.Running;
        step.IsRunning = true;
        step.StatusText = step.Title + ": running…";
    }

    internal void Complete(ProcessingStepKind kind)
    {
        if (!isOnUiThread())
        {
            return;
        }

        int index = Index(kind);
        Slot slot = slots[index];
        ProcessingStepViewModel step = steps[index];

        // A Complete with no Begin starts the step on the spot, so its reported time is close to
        // 0.0 s.
        if (!slot.InRun)
        {
            Begin(kind);
        }

        slot.CompletedInRun = true;
        step.State = ProcessingStepState.Done;
        step.IsRunning = false;
        step.StatusText = step.Title + ": done in " + Elapsed(slot);
        MarkLaterStale(index);

        // Inside an active lane the slot is kept until EndRun or Interrupt so CompletedInRun is
        // still available; outside one it is cleared at once.
        if (!laneActive[LaneIndex(kind)])
        {
            ResetSlot(slot);
        }
    }

    internal void Abandon(ProcessingStepKind kind, bool canceled)
    {
        // While the lane's run is active the lane-level Stopped or Failed handles the step, so
        // Abandon leaves it alone.
        if (!isOnUiThread() || laneActive[LaneIndex(kind)])
        {
            return;
        }

        int index = Index(kind);
        Slot slot = slots[index];
        ProcessingStepViewModel step = steps[index];

        if (!step.IsRunning)
        {
            return;
        }

        step.IsRunning = false;
        step.State = slot.Prior;
        step.StatusText = canceled ? step.Title + ": stopped" : step.Title + ": failed.";
        ResetSlot(slot);
    }

    internal void EndRun(ProcessingStepKind target)
    {
        foreach (int i in Lane(target))
        {
            // Any lane step still running when the run ends is completed, so it reads Done with
            // its elapsed time.
            if (steps[i].IsRunning)
            {
                Complete((ProcessingStepKind)(i + 1));
            }
        }

        ClearRunMarks(target);
    }

    internal void Stopped(ProcessingStepKind target) => Interrupt(target, "stopped");

    internal void Failed(ProcessingStepKind target, string reason) => Interrupt(target, "failed. " + reason);

    internal void ClearFrom(ProcessingStepKind from)
    {
        int from0 = Index(from);
        // From a step in lanes one to five, indices from that step up to 4 become Pending and
        // SearchMatch only turns Stale if it is Done; from SearchMatch only index 5 is reset. For
        // example, a kind valued 3 resets indices 2 to 4.
        int end = from == ProcessingStepKind.SearchMatch ? 6 : 5;
        for (int i = from0; i < end; i++)
        {
            SetPending(i);
        }

        if (from != ProcessingStepKind.SearchMatch)
        {
            MakeStale(5);
        }
    }

    internal void ResetAll()
    {
        for (int i = 0; i < 6; i++)
        {
            SetPending(i);
        }
    }

    internal void MarkLoaded(IReadOnlyList<bool> has)
    {
        ArgumentNullException.ThrowIfNull(has);
        if (has.Count != 6)
        {
            throw new ArgumentException($"Expected {6} flags.", nameof(has));
        }

        // Running steps are skipped; a step with no stored result becomes Pending, and a stored
        // result lifts only Pending to Done, leaving Stale untouched.
        for (int i = 0; i < 6; i++)
        {
            ProcessingStepViewModel step = steps[i];
            if (step.IsRunning)
            {
                continue;
            }

            if (!has[i])
            {
                SetPending(i);
            }
            else if (step.State == ProcessingStepState.Pending)
            {
                step.State = ProcessingStepState.Done;
                step.StatusText = null;
            }
        }
    }

    internal void MarkInstrumentChanged(bool backgroundReadsWavelength)
    {
        if (backgroundReadsWavelength)
        {
            // Background is included only when the caller says it depends on the wavelength; each
            // of the listed steps turns Stale only if it is currently Done and not running.
            MakeStale((int)ProcessingStepKind.Background - 1);
        }

        MakeStale((int)ProcessingStepKind.KAlpha2 - 1);
        MakeStale((int)ProcessingStepKind.ProfileFit - 1);
        MakeStale((int)ProcessingStepKind.SearchMatch - 1);
    }

    private void Interrupt(ProcessingStepKind target, string verb)
    {
        foreach (int i in Lane(target))
        {
            ProcessingStepViewModel step = steps[i];
            if (step.IsRunning)
            {
                Slot slot = slots[i];
                step.IsRunning = false;
                // A step that had already completed in this run and was started again falls back
                // to Done; any other running step returns to the state recorded when it began.
                step.State = slot.CompletedInRun ? ProcessingStepState.Done : slot.Prior;
                step.StatusText = step.Title + ": " + verb;
            }
        }

        ClearRunMarks(target);
    }

    private void ClearRunMarks(ProcessingStepKind target)
    {
        foreach (int i in Lane(target))
        {
            ResetSlot(slots[i]);
        }

        laneActive[LaneIndex(target)] = false;
    }

    private static void ResetSlot(Slot slot)
    {
        slot.InRun = false;
        slot.CompletedInRun = false;
    }

    private static int LaneIndex(ProcessingStepKind kind) => kind == ProcessingStepKind.SearchMatch ? 1 : 0;

    private void MarkLaterStale(int index)
    {
        for (int i = index + 1; i < 6; i++)
        {
            Slot slot = slots[i];
            if (slot.InRun)
            {
                // A later step that is part of this run but not yet finished has its remembered
                // Done turned to Stale, so an interrupt restores Stale rather than Done; steps not
                // in the run are marked directly.
                if (!slot.CompletedInRun && slot.Prior == ProcessingStepState.Done)
                {
                    slot.Prior = ProcessingStepState.Stale;
                }
            }
            else
            {
                MakeStale(i);
            }
        }
    }

    private void MakeStale(int i)
    {
        ProcessingStepViewModel step = steps[i];
        // Only Done steps that are not running change, so Pending steps stay Pending.
        if (step.State == ProcessingStepState.Done && !step.IsRunning)
        {
            step.State = ProcessingStepState.Stale;
        }
    }

    private void SetPending(int i)
    {
        ProcessingStepViewModel step = steps[i];
        // A running step is left alone so its Running display is not overwritten partway through.
        if (step.IsRunning)
        {
            return;
        }

        step.State = ProcessingStepState.Pending;
        step.StatusText = null;
    }

    private string Elapsed(Slot slot)
    {
        double seconds = time.GetElapsedTime(slot.Start).TotalSeconds;
        // One decimal place with invariant culture, so 3.14159 seconds shows as "3.1 s" whatever
        // the user's locale.
        return seconds.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " s";
    }

    private static int Index(ProcessingStepKind kind)
    {
        int index = (int)kind - 1;
        // Kinds whose numeric value falls outside 1 to 6 are rejected.
        if (index < 0 || index >= 6)
        {
            throw new ArgumentOutOfRangeException(nameof(kind));
        }

        return index;
    }

    /// <summary>
    /// SearchMatch forms its own lane at index 5; every other kind maps to indices 0 to 4.
    /// </summary>
    private static IEnumerable<int> Lane(ProcessingStepKind kind)
    {
        if (kind == ProcessingStepKind.SearchMatch)
        {
            yield return 5;
            yield break;
        }

        for (int i = 0; i < 5; i++)
        {
            yield return i;
        }
    }

    /// <summary>
    /// A class rather than a struct, so changes made through a local slot variable change the
    /// stored array element itself.
    /// </summary>
    private sealed class Slot
    {
        public ProcessingStepState Prior;
        public long Start;
        public bool InRun;
        public bool CompletedInRun;
    }
}

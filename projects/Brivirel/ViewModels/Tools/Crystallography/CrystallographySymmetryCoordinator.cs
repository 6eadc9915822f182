/*
 * Runs symmetry analysis for a group of pages and hands every page the same result. Each Update or
 * UpdateQuery call takes a new generation ticket and runs a snapshot build through the engine
 * gate. The finished snapshot goes to every page and then to the optional callback on the UI
 * thread. That happens only if no later update or Close has advanced the generation since the
 * ticket was taken. Exceptions from the gate, the build or the UI dispatch go to the fault
 * callback instead of escaping.
 */
using Pelrenia.CIF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Pelrenia.Results;

using BaseLibrary;

namespace Brivirel.ViewModels.Tools.Crystallography;

/// <summary>All symmetry pages always receive descriptions for the same unit-cell text.</summary>
public sealed class CrystallographySymmetryCoordinator {
    /// <summary>
    /// May be null. Every update path then returns without doing anything, and IsAvailable reports
    /// false.
    /// </summary>
    private readonly ISpaceGroupExplorer explorer;
    private readonly CrystallographyEngineGate gate;
    private readonly IUIThreadServices ui; private readonly Action<Exception> fault; private readonly IReadOnlyList<SymmetryPageViewModel> pages;
    /// <summary>
    /// Each Update, UpdateQuery and Close increments the generation. For example, if two updates
    /// take tickets 1 and 2, the first snapshot is dropped because 1 no longer equals the
    /// generation of 2.
    /// </summary>
    private int generation; private bool isClosed;
    /// <summary>The latest asynchronous update.</summary>
    internal Task UpdateTask { get; private set; } = Task.CompletedTask;
    private readonly System.Action<CrystallographySymmetrySnapshot>? shown;

    /// <summary>Creates a coordinator for one symmetry-analysis surface.</summary>
    public CrystallographySymmetryCoordinator(ISpaceGroupExplorer explorer, CrystallographyEngineGate gate, IUIThreadServices ui, Action<Exception> fault, IReadOnlyList<SymmetryPageViewModel> pages, System.Action<CrystallographySymmetrySnapshot>? shown = null) {
        this.shown = shown;
        // The explorer is deliberately left unchecked so the coordinator can exist without one,
        // and the shown callback is optional.
        ArgumentNullException.ThrowIfNull(gate); ArgumentNullException.ThrowIfNull(ui); ArgumentNullException.ThrowIfNull(fault); ArgumentNullException.ThrowIfNull(pages);
        this.explorer = explorer; this.gate = gate; this.ui = ui; this.fault = fault; this.pages = pages;
    }

    /// <summary>Whether a space-group explorer is held.</summary>
    public bool IsAvailable => this.explorer is not null;

    /// <summary>Recomputes every page for a completed inscription.</summary>
    public void Update(CellInscriptionResult result, string cellText) {
        ArgumentNullException.ThrowIfNull(result);
        if (this.explorer is null || this.isClosed || result.SpaceGroupIndex < 0) { return; }
        int ticket = Interlocked.Increment(ref this.generation);
        // The atom and void lists are copied now, before the build runs asynchronously, so the
        // build uses the cell contents as they were at this call.
        var atoms = (result.Cell?.Atoms ?? []).ToArray();
        var voids = (result.Cell?.Voids ?? []).ToArray();
        UpdateTask = UpdateAsync(ticket,
            () => this.Build(result.SpaceGroupIndex, cellText, atoms, voids));
    }

    /// <summary>Describes a space group chosen by the user, without atom sites.</summary>
    public void UpdateQuery(int spaceGroupIndex, string? cellText) {
        if (this.explorer is null || this.isClosed || spaceGroupIndex < 0) { return; }
        int ticket = Interlocked.Increment(ref this.generation);
        this.UpdateTask = this.UpdateAsync(ticket, () => this.BuildQuery(spaceGroupIndex, cellText));
    }

    /// <summary>Ignores outstanding work and every later update.</summary>
    public void Close() { this.isClosed = true; Interlocked.Increment(ref this.generation); }

    /// <summary>
    /// The gate receives a predicate that tells it whether this ticket is still current. A result
    /// that comes back incomplete or null is silently dropped.
    /// </summary>
    private async Task UpdateAsync(int ticket, Func<CrystallographySymmetrySnapshot> build) {
        try {
            var (completed, snapshot) = await this.gate.RunAsync(
                () => ticket == Volatile.Read(ref this.generation), build).ConfigureAwait(false);
            if (!completed || snapshot is null) { return; }
            await this.ui.RunOnUIThreadAsync(() => {
                // The ticket is checked again on the UI thread because a newer update or Close may
                // have happened while the build result was waiting for dispatch.
                if (ticket != Volatile.Read(ref this.generation) || this.isClosed) { return; }
                foreach (var page in this.pages) { page.Show(snapshot); }
                this.shown?.Invoke(snapshot);
            }).ConfigureAwait(false);
        } catch (Exception thrown) { this.fault(thrown); }
    }

    private CrystallographySymmetrySnapshot Build(int index, string cellText,
        IReadOnlyList<ResultsAtom> atoms, IReadOnlyList<ResultsAtom> voids) {
        var report = this.explorer!.Describe(index);
        var sites = this.explorer.AssignAtoms(index, atoms);
        // With no voids, the explorer is not called and an empty array is used.
        var voidSites = voids.Count == 0
            ? Array.Empty<AtomWyckoffSite>() : this.explorer.AssignAtoms(index, voids);
        var settings = this.explorer.Settings(index);
        // A primitive-cell transform is computed only for centred groups. For lattice letter 'P'
        // the cell is already primitive, so the value is null.
        var primitive = report.Identification.CenteringLetter == 'P'
            ? null : this.explorer.Transform(cellText, SettingTarget.ToPrimitive());
        return new(index, cellText, report, sites, voidSites, settings, primitive,
            Enantiomorph(report));
    }

    /// <summary>
    /// Query snapshots have no atom or void sites and no primitive transform, and are marked with
    /// IsQuery.
    /// </summary>
    private CrystallographySymmetrySnapshot BuildQuery(int index, string? cellText) {
        var report = this.explorer!.Describe(index);
        return new(index, cellText, report, [], [], this.explorer.Settings(index), null,
            Enantiomorph(report), IsQuery: true);
    }

    /// <summary>
    /// Returns the short symbol of the paired enantiomorphic group when the report names one,
    /// otherwise null.
    /// </summary>
    private static string? Enantiomorph(SpaceGroupReport report) =>
        report.Identification.EnantiomorphIndex is int other
            ? global::Pelrenia.Crystallography.SpaceGroupIdentification.For(other).ShortSymbol : null;
}

/// <summary>Shared immutable state for the symmetry pages.</summary>
public sealed record CrystallographySymmetrySnapshot(
    int SpaceGroupIndex,
    string? CellText,
    SpaceGroupReport Report,
    IReadOnlyList<AtomWyckoffSite> Sites,
    IReadOnlyList<AtomWyckoffSite> VoidSites,
    IReadOnlyList<SettingOption> Settings,
    SettingTransformResult? Primitive,
    string? EnantiomorphSymbol,
    bool IsQuery = false);

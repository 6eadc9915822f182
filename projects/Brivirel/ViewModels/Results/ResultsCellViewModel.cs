/*
 * Presents one cell result, held as Results by the base class, to the view: it exposes space
 * group, Laue class, lattice, cell parameters with their uncertainties as labelled text, symmetry
 * operations, and one row per atom. The base-class hooks trigger rebuilding, and ChangedResults
 * fills Atoms and SymmetryOperations from the current Results. Plausibility findings are only read
 * during that rebuild, so SetPhaseFindings must run before the results change for atom rows to
 * carry them. SetSelectedAtoms separately fills AllAtomPositions from the selected atom.
 */
namespace Brivirel.ViewModels.Results;
using BaseLibrary;
using BaseLibrary.Numbers;
using DynamicData;
using Brivirel.Models.Results;
using Brivirel.ViewModels.Base;
using global::Pelrenia.Analysis;
using global::Pelrenia.Results;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class ResultsCellViewModel : ResultsViewModelBase<ResultsCell> {
	public string SGHM => this.Results != null ? this.Results.SGHM : string.Empty;

	public string SGHall => this.Results != null ? this.Results.SGHall : string.Empty;

	public int SGNum => this.Results != null ? this.Results.SGNum : 0;

	/// <summary>
	/// A leading 'p' is dropped and a leading 'n' becomes a minus sign, so "p3" is shown as "3" and
	/// "n3" as "-3". Other values pass unchanged, and a null or empty value gives an empty string.
	/// </summary>
	public string Laue {
		get {
			string value = this.Results?.Laue;
			if (string.IsNullOrEmpty(value)) {
				return string.Empty;
			}
			if (value[0] == 'p') {
				value = value.Substring(1);
			} else if (value[0] == 'n') {
				value = '-' + value.Substring(1);
			}
			return value;
		}
	}

	public string Lattice => this.Results != null ? this.Results.Lattice : string.Empty;

	/// <summary>
	/// Without results each cell parameter is a default NumberESD, so the text properties below
	/// still produce a string.
	/// </summary>
	public NumberESD A => this.Results != null ? this.Results.A : new NumberESD();

	public NumberESD B => this.Results != null ? this.Results.B : new NumberESD();

	public NumberESD C => this.Results != null ? this.Results.C : new NumberESD();

	public NumberESD Alpha => this.Results != null ? this.Results.Alpha : new NumberESD();

	public NumberESD Beta => this.Results != null ? this.Results.Beta : new NumberESD();

	public NumberESD Gamma => this.Results != null ? this.Results.Gamma : new NumberESD();

	public NumberESD Volume => this.Results != null ? this.Results.Volume : new NumberESD();

	public NumberESD Density => this.Results != null ? this.Results.Density : new NumberESD();

	public string AText => "a= " + Formatting.WithUnit(Formatting.ValueEsd(this.A), "Å");

	public string BText => "b= " + Formatting.WithUnit(Formatting.ValueEsd(this.B), "Å");

	public string CText => "c= " + Formatting.WithUnit(Formatting.ValueEsd(this.C), "Å");

	public string AlphaText => "α= " + Formatting.WithUnit(Formatting.ValueEsd(this.Alpha), "°");

	public string BetaText => "β= " + Formatting.WithUnit(Formatting.ValueEsd(this.Beta), "°");

	public string GammaText => "γ= " + Formatting.WithUnit(Formatting.ValueEsd(this.Gamma), "°");

	public string VolumeText => Formatting.WithUnit(Formatting.ValueEsd(this.Volume), "Å³");

	public string DensityText => Formatting.WithUnit(Formatting.ValueEsd(this.Density), "g/cm³");

    public string SymmetryOperationsWarning => this.Results?.SymmetryOperationsWarning ?? string.Empty;

    public bool HasSymmetryOperationsWarning => this.SymmetryOperationsWarning.Length > 0;

    /// <summary>
    /// These column flags are computed from the current Atoms on each read, so they follow the last
    /// rebuild.
    /// </summary>
    public bool ShowUTotalColumn => this.Atoms.Any(a => a.HasUTotal);

    public bool ShowUStaticColumn => this.Atoms.Any(a => a.UStaticText.Length > 0);

    public bool ShowUStaticCorrelatedColumn => this.Atoms.Any(a => a.UStaticCorrelatedText.Length > 0);

    public bool ShowDebyeTemperatureColumn => this.Atoms.Any(a => a.DebyeTemperatureText.Length > 0);

    public ObservableCollection<AtomResultsToShow> Atoms { get; } = [];

    public ObservableCollection<double[]> AllAtomPositions { get; } = [];

    public ObservableCollection<string> SymmetryOperations { get; } = [];

    private AtomResultsToShow? SelectedAtom { get; set; }

    private string phaseLabel = string.Empty;
    /// <summary>
    /// A null list passed to SetPhaseFindings is stored as empty, so Finding never has to check for
    /// null.
    /// </summary>
    private IReadOnlyList<PlausibilityFinding> phaseFindings = [];

    internal void SetPhaseFindings(string label, IReadOnlyList<PlausibilityFinding>? findings) {
        this.phaseLabel = label ?? string.Empty;
        this.phaseFindings = findings ?? [];
    }

    public ResultsCellViewModel() {
	}

	protected override void BeforeSetResult() {
	}

	/// <summary>
	/// This also clears AllAtomPositions, which ClearAll leaves untouched.
	/// </summary>
	protected override void ClearResults() {
        this.Atoms.Clear();
        this.AllAtomPositions.Clear();
        this.SymmetryOperations.Clear();
	}

	protected override void AfterSetResult() {
	}

	/// <summary>
	/// Null atoms are skipped. Each symmetry operation is numbered from 1, so the first operation
	/// "x,y,z" is listed as "1: x,y,z".
	/// </summary>
	protected override void ChangedResults() {
		if (this.Results == null) {
			this.ClearAll();
			return;
		}
        this.Atoms.Clear();
        foreach (ResultsAtom? atom in this.Results?.Atoms ?? []) {
			if (atom is null) {
				continue;
			}
            PlausibilityFinding? finding = this.Finding(atom.Label);
            this.Atoms.Add(new AtomResultsToShow(atom, finding?.Severity, finding?.Message));
		}
        this.SymmetryOperations.Clear();
        IReadOnlyList<string> operations = this.Results?.SymmetryOperations ?? [];
        for (int i = 0; i < operations.Count; i++) {
            this.SymmetryOperations.Add($"{i + 1}: {operations[i]}");
        }
    }

    private void ClearAll() {
        this.Atoms.Clear();
        this.SymmetryOperations.Clear();
    }

    /// <summary>
    /// The subject is the atom label prefixed by the phase label and a slash when there is one, so
    /// phase "P1" and atom "O2" give "P1/O2". An "error" finding is preferred. Among findings of
    /// equal rank, the stable sort keeps the earliest. An empty label or no findings gives null.
    /// </summary>
    private PlausibilityFinding? Finding(string atomLabel) {
        if (string.IsNullOrEmpty(atomLabel) || this.phaseFindings.Count == 0) {
            return null;
        }
        string subject = this.phaseLabel.Length == 0 ? atomLabel : this.phaseLabel + "/" + atomLabel;
        return this.phaseFindings.Where(f => string.Equals(f.Subject, subject, StringComparison.Ordinal))
            .OrderBy(f => f.Severity == "error" ? 0 : 1)
            .FirstOrDefault();
    }

    /// <summary>
    /// An atom is only selected when exactly one non-null row is selected. Any other selection, or
    /// null, clears it.
    /// </summary>
    public void SetSelectedAtoms(IReadOnlyList<AtomResultsToShow?>? value) {
        this.SelectedAtom = value is { Count: 1 } && value[0] is { } selected ? selected : null;
        this.ProcessSelectedAtom();
    }

    private void ProcessSelectedAtom() {
        // Clearing first ensures that positions of an earlier selection never remain. An atom
        // without AllPositions leaves the list empty.
        this.AllAtomPositions.Clear();
        if (this.SelectedAtom is not { Atom.AllPositions: { } positions }) {
            return;
        }
        this.AllAtomPositions.AddRange(positions);
    }
}

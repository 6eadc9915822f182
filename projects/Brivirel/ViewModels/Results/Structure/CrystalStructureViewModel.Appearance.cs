using System.Collections.Immutable;
using System.Drawing;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Chart;
using ReactiveUI;
using ReactiveUI.Binding;
using ReactiveUI;
using Pelrenia.Math;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Results.Structure;

public partial class CrystalStructureViewModel : ViewModelPageBase, IBondDrawingTarget
{
	/// <summary>Wires the controller to the viewer and to the commands.</summary>
	private void CreateAppearance()
	{
		appearance.Changed = OnAppearanceChanged;
		// With the scheme locked, any drawing that asks for another scheme is turned back to
		// uniform before it is kept.
		appearance.Constraint = a => LockColorScheme && a.ColorScheme != AtomColorScheme.Element
			? a with { ColorScheme = AtomColorScheme.Element }
			: a;

		// Commands that act on the selection are dim - and will not run - while
		// nothing is selected, instead of running into an empty structure.
		var selected = this.WhenAnyValue(x => x.HasSelection);

		AppearanceActionCommand = TrackCommand(ReactiveCommand.Create<string>(name =>
		{
			// Names that do not parse, or parse to a value outside the enum, are ignored.
			if (Enum.TryParse(name, out AppearanceAction action) && Enum.IsDefined(action))
				RunAction(action);
		}));
		ColorCommand = TrackCommand(ReactiveCommand.Create<AppearanceColorOption>(option =>
		{
			// An option without a colour restores the selection's colours rather than setting one.
			if (option?.Color is { } color)
				RunAction(AppearanceAction.SetColor, color);
			else
				RunAction(AppearanceAction.ResetColor);
		}, selected));
		OpacityCommand = TrackCommand(ReactiveCommand.Create<string>(text =>
		{
			// Text is read with the invariant culture, so a decimal point is expected; text that
			// does not parse does nothing.
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double opacity))
				RunAction(AppearanceAction.SetOpacity, value: opacity);
		}, selected));
		BondLengthCommand = TrackCommand(ReactiveCommand.Create<string>(text =>
		{
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double length))
				RunAction(AppearanceAction.SetMaxBondLength, value: length);
		}, selected));
		HideSelectionCommand = TrackCommand(
			ReactiveCommand.Create(() => RunAction(AppearanceAction.HideSelection), selected));

		// Bond deletion is disabled whenever none of the selection is a bond, or
		// one of its bonds was added by a length limit (its class cannot be
		// identified for deletion).
		DeleteBondsCommand = TrackCommand(ReactiveCommand.Create(
			() => RunAction(AppearanceAction.RemoveBonds), this.WhenAnyValue(x => x.CanDeleteSelectedBonds)));
		RestoreAllBondsCommand = TrackCommand(ReactiveCommand.Create(() =>
			appearance.Apply(a => a with { RemovedBonds = [] }), this.WhenAnyValue(x => x.HasRemovedBonds)));
		ShowAllCommand = TrackCommand(ReactiveCommand.Create(() => RunAction(AppearanceAction.ShowAll)));

		UndoCommand = TrackCommand(ReactiveCommand.Create(appearance.Undo, this.WhenAnyValue(x => x.CanUndo)));
		RedoCommand = TrackCommand(ReactiveCommand.Create(appearance.Redo, this.WhenAnyValue(x => x.CanRedo)));
		ClearSelectionCommand = TrackCommand(ReactiveCommand.Create(() => Select(null)));

		ApplyPresetCommand = TrackCommand(ReactiveCommand.Create<string>(ApplyPreset));
		RowColorCommand = TrackCommand(ReactiveCommand.Create<AppearanceRowColorChoice>(choice =>
		{
			if (choice is not null)
				SetRowColor(choice);
		}));

		RUIDisposables.Add(
			this.WhenAnyValue(x => x.ShowAtoms, x => x.ShowBonds, x => x.ShowCell, x => x.ShowPolyhedronCenters)
				.Skip(1)
				.Where(_ => !syncingAppearance)
				.Subscribe(v => appearance.Apply(a => a with
				{
					ShowAtoms = v.Property1,
					ShowBonds = v.Property2,
					ShowCell = v.Property3,
					ShowPolyhedronCenters = v.Property4
				}, null)));

		RUIDisposables.Add(
			this.WhenAnyValue(x => x.ColorSchemeIndex)
				.Skip(1)
				.Where(_ => !syncingAppearance)
				.Subscribe(i => appearance.Apply(a => a with
				{
					ColorScheme = Enum.IsDefined(typeof(AtomColorScheme), i)
						? (AtomColorScheme)i
						: AtomColorScheme.Element
				}, null)));

		RUIDisposables.Add(
			this.WhenAnyValue(x => x.LabelTextIndex)
				.Skip(1)
				.Where(_ => !syncingAppearance)
				.Subscribe(i => appearance.Apply(a => a with
				{
					AtomDefault = a.AtomDefault with
					{
						LabelText = i <= 0 || !Enum.IsDefined(typeof(AtomLabelText), i)
							? null
							: (AtomLabelText)i
					}
				}, null)));

		// The default size, and anything that is not a positive finite number,
		// is stored as no size at all, so the drawing keeps its default.
		RUIDisposables.Add(
			this.WhenAnyValue(x => x.LabelSize)
				.Skip(1)
				.Where(_ => !syncingAppearance)
				.Subscribe(size => appearance.Apply(a => a with
				{
					LabelSize = !double.IsFinite(size) || size <= 0 || Math.Abs(size - 12) <= 1e-9
						? null
						: Math.Clamp(size, 6, 48)
				}, "label-size")));

		// Unlike the options above, these run on the first value too and are kept outside the
		// drawing, so they are saved directly rather than through a change.
		RUIDisposables.Add(
			this.WhenAnyValue(x => x.BackgroundIndex, x => x.OutlineIndex)
				.Subscribe(v =>
				{
					SceneBackground = AppearancePresets.Background(v.Property1);
					OutlineWidth = AppearancePresets.Outline(v.Property2);
					if (!syncingAppearance)
						SaveAppearance();
				}));
	}

	/// <summary>Selects an item, replacing the selection or toggling it, and
	/// reports the selection downstream.</summary>
	public void Select(int? itemId, bool toggle = false)
	{
		if (itemId is not { } id || crystalScene?.Lookup(id) is null || structure is null)
			ClearSelection();
		else
		{
			if (!toggle)
				selection.Clear();
			// A second toggle of a selected id removes it; otherwise the id is moved to the end,
			// so the last one picked stays the primary item.
			if (!toggle || !selection.Remove(id))
			{
				selection.Remove(id);
				selection.Add(id);
			}
			PublishSelection();
		}
	}

	/// <summary>Clears the selection and reports it downstream.</summary>
	private void ClearSelection()
	{
		selection.Clear();
		PublishSelection();
	}

	/// <summary>Reports the selection: the scene item - and the bond class - behind
	/// every id, and the labels of the chosen items.</summary>
	private void PublishSelection()
	{
		SelectedItemIds = [.. selection];
		HasSelection = selection.Count > 0;
		// The last id in the list is the primary item described and measured.
		SelectedItemId = selection.Count == 0 ? null : selection[^1];
		string description = SelectedItemId is { } primaryItem ? DescribeItem(primaryItem) : string.Empty;
		if (selection.Count > 1)
			description += string.Create(CultureInfo.InvariantCulture, $"\n{selection.Count} items selected");
		SelectionText = description;
		UpdateCenterOnSelection();

		UpdateBondDeletion();

		PublishSelectedBondRows();
		UpdateMeasurement();
	}

	/// <summary>Works out which of the selection can have bonds deleted, and what
	/// to say about it: only a selection of bonds, and only bonds that can be
	/// deleted one by one - bonds added by the length limit cannot (deleting one
	/// would mean deleting its class).</summary>
	private void UpdateBondDeletion()
	{
		List<int> bonds =
		[
			.. selection.Select(id => crystalScene?.Lookup(id))
				.OfType<CrystalItemInfo>()
				.Where(t => t.Kind == CrystalItemKind.Bond)
				.Select(t => t.BondIndex)
		];
		// Deletion needs at least one bond whose class can be named; bonds outside any class give
		// no class, so a selection of only those stays disabled.
		CanDeleteSelectedBonds = !IsCoordinationMode && structure is not null
			&& AppearanceActions.BondClasses(structure, bonds).Count > 0;
		// The length-limit tip shows only when bonds are selected but none can be deleted.
		DeleteBondTip = bonds.Count > 0 && !CanDeleteSelectedBonds
			? "Bonds added by the length limit cannot be deleted one by one: lower the limit to leave them out."
			: "Leave this bond out of the drawing, in every cell. Restore bonds in the Style tab brings it back.";
	}

	/// <summary>Prepares the appearance menu for an item: keeps an unselected item
	/// being what the action acts on, and names what "only show" and "no bonds" act
	/// on - its site or its element.</summary>
	public void PrepareContextMenu(int? itemId)
	{
		if (itemId is { } item && !selection.Contains(item))
			Select(item);
		// The kind comes from the primary item, which is the item just selected when it was
		// outside the selection.
		CrystalItemInfo? info = itemId is { } it && SelectedItemId is { } sel && !IsCoordinationMode
			? crystalScene?.Lookup(sel)
			: null;
		ContextKind = info?.Kind switch
		{
			CrystalItemKind.Atom => AppearanceContextKind.Atom,
			CrystalItemKind.Bond => AppearanceContextKind.Bond,
			CrystalItemKind.Polyhedron => AppearanceContextKind.Polyhedron,
			_ => AppearanceContextKind.None
		};
		if (info is { Kind: CrystalItemKind.Atom } atomItem && structure is not null
			&& (uint)atomItem.AtomIndex < (uint)structure.Atoms.Count)
		{
			CrystalAtom atom = structure.Atoms[atomItem.AtomIndex];
			// A site with no matching atom falls back to this atom's own label.
			string site = SiteLabel(atom.SiteIndex) ?? atom.Label;
			HideElementText = $"Hide all {CrystalAppearance.ElementKey(atom)}";
			HideSiteText = $"Hide site {site}";
			ShowOnlySiteText = $"Show only site {site}";
			NoBondsSiteText = $"No bonds on site {site}";
			NoBondsElementText = $"No bonds on any {CrystalAppearance.ElementKey(atom)}";
		}
	}

	/// <summary>
	/// The label of the first atom on the symmetry site, or
	/// <see langword="null"/> for a negative site or when there is no structure.
	/// </summary>
	private string? SiteLabel(int site)
		=> site < 0 || structure is null
			? null
			: structure.Atoms.FirstOrDefault(a => a.SiteIndex == site)?.Label;

	/// <summary>Applies <paramref name="action"/> to the current atom selection.
	/// <paramref name="color"/> names the colour to set, and <paramref name="value"/> the
	/// number to put it to (for <see cref="AppearanceAction.SetOpacity"/> and
	/// <see cref="AppearanceAction.SetMaxBondLength"/>).</summary>
	private void RunAction(
		AppearanceAction action,
		Rgba? color = null,
		double? value = null)
	{
		// In coordination mode, or with no structure, no action is applied.
		if (structure is null || IsCoordinationMode)
			return;
		List<CrystalItemInfo> targets =
		[
			.. selection.Select(id => crystalScene?.Lookup(id)).OfType<CrystalItemInfo>()
		];
		// The structure is captured now so the edit uses the one the targets were looked up in.
		CrystalStructure current = structure;
		appearance.Apply(a => AppearanceActions.Apply(a, current, targets, action, color, value));
	}

	public void ShowStructure(
		CrystalStructure structure,
		ICrystalStructureDescriber describer,
		CrystalAppearance? baseAppearance)
	{
		ClearFrames();
		ShowStructureCore(structure, describer, baseAppearance);
	}

	/// <summary>Builds the scene for <paramref name="structure"/> with
	/// <paramref name="baseAppearance"/>, or the default appearance, as its base.</summary>
	private void ShowStructureCore(
		CrystalStructure structure,
		ICrystalStructureDescriber describer,
		CrystalAppearance? baseAppearance)
	{
		CrystalAppearance next = baseAppearance ?? CrystalAppearance.Default;
		// The scene is reset to the base only when a different base object arrives; reference
		// equality means an equal but new object still counts as different.
		resetToBase = !ReferenceEquals(next, this.baseAppearance);
		previousBaseAppearance = this.baseAppearance;
		this.baseAppearance = next;
		try
		{
			SetStructure(structure, describer);
		}
		finally
		{
			// The reset flag and previous base hold only while the scene is built, even if
			// building throws.
			resetToBase = false;
			previousBaseAppearance = null;
		}
	}

	/// <summary>Applies a named preset to the view's options and to the drawing;
	/// the default preset returns the drawing to the scene's base.</summary>
	private void ApplyPreset(string name)
	{
		if (AppearancePresets.All.FirstOrDefault(p => p.Name == name) is not { } preset)
			return;
		// The options are set without saving each one.
		syncingAppearance = true;
		try
		{
			BackgroundIndex = preset.BackgroundIndex;
			OutlineIndex = preset.OutlineIndex;
			ShowLabels = preset.ShowLabels;
		}
		finally
		{
			syncingAppearance = false;
		}
		// The polyhedra style is switched on only when available and not already in use.
		if (preset.PolyhedraStyle && IsPolyhedraEnabled && !IsPolyhedraStyle)
			Style = CrystalStyle.Polyhedra;

		// A preset that changed nothing in the drawing raises no change, so the
		// options it set are saved here.
		CrystalAppearance before = appearance.Current;
		// The default preset replaces the drawing with the scene's base instead of editing it.
		appearance.Apply(preset == AppearancePresets.DefaultPreset
			? _ => baseAppearance
			: preset.Edit);
		// A preset that left the drawing equal raised no change, so its options are saved here.
		if (appearance.Current == before)
			SaveAppearance();
	}

	/// <summary>Updates the view's options, the scene and the saved drawing after
	/// the drawing has changed.</summary>
	private void OnAppearanceChanged()
	{
		// Options are synced before the rebuild and save so both see the new values.
		SyncFromAppearance();
		Rebuild();
		SaveAppearance();
	}

	/// <summary>Copies the drawing into the view's options and its list of rows.</summary>
	private void SyncFromAppearance()
	{
		syncingAppearance = true;
		try
		{
			CrystalAppearance current = appearance.Current;
			ShowAtoms = current.ShowAtoms;
			ShowBonds = current.ShowBonds;
			ShowCell = current.ShowCell;
			ShowPolyhedronCenters = current.ShowPolyhedronCenters;
			ColorSchemeIndex = (int)current.ColorScheme;
			// No label text is shown as index 0, matching how the label option reads it.
			LabelTextIndex = (int?)current.AtomDefault.LabelText ?? 0;
			// No stored size shows as the default of 12.
			LabelSize = current.LabelSize ?? 12;
			CanUndo = appearance.CanUndo;
			CanRedo = appearance.CanRedo;
			RemovedBondCount = structure is null
				? 0
				: AppearanceActions.ClassCount(structure, current.RemovedBonds);
			HasRemovedBonds = RemovedBondCount > 0;
			RestoreBondsText = RemovedBondCount switch
			{
				0 => "Restore bonds",
				1 => "Restore 1 bond",
				_ => string.Create(CultureInfo.InvariantCulture, $"Restore {RemovedBondCount} bonds")
			};
			RestoreBondsTip = HasRemovedBonds
				? "Draw again every bond deleted from the drawing."
				: "No bond was deleted from the drawing. Right-click a bond and choose Delete bond to leave it out.";
			LoadRows();
		}
		finally
		{
			syncingAppearance = false;
		}
		// The bond drawing notice is sent after the flag is cleared, so listeners see settled
		// options.
		bondDrawingChanged.OnNext(Unit.Default);
	}
}

/*
 * Holds the observable state of the crystal defects tool: the defect catalog, the chosen defect
 * and preset, cell and block sizes, material parameters, display options, circuit stepping, and
 * flags and captions derived from these. Each [Reactive] partial property is implemented by the
 * ReactiveUI source generator, which raises change notifications so bindings update. Properties
 * with public setters take user input. Those with private setters can only be assigned inside this
 * class, where they are computed. Faults gathers failures from every command into one stream.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.Business.Crystals;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Library;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Objects.Crystallography.Defects;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.CrystalDefects
{
    public sealed partial class CrystalDefectsToolViewModel : ToolViewModelBase, ICrystalSceneInteraction
    {
        //PROPERTIES
        public override string Title => "Crystal Defects";
        /// <summary>
        /// Merge forwards an exception from any source as soon as it occurs. ReactiveCommand
        /// reports a failed execution on ThrownExceptions instead of rethrowing it. Because this is
        /// expression-bodied, every read builds a new merged observable, so a subscriber should
        /// read it once and keep the subscription.
        /// </summary>
        public override IObservable<Exception> Faults =>
            Observable.Merge(
                LoadPresetCommand.ThrownExceptions,
                ResetCommand.ThrownExceptions,
                CopyInscriptionCommand.ThrownExceptions,
                PreviousStepCommand.ThrownExceptions,
                NextStepCommand.ThrownExceptions,
                WholeCircuitCommand.ThrownExceptions,
                LookAlongLineCommand.ThrownExceptions,
                LookAlongBCommand.ThrownExceptions,
                FocusImageCommand.ThrownExceptions,
                ExitImageFocusCommand.ThrownExceptions,
                ImageWindow.DetachCommand.ThrownExceptions,
                ImageWindow.BringBackCommand.ThrownExceptions,
                StopAnimationCommand.ThrownExceptions,
                ResetPositionCommand.ThrownExceptions,
                AddDefectCommand.ThrownExceptions,
                RemoveDefectCommand.ThrownExceptions,
                faults);
        /// <summary>
        /// Has no backing field and returns whatever the catalog's All gives on each read.
        /// </summary>
        public IReadOnlyList<CrystalDefectItem> Defects => CrystalDefectCatalog.All;

        /// <summary>
        /// Nullable, so code that reads it must handle the case where no defect is selected.
        /// </summary>
        [Reactive]
        public partial CrystalDefectItem? SelectedDefect { get; set; }

        /// <summary>
        /// The selected defect's presets; the private setter means only this view-model
        /// can replace the list.
        /// </summary>
        [Reactive]
        public partial IReadOnlyList<CrystalPreset> Presets { get; private set; } = [];

        [Reactive]
        public partial CrystalPreset? SelectedPreset { get; set; }

        [Reactive]
        public partial string CellText { get; set; }

        /// <summary>
        /// Read-only outside the class; it is set internally when the cell text differs from what
        /// was loaded.
        /// </summary>
        [Reactive]
        public partial bool IsEdited { get; private set; }

        [Reactive]
        public partial string SourceCaption { get; private set; }

        /// <summary>
        /// The cell counts and block size are plain integers with no range check here, so any
        /// clamping has to happen where they are consumed.
        /// </summary>
        [Reactive]
        public partial int BlockCells { get; set; }

        [Reactive]
        public partial int CellsA { get; set; }

        [Reactive]
        public partial int CellsB { get; set; }

        [Reactive]
        public partial int CellsC { get; set; }

        [Reactive]
        public partial double Poisson { get; set; }

        [Reactive]
        public partial double RadiusRatio { get; set; }

        [Reactive]
        public partial string SubstitutionalElement { get; set; }

        [Reactive]
        public partial string InterstitialElement { get; set; }

        [Reactive]
        public partial string VoidKind { get; set; }

        /// <summary>
        /// Supplies the choices for VoidKind; VoidKind itself is a free string, so it is not forced
        /// to match one of these values.
        /// </summary>
        public IReadOnlyList<string> VoidKinds => CrystalDefectCatalog.VoidKinds;

        [Reactive]
        public partial bool RelaxVacancy { get; set; }

        /// <summary>
        /// These mutually descriptive flags have private setters and are derived from the selected
        /// defect, so the view can show matching option panels.
        /// </summary>
        [Reactive]
        public partial bool IsVacancy { get; private set; }

        [Reactive]
        public partial bool IsPointDefect { get; private set; }

        [Reactive]
        public partial bool IsSubstitutional { get; private set; }

        [Reactive]
        public partial bool IsInterstitial { get; private set; }

        [Reactive]
        public partial bool IsEdge { get; private set; }

        [Reactive]
        public partial bool HasField { get; private set; }

        [Reactive]
        public partial double Exaggeration { get; set; }

        [Reactive]
        public partial bool Highlight { get; set; }

        [Reactive]
        public partial bool ShowOnlyNear { get; set; }

        [Reactive]
        public partial bool ShowDistortionArrows { get; set; }

        [Reactive]
        public partial int BondArrowsIndex { get; set; }

        [Reactive]
        public partial int StrainComponentIndex { get; set; }

        /// <summary>
        /// Derived from the selected index options rather than set by the user.
        /// </summary>
        [Reactive]
        public partial bool IsStrainComponentMode { get; private set; }

        [Reactive]
        public partial int DisplacementPartIndex { get; set; }

        [Reactive]
        public partial bool CanChooseDisplacementPart { get; private set; }

        [Reactive]
        public partial string DisplacementPartToolTip { get; private set; }

        [Reactive]
        public partial double NearDistance { get; set; }

        [Reactive]
        public partial bool ShowOnePlane { get; set; }

        [Reactive]
        public partial int PlaneOffset { get; set; }

        /// <summary>
        /// Bounds for PlaneOffset, recomputed internally; PlaneOffset has a public setter, so
        /// nothing here keeps it inside them.
        /// </summary>
        [Reactive]
        public partial int PlaneOffsetMinimum { get; private set; }

        [Reactive]
        public partial int PlaneOffsetMaximum { get; private set; }

        [Reactive]
        public partial int ColorModeIndex { get; set; }

        /// <summary>
        /// Paired with ShearStressUnavailableReason so the view can explain a disabled colour mode.
        /// </summary>
        [Reactive]
        public partial bool CanColorByShearStress { get; private set; }

        [Reactive]
        public partial string ShearStressUnavailableReason { get; private set; }

        [Reactive]
        public partial bool ShowCircuit { get; set; }

        [Reactive]
        public partial int CircuitStep { get; set; }

        /// <summary>
        /// CircuitStep is settable, but this count and StepCaption are maintained internally to
        /// describe the current position.
        /// </summary>
        [Reactive]
        public partial int CircuitStepCount { get; private set; }

        [Reactive]
        public partial string StepCaption { get; private set; }

        [Reactive]
        public partial bool ShowClosureFailure { get; set; }

        [Reactive]
        public partial bool ShowPerfectSideBySide { get; set; }

        /// <summary>
        /// CanShowPerfectSideBySide is the availability flag, ShowPerfectSideBySide the user
        /// request, and IsSideBySide the resulting state.
        /// </summary>
        [Reactive]
        public partial bool CanShowPerfectSideBySide { get; private set; }

        [Reactive]
        public partial bool IsSideBySide { get; private set; }

        /// <summary>
        /// Nullable, so consumers must handle the case where no block is present.
        /// </summary>
        [Reactive]
        public partial DefectBlock? Block { get; private set; }

        /// <summary>
        /// Starts as an empty array, so bindings see a list and never null.
        /// </summary>
        [Reactive]
        public partial IReadOnlyList<ColorLegendEntry> Legend { get; private set; } = Array.Empty<ColorLegendEntry>();

        /// <summary>
        /// Holds a fixed caption until the class assigns a computed summary.
        /// </summary>
        [Reactive]
        public partial string Summary { get; private set; } = "Перфектный кристалл";

        [Reactive]
        public partial string Illustrative { get; private set; } =
            "Показаны соседние атомы кристалла. Дефект моделируется малым облаком атомов, поэтому расчётное положение узлов может параметрически отличаться от идеальной решётки; межатомные расстояния во внедрённом кворуме не меняются.";
    }
}

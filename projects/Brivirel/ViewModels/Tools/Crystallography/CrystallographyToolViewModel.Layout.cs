using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Base;
using Brivirel.ViewModels.Results.Structure;
using ReactiveUI;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   public sealed partial class CrystallographyToolViewModel
   {
      public ObservableCollection<CellDiagnostic> Diagnostics { get; }

      public ObservableCollection<CrystalEntry> Entries { get; }

      public IReadOnlyList<CrystalPreset> Presets { get; }

      public CrystalStructureViewModel Structure { get; }

      public DetachToWindowViewModel StructureWindow { get; }

      [Reactive] public partial bool StructureFocused { get; set; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> FocusStructureCommand { get; }
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> ExitStructureFocusCommand { get; }

      public SpaceGroupPageViewModel SpaceGroupPage { get; }

      public SymmetryOperationsPageViewModel OperationsPage { get; }

      public WyckoffPositionsPageViewModel WyckoffPage { get; }

      public ReflectionConditionsPageViewModel ConditionsPage { get; }

      public SettingTransformationsPageViewModel SettingsPage { get; }

      /// <summary>
      /// Shows a triangle mesh from an OBJ file the user picks in place of the structure.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> OpenModelCommand { get; }

      /// <summary>
      /// Stops the model or animation being read.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> CancelModelCommand { get; }

      /// <summary>
      /// Closes the model and shows the structure again.
      /// </summary>
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> CloseModelCommand { get; }

      /// <summary>
      /// True while a model or an animation is being read.
      /// </summary>
      [Reactive] public partial bool IsReadingModel { get; private set; }

      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> OpenAnimationCommand { get; }
      public ReactiveCommand<ReactiveUI.Primitives.RxVoid, ReactiveUI.Primitives.RxVoid> OpenAnimationFolderCommand { get; }
      [Reactive] public partial string? ReadingModelText { get; private set; }
      internal System.Threading.Tasks.Task AnimationTask { get; private set; } = System.Threading.Tasks.Task.CompletedTask;
      internal CrystallographyAnimationCoordinator AnimationReader => animation;

      /// <summary>
      /// Why the style, repeat and view controls are off. Null while they are usable.
      /// </summary>
      [Reactive] public partial string? EditingOffReason { get; private set; }

      /// <summary>
      /// The tip the Open button shows: what it reads, and how large a mesh may be.
      /// </summary>
      public string OpenModelTip => System.FormattableString.Invariant(
         $"Show a triangle mesh from a Wavefront OBJ file in place of the structure, with the colors of its .mtl file. At most {Viewer3D.ObjReadOptions.Default.MaxTriangles:N0} triangles.");

      public const string ModelShownEditingTip = "Editing is off while a 3D model is shown. Use Back to structure to edit.";
      public const string OpenAnimationTip = "Open an animation in place of the structure: an XYZ or extended XYZ trajectory (.xyz, .extxyz), " +
         "an XCrySDen animation (.axsf), two or more numbered OBJ models, or two or more CIF files, one frame each in the order of their names.";
      public const string OpenAnimationFolderTip = "Open every OBJ file of a folder as the frames of an animation, in the order of their names.";
   }
}

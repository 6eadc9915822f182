using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Reactive;
using System.Reactive.Linq;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Results.Structure;
using Viewer3D;
using Viewer3D.Crystal;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   public sealed partial class CrystallographyToolViewModel
   {
      internal const string ReadingModelLabel = "Reading the 3D model";
      internal const string ReadingAnimationLabel = "Reading the animation";

      internal const string ResetQuestion = "Reset the Crystallography tab? The editor text, the view settings and the changes made to each structure are lost.";

      // The view kept for each structure, by the structure's identity.
      private readonly Dictionary<string, CrystallographyStructureCustomization> customizations = [];

      // The identity of the structure shown now.
      private string? shownIdentity;
      /// <summary>
      /// True while stored choices are applied: the saves are held back.
      /// </summary>
      private bool applyingCustomizations;

      // True while Reset's preset is read, so it shows with the stock view.
      private bool resetting;

      internal const string EmptySphereNotice = "The sphere from the previous structure contained no atoms, so the whole cell is shown.";

      // The startup state, handed to the first structure's load and then let go.
      private CrystallographyCustomizations? startupCustomizations;

      private ICrystalPresetDisplacementInspector? displacementInspector;
      /// <summary>
      /// Above 0 while the choice box is being synced to the preset, so the change is not taken as
      /// the user's choice.
      /// </summary>
      private int syncingPresetChoice;
   }
}

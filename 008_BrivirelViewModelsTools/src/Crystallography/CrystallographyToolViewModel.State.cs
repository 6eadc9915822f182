using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.Business.Crystals;
using Brivirel.Business.Crystals.Presets;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using UiThread = BaseLibrary.IUIThreadServices;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   using Brivirel.ViewModels.Results.Structure;

   public sealed partial class CrystallographyToolViewModel
   {
      // What a read was started with, so typing that repeats it starts no new read.
      private sealed record ReadRequest(string Text, double Fraction, RadiationOption Radiation, double TwoTheta);

      // What a newly read structure restores: its identity, the general view, its own view and the startup state.
      private sealed record CustomizationRestore(string Identity, CrystallographyViewChoices View, CrystallographyStructureCustomization? Specific, CrystallographyCustomizations? Startup);
   }
}

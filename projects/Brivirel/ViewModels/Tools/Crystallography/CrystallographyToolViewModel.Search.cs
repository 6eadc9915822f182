using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BaseLibrary;
using Brivirel.Business.Crystals;
using Brivirel.ViewModels.Library;
using ReactiveUI;
using UiThread = BaseLibrary.IUIThreadServices;

namespace Brivirel.ViewModels.Tools.Crystallography
{
   public sealed partial class CrystallographyToolViewModel
   {
      /// <summary>The search hint while no database is checked.</summary>
      internal const string NoDatabaseTip = "Check COD or My Crystals to search.";

      /// <summary>The tip the search box carries when the button may come on, read by the tests.</summary>
      internal const string SearchReadyTip = "Search the checked databases.";

      /// <summary>The text shown instead of a list that finished empty, read by the tests.</summary>
      public const string NoMatchText = "No structures match these filters.";

      /// <summary>
      /// Why the search cannot start, derived from the four things that decide it: the database checkboxes and
      /// the query. Null means the search button may come on.
      /// </summary>
      internal static string? SearchBlockedReason(bool cod, bool myCrystals, string? text, bool hasFilter)
      {
         if (!cod && !myCrystals)
            return NoDatabaseTip;

         if (string.IsNullOrWhiteSpace(text) && !hasFilter)
            return "Type a search term or set a filter to search.";

         return null;
      }
   }
}

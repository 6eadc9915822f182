using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Brivirel.Services;
using Pelrenia.Basic;
using Pelrenia.Enumerators;

namespace Brivirel.Views.Pelrenia;

/// <summary>
/// Logic behind the Pelrenia completion window: builds the option lists for the
/// second-value drop-down, orders the completion items, checks block placement and builds
/// the information tooltips.
/// </summary>
internal static class PelreniaCompletionPresenter
{
   /// <summary>
   /// Options for the second-value drop-down: the boolean pair, the values of an enumerator
   /// parameter, or otherwise the parameter values joined in one entry.
   /// </summary>
   public static IReadOnlyList<string> GetValue0Options(ClassInfo classInfo)
   {
      return GetValue0OptionsWithDeclarations(classInfo).Select(p => p.Option).ToArray();
   }

   /// <summary>
   /// Same as <see cref="GetValue0Options"/>, but each option stays paired with the
   /// declaration that produced it. Needed to build the information tooltip: a class can
   /// declare two Optional enumerated parameters and each one tells which values it accepts
   /// through its own declaration text.
   /// </summary>
   public static IReadOnlyList<(string Option, DeclarationInfo Declaration)> GetValue0OptionsWithDeclarations(
      ClassInfo classInfo)
   {
      ArgumentNullException.ThrowIfNull(classInfo);
      var options = new List<(string Option, DeclarationInfo Declaration)>();
      // Ordinal set so an option offered by an earlier declaration is not repeated by a later one;
      // the first declaration to produce a value keeps it.
      var seen = new HashSet<string>(StringComparer.Ordinal);
      foreach (var declaration in classInfo.Declaration)
      {
         var parameters = declaration.Parameters;
         if (parameters.Length == 0)
         {
            continue;
         }

         // A boolean parameter anywhere in the declaration wins over an enumerator in the same
         // declaration, so only "false" and "true" are offered for it.
         if (parameters.Any(p => p.Item1 == ParameterType.Boolean))
         {
            Add("false", declaration);
            Add("true", declaration);
            continue;
         }

         // Only the first enumerator parameter supplies options; later enumerators in the same
         // declaration are not read.
         int enumeratorIndex = Array.FindIndex(parameters, p => p.Item1 == ParameterType.Enumerator);
         if (enumeratorIndex >= 0)
         {
            foreach (string option in ParseEnumeratorOptions(parameters[enumeratorIndex].Item3))
            {
               Add(option, declaration);
            }

            continue;
         }

         // Not an enumerated parameter: list the parameter values instead of leaving the
         // description with nothing but the field name.
         string typeList = string.Join(" ", parameters.Select(p => p.Item3).Where(v => !string.IsNullOrEmpty(v)));
         // Empty or null parameter values are skipped, so a declaration whose values are all empty
         // contributes nothing, because Add ignores an empty string.
         Add(typeList, declaration);
      }

      return options;

      void Add(string value, DeclarationInfo source)
      {
         if (!string.IsNullOrEmpty(value) && seen.Add(value))
         {
            options.Add((value, source));
         }
      }
   }

   /// <summary>
   /// Accepts "[a, b]" or "a, b": one pair of outer brackets is stripped, then entries are split on
   /// commas, trimmed, and empty ones dropped. "[x, , y]" gives "x" and "y".
   /// </summary>
   private static IEnumerable<string> ParseEnumeratorOptions(string value0)
   {
      if (string.IsNullOrWhiteSpace(value0))
      {
         return [];
      }

      var raw = value0.Trim();
      if (raw.StartsWith('[') && raw.EndsWith(']'))
      {
         raw = raw[1..^1];
      }

      return raw.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
   }

   /// <summary>
   /// Maps a base parent name to the concrete blocks that may stand in for it, so a child declared
   /// under ProfileBell is accepted inside any listed profile block.
   /// </summary>
   private static readonly Dictionary<string, HashSet<string>> _concretesByBase =
      new(StringComparer.OrdinalIgnoreCase)
      {
         ["ProfileBell"] = new(StringComparer.OrdinalIgnoreCase)
         {
            "psVoigt",
            "Gauss",
            "Lorentz",
            "ProfileFunction",
            "ProfileFunctionFT",
            "GaussWavelength",
            "LorentzWavelength"
         }
      };

   private static readonly HashSet<string> _atomSymbols =
      new(global::Pelrenia.Objects.Atoms.XrayScattering.Infos.Select(i => i.atom), StringComparer.OrdinalIgnoreCase);

   private const string AtomSymbolPlaceholder = "AtomSymbol";
   private const string SiteBlock = "Site";
   private const string SiteElementPlaceholder = "SiteElement";

   /// <summary>
   /// Children that may hang under a real atom symbol but not under a Site block.
   /// </summary>
   private static readonly HashSet<string> _atomOnlyChildren =
      new(StringComparer.OrdinalIgnoreCase) { "Nox" };

   private static readonly string[] _ionPlaceholders = { AtomSymbolPlaceholder, SiteElementPlaceholder };

   /// <summary>
   /// Case-insensitive parent test. A parent word that is an atom symbol, or a Site block for any
   /// child not in the atom-only set, also matches an item declared under the AtomSymbol
   /// placeholder. A null item name counts as not atom-only.
   /// </summary>
   private static bool IsParentMatch(string[] itemParents, string blockParentWord, string? itemName = null)
   {
      bool wordIsSymbol = _atomSymbols.Contains(blockParentWord);
      bool siteIonHole = blockParentWord.Equals(SiteBlock, StringComparison.OrdinalIgnoreCase) &&
                         (itemName is null || !_atomOnlyChildren.Contains(itemName));
      foreach (string itemParent in itemParents)
      {
         if (itemParent.Equals(blockParentWord, StringComparison.OrdinalIgnoreCase))
         {
            return true;
         }

         if ((wordIsSymbol || siteIonHole) && itemParent.Equals(AtomSymbolPlaceholder, StringComparison.OrdinalIgnoreCase))
         {
            return true;
         }

         if (_concretesByBase.TryGetValue(itemParent, out var concretes) && concretes.Contains(blockParentWord))
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>Orders items so the ones allowed by the current block come first.</summary>
   public static IReadOnlyList<PelreniaCompletionData> OrderItems(
      IEnumerable<PelreniaCompletionData> completionItems,
      PelreniaBlockContext blockContext)
   {
      ArgumentNullException.ThrowIfNull(completionItems);
      var all = completionItems.ToArray();
      // At the root, parentless classes come first; the rest keep their relative order after them.
      if (blockContext.Indentation == 0)
      {
         var roots = all.Where(item => item.ClassInfo.Parents.Length == 0).ToArray();
         return roots.Concat(all.Except(roots)).ToArray();
      }

      // With no known parent word there is nothing to prefer, so the input order is kept.
      if (string.IsNullOrWhiteSpace(blockContext.ParentWord))
      {
         return all;
      }

      // Only exact name matches are preferred here; the placeholder and base-class rules of
      // IsParentMatch are not applied to ordering.
      var preferred = all.Where(item =>
            item.ClassInfo.Parents.Any(parent =>
               parent.Equals(blockContext.ParentWord, StringComparison.OrdinalIgnoreCase)))
         .ToArray();
      return preferred.Length == 0 ? all : preferred.Concat(all.Except(preferred)).ToArray();
   }


   /// <summary>Whether the item is allowed in the current block.</summary>
   public static bool BelongsToBlock(PelreniaCompletionData item, PelreniaBlockContext blockContext)
   {
      ArgumentNullException.ThrowIfNull(item);
      // At indentation zero only parentless classes belong, whatever the parent word says.
      if (blockContext.Indentation == 0)
      {
         return item.ClassInfo.Parents.Length == 0;
      }

      // An indented line whose parent word is unknown belongs nowhere.
      if (string.IsNullOrWhiteSpace(blockContext.ParentWord))
      {
         return false;
      }

      return IsParentMatch(item.ClassInfo.Parents, blockContext.ParentWord, item.Text);
   }

   /// <summary>
   /// The catalog entry named <paramref name="word"/> that fits the current block, preferring
   /// one whose parents match and falling back to another entry with the same name elsewhere.
   /// </summary>
   public static PelreniaCompletionData? FindEntry(
      IEnumerable<PelreniaCompletionData> entries,
      string word,
      PelreniaBlockContext blockContext)
   {
      ArgumentNullException.ThrowIfNull(entries);
      ArgumentNullException.ThrowIfNull(word);
      PelreniaCompletionData? fallback = null;
      // Returns the first same-named entry that fits the block; otherwise the first same-named
      // entry seen, so callers can still report where that name belongs.
      foreach (var entry in entries)
      {
         if (!string.Equals(entry.Text, word, StringComparison.OrdinalIgnoreCase))
         {
            continue;
         }

         if (BelongsToBlock(entry, blockContext))
         {
            return entry;
         }

         fallback ??= entry;
      }

      return fallback;
   }

   /// <summary>
   /// Whether <paramref name="firstWord"/> names a class or atom/ion symbol that belongs to
   /// the block line where it stands.
   /// </summary>
   public static bool IsFirstWordValidInContext(
      string firstWord,
      IEnumerable<PelreniaCompletionData> entries,
      PelreniaBlockContext blockContext)
   {
      ArgumentNullException.ThrowIfNull(firstWord);
      ArgumentNullException.ThrowIfNull(entries);
      if (string.IsNullOrEmpty(firstWord))
      {
         return false;
      }

      // Materializes the sequence once because FindEntry and the placeholder lookup both walk it.
      var catalogue = entries as IReadOnlyList<PelreniaCompletionData> ?? entries.ToArray();
      var entry = FindEntry(catalogue, firstWord, blockContext);
      if (entry is not null)
      {
         // A named entry decides alone; an atom symbol that is also a class name never falls
         // through to the placeholder check.
         return BelongsToBlock(entry, blockContext);
      }

      // A word that names no class is still valid when it is an atom symbol and an ion placeholder
      // entry fits this block.
      return _atomSymbols.Contains(firstWord)
             && IonPlaceholderEntries(catalogue).Any(e => BelongsToBlock(e, blockContext));
   }

   private static List<PelreniaCompletionData> IonPlaceholderEntries(
      IReadOnlyList<PelreniaCompletionData> entries)
   {
      // Looks up each placeholder entry by text, keeping the first match and dropping placeholders
      // absent from the catalogue.
      return _ionPlaceholders
         .Select(placeholder => entries.FirstOrDefault(e =>
            string.Equals(e.Text, placeholder, StringComparison.OrdinalIgnoreCase)))
         .OfType<PelreniaCompletionData>()
         .ToList();
   }

   /// <summary>
   /// Human-readable reason when <paramref name="firstWord"/> names a class or atom/ion
   /// symbol but the block line is placed where the model format does not allow it, for
   /// example a root keyword inside a paragraph or a ChemicalLine root outside one.
   /// Returns <c>null</c> when the word is valid for that line.
   /// </summary>
   public static string? GetFirstWordErrorMessage(
      string firstWord,
      IEnumerable<PelreniaCompletionData> entries,
      PelreniaBlockContext blockContext)
   {
      ArgumentNullException.ThrowIfNull(firstWord);
      ArgumentNullException.ThrowIfNull(entries);
      if (string.IsNullOrEmpty(firstWord))
      {
         return null;
      }

      var catalogue = entries as IReadOnlyList<PelreniaCompletionData> ?? entries.ToArray();
      var entry = FindEntry(catalogue, firstWord, blockContext);
      if (entry is not null)
      {
         if (BelongsToBlock(entry, blockContext))
         {
            return null;
         }

         // Collects the parents of every entry with this name, not just the one found, so the
         // message lists every paragraph where the word may go.
         string[] wordParents = catalogue
            .Where(e => string.Equals(e.Text, firstWord, StringComparison.OrdinalIgnoreCase))
            .SelectMany(e => e.ClassInfo.Parents)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
         return BuildWrongParagraphMessage("'" + firstWord + "'", blockContext, wordParents);
      }

      if (_atomSymbols.Contains(firstWord))
      {
         var ionEntries = IonPlaceholderEntries(catalogue);
         if (ionEntries.Count > 0)
         {
            if (ionEntries.Any(e => BelongsToBlock(e, blockContext)))
            {
               return null;
            }

            string[] ionParents = ionEntries
               .SelectMany(e => e.ClassInfo.Parents)
               .Distinct(StringComparer.OrdinalIgnoreCase)
               .ToArray();
            return BuildWrongParagraphMessage(
               "'" + firstWord + "' (atom/ion symbol)",
               blockContext,
               ionParents);
         }
      }

      // Also reached for an atom symbol when the catalogue holds no placeholder entry.
      return "'" + firstWord + "' is not a recognized entry.";
   }

   private static string BuildWrongParagraphMessage(
      string subject,
      PelreniaBlockContext blockContext,
      string[] parents)
   {
      string where = blockContext.Indentation == 0
         ? subject + " cannot be written at the root of the model."
         : subject + " exists but cannot be in the paragraph of '" + GetBlockDisplayName(blockContext) + "'.";
      // An empty parent list means the word is a root class, so the advice is to un-indent it.
      string required = parents.Length == 0
         ? "It should be written at the root of the model (not indented)."
         : "It should be inside the paragraph of: " + string.Join(", ", parents) + ".";
      return where + " " + required;
   }

   private static string GetBlockDisplayName(PelreniaBlockContext blockContext)
   {
      if (!string.IsNullOrWhiteSpace(blockContext.ParentWord))
      {
         return blockContext.ParentWord;
      }

      return "unknown";
   }

   /// <summary>Scores how well an item's text matches the typed query (higher = better).</summary>
   public static int GetMatchQuality(string itemText, string query, bool isFiltering = true)
   {
      ArgumentNullException.ThrowIfNull(itemText);
      ArgumentNullException.ThrowIfNull(query);
      // Scores from 8 down to 1: exact, case-insensitive equal, case-sensitive prefix,
      // case-insensitive prefix, short camel-case, case-sensitive substring, case-insensitive
      // substring, then camel-case; -1 means no match.
      if (query == itemText)
      {
         return 8;
      }

      if (string.Equals(itemText, query, StringComparison.CurrentCultureIgnoreCase))
      {
         return 7;
      }

      if (itemText.StartsWith(query, StringComparison.CurrentCulture))
      {
         return 6;
      }

      if (itemText.StartsWith(query, StringComparison.CurrentCultureIgnoreCase))
      {
         return 5;
      }

      bool? camelCaseMatch = null;
      // For queries of one or two characters, a camel-case hit outranks a plain substring hit. The
      // result is kept so it is not computed twice at the end.
      if (query.Length <= 2)
      {
         camelCaseMatch = CamelCaseMatch(itemText, query);
         if (camelCaseMatch == true)
         {
            return 4;
         }
      }

      if (isFiltering)
      {
         if (itemText.IndexOf(query, StringComparison.CurrentCulture) >= 0)
         {
            return 3;
         }

         if (itemText.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0)
         {
            return 2;
         }
      }

      // Longer queries, or short ones when not filtering, may still match by camel-case, with the
      // lowest score.
      if (camelCaseMatch ?? CamelCaseMatch(itemText, query))
      {
         return 1;
      }

      return -1;
   }

   private static bool CamelCaseMatch(string text, string query)
   {
      // The acronym is the first character plus every later uppercase letter: "ProfileFunctionFT"
      // gives P, F, F, T.
      var acronym = text.AsEnumerable().Take(1).Concat(text.Skip(1).Where(char.IsUpper));
      int index = 0;
      foreach (char element in acronym)
      {
         // Query used up while acronym letters remain: the query is a prefix of the acronym, which
         // counts as a match.
         if (index > query.Length - 1)
         {
            return true;
         }

         if (char.ToUpperInvariant(query[index]) != char.ToUpperInvariant(element))
         {
            return false;
         }

         index++;
      }

      // An acronym shorter than the query fails; an empty text never matches a non-empty query.
      return index >= query.Length;
   }

   /// <summary>
   /// Among the items currently shown by the completion window, the one the cursor will
   /// complete on Tab, or <c>null</c> when nothing shown matches <paramref name="prefix"/>.
   /// </summary>
   public static PelreniaCompletionData? GetBestMatchInContext(
      IReadOnlyList<PelreniaCompletionData> displayedItems,
      string prefix,
      PelreniaBlockContext blockContext,
      int blockBonus = 100)
   {
      ArgumentNullException.ThrowIfNull(displayedItems);
      ArgumentNullException.ThrowIfNull(prefix);
      PelreniaCompletionData? best = null;
      int bestScore = int.MinValue;
      double bestPriority = double.NegativeInfinity;
      foreach (var item in displayedItems)
      {
         int quality = GetMatchQuality(item.Text, prefix);
         if (quality < 0)
         {
            continue;
         }

         // With the default bonus of 100, any item fitting the block beats any item that does not,
         // since match quality never exceeds 8.
         int score = quality + (BelongsToBlock(item, blockContext) ? blockBonus : 0);
         double priority = item.Priority;
         // On equal scores the higher Priority wins; on a full tie the earlier item stays.
         if (score > bestScore || (score == bestScore && priority > bestPriority))
         {
            best = item;
            bestScore = score;
            bestPriority = priority;
         }
      }

      return best;
   }

   /// <summary>Plain text of a class's declarations, used as the tooltip body.</summary>
   public static string CreateDeclarationsText(ClassInfo classInfo)
   {
      ArgumentNullException.ThrowIfNull(classInfo);
      // Declarations are joined with CRLF, one per line.
      return string.Join("\r\n", classInfo.Declaration.Select(x => x.ToString()));
   }

   /// <summary>
   /// Tooltip body for a completion entry: its declarations followed by the paragraph it
   /// belongs to ("none (root of the model)" for root classes), so the reader learns where
   /// the block can go right from the drop-down.
   /// </summary>
   public static string CreateDescriptionText(ClassInfo classInfo)
   {
      ArgumentNullException.ThrowIfNull(classInfo);
      string where = classInfo.Parents.Length == 0
         ? "none (root of the model)"
         : string.Join(", ", classInfo.Parents);
      return CreateDeclarationsText(classInfo) + "\r\n" + "Inside the paragraph of: " + where;
   }

   /// <summary>Wrapped text block with the class declarations, ready to host in a tooltip.</summary>
   public static TextBlock CreateDeclarationsTextBlock(ClassInfo classInfo, double fontSize)
   {
      ArgumentNullException.ThrowIfNull(classInfo);
      return new TextBlock
      {
         Text = CreateDeclarationsText(classInfo),
         FontSize = fontSize,
         TextWrapping = TextWrapping.Wrap,
         MaxWidth = 420
      };
   }

   /// <summary>Wrapped text block with a single declaration, ready to host in a tooltip.</summary>
   public static TextBlock CreateDeclarationTextBlock(DeclarationInfo declaration, double fontSize)
   {
      ArgumentNullException.ThrowIfNull(declaration);
      return new TextBlock
      {
         Text = declaration.ToString(),
         FontSize = fontSize,
         TextWrapping = TextWrapping.Wrap,
         MaxWidth = 420
      };
   }

   /// <summary>Text block showing the class name of a completion entry, without margin or padding.</summary>
   public static TextBlock CreateContentTextBlock(ClassInfo classInfo, double fontSize)
   {
      ArgumentNullException.ThrowIfNull(classInfo);
      return new TextBlock
      {
         Text = classInfo.ObjectClass,
         FontSize = fontSize,
         Margin = new Thickness(0),
         Padding = new Thickness(0)
      };
   }

   /// <summary>
   /// Tooltip text block for a completion entry: its declarations followed by the paragraph
   /// it belongs to, wrapped to a readable width.
   /// </summary>
   public static TextBlock CreateDescriptionTextBlock(ClassInfo classInfo, double fontSize)
   {
      ArgumentNullException.ThrowIfNull(classInfo);
      return new TextBlock
      {
         Text = CreateDescriptionText(classInfo),
         FontSize = fontSize,
         TextWrapping = TextWrapping.Wrap,
         MaxWidth = 420
      };
   }
}

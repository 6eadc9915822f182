namespace Brivirel.ViewModels.Main;

using System.Collections.Generic;
using Brivirel.Models.Basic;

/// <summary>Inserts a new work's own imported records into its model, once the work really exists.</summary>
/// <remarks>
/// A bare import owns nothing — it only proposes; a work owns. So the new work's model is seeded from the
/// exact materialized import: the record must name a data file, and the work must still be active when the
/// insertion starts.
/// </remarks>
internal static class NewWorkModelSeed
  {
    // Files that are never a diffractogram, so they never own an Experimental.
    private static readonly string[] NotData = [".cif", ".sin"];

    /// <summary>
    /// Inserts the new work's data files into its model while the created work is still active.
    /// False when nothing was inserted.
    /// </summary>
    public static async System.Threading.Tasks.Task<bool> SeedAsync(
      IReadOnlyList<string> importedPaths,
      System.Func<IEnumerable<string>, IReadOnlyList<string>> dataFilesAmong,
      System.Func<bool> createdIsActive,
      System.Func<ModelInsertionRequest, System.Threading.Tasks.Task<bool>> insert)
    {
      System.ArgumentNullException.ThrowIfNull(createdIsActive);
      System.ArgumentNullException.ThrowIfNull(insert);
      // The activity check runs before the request is built, so a work that is no longer active
      // produces no insertion.
      var request = createdIsActive() ? Request(importedPaths, dataFilesAmong) : null;
      return request is null ? false : await insert(request);
    }

    /// <summary>
    /// The insertion for a new work: one request for the distinct imported data files.
    /// Null when the import brought no data file, so there is nothing to own.
    /// </summary>
    /// <param name="importedPaths">All materialized destination paths, across however many workspace directories the data and its companions live in.</param>
    /// <param name="dataFilesAmong">
    /// Whichever of the candidate names the accepted materialized import actually owns, resolved from the materialization map.
    /// </param>
    public static ModelInsertionRequest? Request(IReadOnlyList<string> importedPaths, System.Func<IEnumerable<string>, IReadOnlyList<string>> dataFilesAmong)
    {
      System.ArgumentNullException.ThrowIfNull(importedPaths);
      System.ArgumentNullException.ThrowIfNull(dataFilesAmong);
      // Example: "a.xy", "A.XY" and "s.cif" yield only "a.xy", since names compare
      // case-insensitively and .cif/.sin are excluded.
      string[] candidates = [.. importedPaths
        .Where(path => !string.IsNullOrWhiteSpace(path))
        .Select(path => Path.GetFileName(path))
        .OfType<string>()
        .Where(name => name.Length > 0 && !NotData.Contains(Path.GetExtension(name), System.StringComparer.OrdinalIgnoreCase))
        .Distinct(System.StringComparer.OrdinalIgnoreCase)];
      if (candidates.Length == 0)
      {
        return null;
      }

      // Only names the callback confirms become data files; the candidate filter alone does not
      // decide ownership.
      var dataFiles = dataFilesAmong(candidates);
      return dataFiles.Count == 0
        ? null
        : ModelInsertionRequest.ForDataFiles(dataFiles) with
        {
          // Seeding is inserted without a preview.
          Preview = ModelInsertionPreviewPolicy.Never,
          // Seeding lands while that imported tab is still open; the user should stay there, with its Model refreshed.
          StayOnPage = true,
        };
    }
  }

/*
 * Sorts a parameter-file entry keyword into kinds by comparing the whole string to fixed
 * spellings, ignoring case with ordinal rules. Null or any other text gives false.
 */
using System;

namespace Brivirel.Services
{
   /// <summary>
   /// Provides static helpers for identifying specific Pelrenia parameter-file entries
   /// by their leading keyword.
   /// </summary>
   public static class PelreniaEntryHelper
   {
      /// <summary>
      /// Both "Experimental" and "Data" count as an experimental data entry.
      /// </summary>
      public static bool IsExperimentalDataEntry(string entryText) =>
          string.Equals(entryText, "Experimental", StringComparison.OrdinalIgnoreCase) ||
          string.Equals(entryText, "Data", StringComparison.OrdinalIgnoreCase);

      public static bool IsBackgroundFileEntry(string entryText) =>
          string.Equals(entryText, "BackgroundFile", StringComparison.OrdinalIgnoreCase);

      /// <summary>
      /// True for any of the three keywords the two checks above accept, such as "data" or
      /// "BACKGROUNDFILE".
      /// </summary>
      public static bool IsDataFileEntry(string entryText) =>
          IsExperimentalDataEntry(entryText) || IsBackgroundFileEntry(entryText);

      public static bool IsPolynomialOrChebyshevEntry(string entryText) =>
          string.Equals(entryText, "Polynomial", StringComparison.OrdinalIgnoreCase) ||
          string.Equals(entryText, "Chebyshev", StringComparison.OrdinalIgnoreCase);

      public static bool IsRadiationEntry(string entryText) =>
          string.Equals(entryText, "Radiation", StringComparison.OrdinalIgnoreCase);

      public static bool IsMonochromatorTwoThetaEntry(string entryText) =>
          string.Equals(entryText, "MonochromatorTwoTheta", StringComparison.OrdinalIgnoreCase);

      /// <summary>
      /// The whole string must match, so "MonochromatorTwoTheta" is not a Monochromator entry here
      /// and only matches the check above.
      /// </summary>
      public static bool IsMonochromatorEntry(string entryText) =>
          string.Equals(entryText, "Monochromator", StringComparison.OrdinalIgnoreCase);
   }
}

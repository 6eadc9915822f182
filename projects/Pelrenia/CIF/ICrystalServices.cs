using System.Collections.Generic;
using Pelrenia.Objects.Crystallography;
using Pelrenia.Results;

namespace Pelrenia.CIF;

public interface ICrystalServices
{
    void CompleteCrystalInfoFromCell(DBCrystal crystalInfo, Cell cell, ResultsPhase resultPha);

    void CompleteFrom(DBCrystal copyTo, DBCrystal copyFrom);
    void CopyFrom(DBCrystal copyTo, DBCrystal copyFrom);

    /// <summary>Creates the cell from the Crystal.</summary>
    /// <param name="crystalInfo">The crystal contents.</param>
    /// <param name="cell">The created cell.</param>
    /// <param name="resultPha">The results.</param>
    /// <param name="allowNoAtoms">
    /// Allow to have a cell of just parameters and no atoms (useful so far only in some cases of missing information).
    /// </param>
    /// <returns>A null string if it was correct.</returns>
    string? CreateCell(DBCrystal crystalInfo, out Cell? cell, ref ResultsPhase resultPha, double dmin, double dmax, bool allowNoAtoms);

    bool HasAnyData(DBCrystal crystal);
    bool HasCellInfo(DBCrystallographic crystallog);

    bool HasCompleteCrystallographicInfo(DBCrystallographic crystallog);

    /// <summary>Generates a PELRENIA list of hkl.</summary>
    string ReflectionListToPelrenia(
        List<ReflectionHKL> reflections,
        double wavelength,
        double f2Threshold,
        double standardIntensity,
        bool isReflectionHKL);

    bool VerifyCrystalAndTryCorrectIt(DBCrystal crystal);
    bool VerifyCrystalToDataBase(DBCrystal crystal);

    /// <summary>
    /// Builds the cell, reporting only the volume (Å³) and the calculated density (g·cm⁻³). Null on success.
    ///
    /// Exists so a caller can measure a cell without declaring <c>ResultsPhase</c> itself.
    /// </summary>
    public string? MeasureCell(DBCrystal crystalInfo, out double volume, out double density)
    {
        // The outputs start as NaN so every return path, including failure, leaves them defined.
        volume = double.NaN;
        density = double.NaN;

        // A fresh phase is created here, so callers never see or share it.
        ResultsPhase resultPha = new();
        // The dmin and dmax arguments are both 1000, and atoms are required, so a cell with
        // parameters only fails here.
        string? error = CreateCell(crystalInfo, out Cell? cell, ref resultPha, 1000, 1000, false);

        // A null error alone is not enough: the cell or the phase cell may still be missing, and
        // then a generic message is returned.
        if (error is not null || cell is null || resultPha.Cell is null)
            return error ?? "The cell could not be built.";

        // Volume and density are copied separately, so one can stay NaN while the other is set.
        if (resultPha.Cell.Volume.HasValue) volume = resultPha.Cell.Volume.Value;
        if (resultPha.Cell.Density.HasValue) density = resultPha.Cell.Density.Value;

        return null;
    }
}

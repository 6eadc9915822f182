/*
 * Builds a multi-phase text block from crystals: each crystal adds a Phase line with its name, a
 * fixed Scale 0.001 line and its cell text indented two levels.
 */
using Pelrenia.CIF;
using Pelrenia.Objects;
using System.Collections.Generic;

namespace Brivirel.ViewModels.Library;
internal static class CrystalPelreniaTextBuilder
{
	public static string Append(
		string cellSin,
		DBCrystal? crystal,
		bool isFirstOfSelection,
		PelreniaTextServices pelreniaTextServices)
	{
		var c = crystal;
		string cellSinTmp = CifMethods.WriteCellSin(c, true);
		// Checks the new cell text against everything appended so far, keeping identifiers unique
		// across phases.
		cellSinTmp = pelreniaTextServices.VerifyUniqueIdentifiersAndUpdate(cellSin, cellSinTmp);
		cellSin += (isFirstOfSelection ? string.Empty : "\r\n")
			+ "\tPhase \"" + CifMethods.GetCrystalName(c) + "\"" + "\r\n"
			+ "\t\tScale 0.001" + "\r\n"
			+ pelreniaTextServices.ChangeIndentation(cellSinTmp, 2);
		// Runs on the whole accumulated text after every append, not once at the end.
		cellSin = pelreniaTextServices.AddFirstLineNeedVerifyIdentifiersToClipBoard(cellSin);
		return cellSin;
	}

	public static string Build(IReadOnlyList<DBCrystal?> crystals, PelreniaTextServices pelreniaTextServices)
	{
		string cellSin = string.Empty;
		for (int i = 0; i < crystals.Count; i++)
		{
			cellSin = Append(cellSin, crystals[i], i == 0, pelreniaTextServices);
		}
		return cellSin;
	}
}

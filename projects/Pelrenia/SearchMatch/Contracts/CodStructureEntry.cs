/*
 * Holds one structure entry as an immutable positional record of nullable numbers, an atom byte
 * array and text fields.
 */
namespace Pelrenia.SearchMatch.Contracts;
/// <summary>
/// Record equality compares the Atoms array by reference, so two entries holding equal bytes are
/// not equal.
/// </summary>
public sealed record CodStructureEntry(
	int File,
	double? A,
	double? B,
	double? C,
	float? Alpha,
	float? Beta,
	float? Gamma,
	short? Z,
	float? Vol,
	byte[] Atoms,
	string DataBase,
	string Mineral,
	string ChemName,
	string CommonName,
	string Formula,
	string SgHall,
	string Sg,
	short? SgNumber);

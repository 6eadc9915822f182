/*
 * Immutable value holding one atom's symbol, coordinates and occupation as text.
 */
namespace Brivirel.ViewModels.Library;



public sealed record CrystalCardAtom(string Symbol, string X, string Y, string Z, string Occupation);

namespace Pelrenia.SearchMatch;

/// <summary>
/// Simulates the powder diffraction pattern of a structure — the forward counterpart to
/// search-match, which is the inverse of this.
/// </summary>
public interface IDiffractionSimulator
{
}

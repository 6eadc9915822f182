namespace Brivirel.Business.Crystals;

/// <summary>
/// The user's own crystal database (My Crystals), kept in its own database file.
/// </summary>
public interface IMyCrystalsDBBusiness : ICrystalsDBBusiness {
}

namespace Brivirel.Business.Crystals;

/// <summary>
/// The crystal database file, read and written: what <see cref="CrystalsDBBusiness"/> runs its
/// queued work against.
/// </summary>
public interface ICrystalsDBAccess : ICrystalsDBReader, ICrystalsDBWriter {
}

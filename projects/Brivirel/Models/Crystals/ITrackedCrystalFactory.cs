/*
 * Declares a factory contract that builds ITrackedCrystal objects, either from a DBCrystal and
 * dictionary id or from a list array plus index.
 */
using Pelrenia.CIF;

namespace Brivirel.Models.Crystals;

public interface ITrackedCrystalFactory
{
    public ITrackedCrystal CreateManual(DBCrystal dbCrystal, int idDictionary);

    public ITrackedCrystal CreateFromList(DBCrystalToShowInList[] crystalsToShow, int index);
}

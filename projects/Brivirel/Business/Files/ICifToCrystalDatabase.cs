/*
 * Declares how a CIF file is added into a crystal database entry.
 */
using Pelrenia.CIF;

namespace Brivirel.Business.Files;
public interface ICifToCrystalDatabase
{
    void AddCifToDatabase(DBCrystal crystalInfo, string cifFilePath);
}

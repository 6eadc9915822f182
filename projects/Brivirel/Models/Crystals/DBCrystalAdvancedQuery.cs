/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace Brivirel.Models.Crystals
{
    public class DBCrystalAdvancedQuery
    {
        public DBCrystalAdvancedQuery()
        {
        }
    }
}

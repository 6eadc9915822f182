/*
 * A crystal database business type that passes null for all three base constructor arguments and
 * adds no members of its own.
 */
using Microsoft.EntityFrameworkCore;
using Brivirel.Models.Crystals;
using Pelrenia.CIF;
using Pelrenia.Objects.Atoms;

namespace Brivirel.Business.Crystals
{
    public class MyCrystalDBBusiness : CrystalsDBBusiness, IMyCrystalsDBBusiness
    {
        public MyCrystalDBBusiness() : base(null, null, null)
        {
        }
    }
}

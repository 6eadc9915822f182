/*
 * Exposes crystal copying, completion and verification as extension methods on DBCrystal and
 * DBCrystallographic, each forwarding to one static ICrystalServices instance created with the
 * class.
 */
using Pelrenia.Objects.Atoms;
using Pelrenia.Objects.Crystallography;

namespace Pelrenia.CIF
{	public static class CrystalMethods
	{	private static readonly ICrystalServices crystalServices = new CrystalServices();

        public static DBCrystal CopyFrom(this DBCrystal copyTo, DBCrystal copyFrom)
        {	crystalServices.CopyFrom(copyTo, copyFrom);
			// Returns the same target it filled, so the call can be chained or used in an
			// expression.
			return copyTo;
        }

		public static DBCrystal Clone(this DBCrystal copyFrom)
		{	DBCrystal copied = new DBCrystal();
			crystalServices.CopyFrom(copied, copyFrom);
			return copied;
		}	

		public static void CompleteFrom(this DBCrystal copyTo, DBCrystal copyFrom)
		{	crystalServices.CompleteFrom(copyTo,copyFrom);
        }

		public static bool VerifyCrystalToDataBase(this DBCrystal crystal)
		{	return crystalServices.VerifyCrystalToDataBase(crystal);
		}

		public static bool VerifyCrystalAndTryCorrectIt(this DBCrystal crystal)
		{	return crystalServices.VerifyCrystalAndTryCorrectIt(crystal);
		}

		public static bool HasAnyData(this DBCrystal crystal)
		{	return crystalServices.HasAnyData(crystal);
		}

		public static bool HasCompleteCrystallographicInfo(this DBCrystallographic crystallog)
		{	return crystalServices.HasCompleteCrystallographicInfo(crystallog);
		}


	}


}

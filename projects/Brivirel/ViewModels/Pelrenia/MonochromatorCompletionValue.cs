using System.Collections.Generic;
using Pelrenia.Basic;
using Pelrenia.Math;

namespace Brivirel.ViewModels.Pelrenia
{
    /// <summary>
    /// One installed monochromator as a keyword value, with the matching two theta in degrees. The
    /// angle comes from the Pelrenia Math diffraction methods.
    /// </summary>
    public readonly record struct MonochromatorCompletionValue(MonochromatorInfo Info,
                                                               double TwoTheta,
                                                               double CosTwoTheta);

    /// <summary>
    /// The value space of the monochromator option: every installed monochromator at one
    /// wavelength.
    /// </summary>
    public static class MonochromatorCompletionValues
    {
        /// <summary>
        /// The installed monochromators in their list order, each with its two theta where the
        /// wavelength reaches it; crystals the wavelength cannot reach are left out.
        /// </summary>
        public static IReadOnlyList<MonochromatorCompletionValue> ForWavelength(double lambda)
        {
            // Capacity is the installed count, the most entries the list can hold.
            List<MonochromatorCompletionValue> values = new(MonochromatorList.Monochromators.Length);

            foreach (MonochromatorInfo monochromator in MonochromatorList.Monochromators)
            {
                double twoTheta = DiffractionMethods.Calcule2ThetaBragg(monochromator.D, lambda);
                // A crystal whose spacing the wavelength cannot satisfy gives no finite angle;
                // such entries are skipped, so the list can be shorter than the installed list or
                // empty.
                if (double.IsNaN(twoTheta) || double.IsInfinity(twoTheta))
                    continue;

                // Two theta is in degrees, so it is converted to radians first; for example 90
                // degrees gives a cosine of about zero.
                double cosTwoTheta = System.Math.Cos(twoTheta * System.Math.PI / 180.0);
                values.Add(new MonochromatorCompletionValue(monochromator, twoTheta, cosTwoTheta));
            }

            return values;
        }
    }
}

using Pelrenia.Basic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Diffractometer
{
    /// <summary>
    /// Wavelength source backed by the X-ray emission lines in
    /// <c>Pelrenia.Basic</c>'s <see cref="RadiationList"/>.
    /// Anodes the list does not carry answer <c>null</c>.
    /// </summary>
    public sealed class RadiationListWavelengthTable : IWavelengthTable
    {
        /// <summary>
        /// Holds only the anodes whose names parse as a RadiationList.AnodeTube; it is filled once
        /// in the constructor and never changes afterwards.
        /// </summary>
        public IReadOnlyList<AnodeMaterial> AvailableAnodes { get; }

        /// <summary>The emission line of one anode, or null when the list does not carry it.</summary>
        private static RadiationInfo? Line(RadiationList.AnodeTube tube, RadiationList.Klist line)
        {
            // This is a linear scan over the whole list, and the first entry matching both tube
            // and line wins, so a duplicate entry later in the list is never seen.
            foreach (var radiation in RadiationList.Radiations)
            {
                if (radiation.Anode == tube && radiation.K == line)
                    return radiation;
            }
            return null;
        }

        /// <summary>
        /// The anode is matched to the tube by enum name, so an AnodeMaterial spelled differently
        /// from its AnodeTube counterpart answers null.
        /// </summary>
        public Wavelengths Find(AnodeMaterial anode)
        {
            if (!Enum.TryParse<RadiationList.AnodeTube>(anode.ToString(), out var tube))
                return null;

            var k1 = Line(tube, RadiationList.Klist.ALPHA1);
            // K-alpha1 is the only required line; without it the anode counts as unknown. K-alpha2
            // and K-beta may each come back null.
            if (k1 == null) return null;
            var k2 = Line(tube, RadiationList.Klist.ALPHA2);
            var kb = Line(tube, RadiationList.Klist.BETA);
            return new Wavelengths(
                KAlpha1A: k1.Value.Lambda,
                KAlpha2A: k2?.Lambda, KAlpha2Ratio: k2?.Intensity,
                KBetaA: kb?.Lambda);
        }
        public RadiationListWavelengthTable()
        {
            var available = new List<AnodeMaterial>();
            // This uses the same name-parse test as Find, so an anode listed here can still answer
            // null from Find when the list has no ALPHA1 entry for it.
            available.AddRange(Enum.GetValues<AnodeMaterial>().Where(a => Enum.TryParse<RadiationList.AnodeTube>(a.ToString(), out var _)));

            AvailableAnodes = available.AsReadOnly();
        }
    }
}

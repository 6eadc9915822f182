using System.Linq;
using Pelrenia.Results;

namespace Brivirel.Models.Results
{
    /// <summary>
    /// One thermal bond, prepared for showing: the centre and neighbour labels, the symmetry code, the model, the distance
    /// and its corrections, the rider, the Hirshfeld difference and tolerance, and the bond's notes.
    /// The raw ResultsThermalBond is one property away.
    /// </summary>
    public class ThermalBondResultsToShow
    {
        public ThermalBondResultsToShow(ResultsThermalBond bond)
        {
            Value = bond;
        }

        public ResultsThermalBond Value { get; }

        /// <summary>The centre's label.</summary>
        public string Central => Value.CentralLabel;

        /// <summary>The neighbour's label.</summary>
        public string Neighbor => Value.NeighborLabel;

        /// <summary>The symmetry code.</summary>
        public string Symmetry => Value.Symmetry;

        public string Model => Value.Model.ToString();

        /// <summary>
        /// Distance, corrected, riding and differential values use the thermal format, so each may
        /// render empty like the other thermal texts.
        /// </summary>
        public string DistanceText => ResultsNumberText.Thermal(Value.Distance);
        public string CorrectedText => ResultsNumberText.Thermal(Value.Corrected);

        public string RidingText => ResultsNumberText.Thermal(Value.RidingCorrected);

        /// <summary>The rider's label.</summary>
        public string Rider => Value.RiderLabel;

        public string DifferentialText => ResultsNumberText.Thermal(Value.CorrectedDifferential);
        public string HirshfeldText => ResultsNumberText.Thermal(Value.HirshfeldDelta);
        /// <summary>
        /// The tolerance shows five decimals, finer than the other values, since it is compared
        /// directly with the Hirshfeld difference.
        /// </summary>
        public string ToleranceText => ResultsNumberText.Finite(Value.HirshfeldTolerance, "F5");

        /// <summary>The bond's note, its static hint, and a failed Hirshfeld test.</summary>
        public string Note =>
            string.Join("; ", new[]
            {
                Value.Note,
                Value.StaticHint,
                Value.HirshfeldPassed == false ? "fails the Hirshfeld test" : null
            }.Where(n => !string.IsNullOrEmpty(n)));
    }
}

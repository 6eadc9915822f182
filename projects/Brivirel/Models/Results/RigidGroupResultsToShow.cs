using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Pelrenia.Results;

namespace Brivirel.Models.Results
{
    /// <summary>
    /// One rigid group, prepared for showing: the centre and its members, the shared anions, the Pauling strength, the
    /// translation, libration and screw parameters, the fit quality, what the fit could not decide, and its notes.
    /// The raw ResultsRigidGroup is one property away.
    /// </summary>
    public class RigidGroupResultsToShow
    {
        public RigidGroupResultsToShow(ResultsRigidGroup group)
        {
            Value = group;

            // Only the within-polyhedron model carries full T, L and S lists; the other models
            // show a single libration value each and no screw.
            bool withinAn = group.Model == ThermalBondModel.Within_An_Polyhedron;
            TranslationText = withinAn ? Join(group.T) : ResultsNumberText.Thermal(group.LibrationT);
            LibrationText = withinAn ? Join(group.L) : ResultsNumberText.Thermal(group.LibrationL);
            ScrewText = withinAn ? Join(group.S) : string.Empty;

            // A group with no weak-test violations adds null here, which the filter below drops
            // along with an empty note.
            IEnumerable<string> notes = [group.Note,
                group.WeakTestViolations.Count > 0 ? "weak test: U of " + string.Join(" ", group.WeakTestViolations) + " below the cation" : null];
            // Notes are joined with "; " so an empty result means there is nothing to show.
            Note = string.Join("; ", notes.Where(n => !string.IsNullOrEmpty(n)));
        }

        public ResultsRigidGroup Value { get; }

        public string Central => Value.CentralLabel;
        public string Model => Value.Model.ToString();
        public string Members => string.Join(" ", Value.MemberLabels);

        /// <summary>The shared anions of the group.</summary>
        public string Shared => string.Join(" ", Value.SharedAnions);

        public string PaulingStrengthText => ResultsNumberText.Finite(Value.PaulingStrength, "F3");

        public string TranslationText { get; }
        public string LibrationText { get; }
        public string ScrewText { get; }

        public string FitWRText => ResultsNumberText.Finite(Value.FitWR, "F4");

        /// <summary>
        /// Shown as data count over parameter count, e.g. "24/12", in invariant culture.
        /// </summary>
        public string DataParametersText => string.Create(CultureInfo.InvariantCulture, $"{Value.DataCount}/{Value.TlsParameterCount}");

        /// <summary>The parameters the fit could not decide for this group.</summary>
        public string Indeterminate => string.Join(" ", Value.Indeterminate);

        public string Note { get; }

        /// <summary>
        /// Quantities that render as empty text are dropped so the join has no double spaces.
        /// </summary>
        private static string Join(IEnumerable<ThermalQuantity> quantities) =>
            string.Join(" ", quantities.Select(ResultsNumberText.Thermal).Where(t => t.Length > 0));
    }
}

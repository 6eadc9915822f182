using System;
using System.Globalization;

namespace Pelrenia.Runs
{
    /// <summary>
    /// The result of the persistence decision: what to do with the run's results.
    /// </summary>
    public sealed record WorkRunPersistenceDecision(
        bool SaveInscription,
        string InscriptionNotSavedReason,
        bool RecordQuality,
        string QualityNotRecordedReason,
        float Chi2,
        float? Rwp);

    /// <summary>
    /// Decides what to do with a run's results based on its completion and mode,
    /// without hidden side effects. The decision to save and to record quality depends on
    /// independent conditions: a refinement mode may produce an inscription with an
    /// experimental <c>Rwp</c>, even when the final quality is not recordable.
    /// </summary>
    public sealed class WorkRunPersistence : IWorkRunPersistence
    {
        /// <summary>
        /// Reason for not saving an inscription in a run mode that produces none.
        /// </summary>
        public const string NoInscriptionModeReason =
            "this run mode does not produce an inscription";

        /// <summary>
        /// Reason for not recording quality in a run mode that computes no results.
        /// </summary>
        public const string NoResultsModeReason =
            "this run mode does not compute results";

        /// <summary>
        /// Reason for not recording quality when the marathon was cancelled by the user and
        /// the best cycle could not be recalculated.
        /// </summary>
        public const string BestCycleNotRecomputedReason =
            "the run was cancelled and the best cycle could not be recalculated: the inscription keeps its values, without chi2 or Rwp";

        public WorkRunPersistenceDecision Decide(WorkRunFacts facts)
        {
            ArgumentNullException.ThrowIfNull(facts);

            // A run cancelled by the user whose best cycle could not be recalculated keeps its
            // final state; only its quality (chi2 and Rwp) is not recorded. Its inscription
            // goes through the same path as the others: the inscription of a mode that
            // produces one is saved when the engine returned it.
            var commonRefusal = CommonRefusal(facts);
            // All four facts must hold: a run that did not complete or raised an internal
            // exception falls back to the common refusals even when the best cycle was not
            // recalculated.
            var bestCycleNotRecomputed = facts.BestCycleNotRecomputed
                && facts.CanceledByUser
                && facts.Completed
                && facts.InternalExceptionCount == 0;
            // In that case the common refusal is skipped for the inscription, so a cancelled run
            // still saves its inscription when the mode produces one and the engine returned it.
            var inscriptionRefusal = bestCycleNotRecomputed
                ? InscriptionRefusal(facts)
                : commonRefusal ?? InscriptionRefusal(facts);
            // Quality is refused with its own reason rather than the common one, so the caller can
            // tell this case apart.
            var qualityRefusal = bestCycleNotRecomputed
                ? BestCycleNotRecomputedReason
                : commonRefusal ?? QualityRefusal(facts);

            // Chi2 and Rwp are always carried, even when refused; an infinite or NaN Rwp becomes
            // null, while chi2 is cast as is and may be NaN or infinite.
            return new WorkRunPersistenceDecision(
                SaveInscription: inscriptionRefusal is null,
                InscriptionNotSavedReason: inscriptionRefusal,
                RecordQuality: qualityRefusal is null,
                QualityNotRecordedReason: qualityRefusal,
                Chi2: (float)facts.Chi2,
                Rwp: double.IsFinite(facts.Rwp) ? (float)facts.Rwp : null);
        }

        /// <summary>
        /// Refusal conditions common to the inscription and to the quality.
        /// </summary>
        private static string CommonRefusal(WorkRunFacts facts)
        {
            // Checked first, so an incomplete run reports that reason even if it also has errors
            // or exceptions.
            if (!facts.Completed)
            {
                // For example "the run did not complete: timeout"; a blank reason adds nothing
                // after the colon.
                return "the run did not complete" +
                    (string.IsNullOrWhiteSpace(facts.NotCompletedReason)
                        ? string.Empty
                        : ": " + facts.NotCompletedReason);
            }

            if (facts.ErrorCount > 0)
            {
                // Invariant culture keeps the count's digits independent of the user's locale.
                return string.Create(CultureInfo.InvariantCulture, $"the inscription has {facts.ErrorCount} error(s)");
            }

            if (facts.InternalExceptionCount > 0)
            {
                return "the engine raised an internal exception";
            }

            return null;
        }

        /// <summary>
        /// Refusal to save an inscription: it depends on the mode and on the inscription
        /// being present.
        /// </summary>
        private static string InscriptionRefusal(WorkRunFacts facts)
        {
            // Mode is checked before presence, so a mode without inscriptions reports the mode
            // reason even when text was returned.
            if (!WorkRunModes.ProducesInscription(facts.Mode))
            {
                return NoInscriptionModeReason;
            }

            if (!facts.HasFinalInscription)
            {
                return "the engine returned no inscription";
            }

            return null;
        }

        /// <summary>
        /// Refusal to record the quality: it depends on the mode and on the metrics being
        /// recordable. When it applies alone, an inscription produced in the same run may be
        /// saved.
        /// </summary>
        private static string QualityRefusal(WorkRunFacts facts)
        {
            if (!WorkRunModes.ProducesResults(facts.Mode))
            {
                return NoResultsModeReason;
            }

            // Divergence and cancellation refuse quality only; the inscription still follows its
            // own refusal path.
            if (facts.Diverged)
            {
                return "the refinement diverged";
            }

            if (facts.CanceledByUser)
            {
                return "the run was cancelled";
            }

            // Zero, negative, NaN and infinite chi2 are all refused.
            if (!double.IsFinite(facts.Chi2) || facts.Chi2 <= 0)
            {
                return "chi2 is not a finite positive number";
            }

            return null;
        }
    }
}

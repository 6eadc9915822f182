/*
 * Drives an interpreter that runs refinement text in a one-letter mode, and after each run copies
 * its χ², SSR, errors and last-run info into properties that later steps read. When the
 * interpreter reports parameter problems, ResolveBlockedIndirectAsync loops: it reads the latest
 * problem list, edits the text through ApplyIndirectProblemRecoveryAsync, and reruns in 'W' mode.
 * Early attempts only nudge values; later ones fix variables as literals. Edits pass through
 * AdjustProblemParametersKeepingRigidBodies so rigid members follow. Fixed keys and anchors
 * persist across runs until ResetRefinementMemory, and test entry points install run options and
 * temporary hooks that are cleared in finally blocks.
 */
using System.Runtime.CompilerServices;
using BaseLibrary.DependencyInjection;
using Pelrenia.Analysis;
using Pelrenia.Objects;


namespace Pelrenia.Telchar
{
    public sealed partial class Telchar : ITelchar
    {
        /// <summary>
        /// One interpreter is shared by every call, and each run overwrites its state, so readers
        /// such as IsProblemPresentAt and the χ² properties describe only the most recent
        /// ExecuteAsync or ComputeParameterImpactAsync.
        /// </summary>
        private readonly Pelrenia.Interpreter.Interpreter interpreter;
        private readonly IPelreniaTextServices textServices;

        private const double Chi2ImprovementTolerance = 1e-06;
        private const int MaxRecoveryPasses = 20;
        private const int IndefiniteEntryNoGainPatience = 2;
        private const double IndefiniteEntryChi2GainThreshold = 0.03;
        private const double RecoveryChi2ImprovementThreshold = 0.03;
        private const double RecoveryChi2WorseningTolerance = 0.03;
        private const int MaxIndirectRecoveryAttempts = 20;
        private const int GentleIndirectRecoveryAttempts = 10;
        private const int CorrelationOscillationCap = 3;
        /// <summary>
        /// Has no initializer here, so it holds false unless a static constructor assigns it.
        /// </summary>
        private static readonly bool EnableHighCorrelationDemotion;
        private const int MaxAblationProbes = 12;
        private const double UisoPhysicalMin = 0.001;
        private const double UisoPhysicalMax = 0.05;
        /// <summary>
        /// The bounds lie outside the physical range on both sides: 0.0005 is below 0.001 and 0.075
        /// is above 0.05.
        /// </summary>
        private const double UisoLowerBound = 0.0005;
        private const double UisoUpperBound = 0.07500000000000001;
        private const double OccupancyUpperBound = 1d;
        /// <summary>
        /// Each quality limit has a looser partner further down: χ² 3 against 5, whiteness 0.5
        /// against 0.3, and peak-structure 0.5 against 0.2.
        /// </summary>
        private const double MaxAcceptableChi2 = 3d;
        private const double MinWhiteness = 0.5;
        private const double MinNoPeakStructure = 0.5;
        private const double GofAcceptable = 5d;
        private const double MinWhitenessAcceptable = 0.3;
        private const double MinNoPeakStructureTolerant = 0.2;
        private const double TinyPeakEsdRatio = 0.5;
        private const double RemovalNoiseSigma = 3d;
        private const double InclusionNoiseSigma = 4d;
        private const double NewPeakMinSeparation = 0.1;
        private const int MaxPeakListPasses = 3;
        private const int MaxPhasesForPreferredOrientation = 3;
        private const double PreferredOrientationChi2GainThreshold = 0.15;
        private const double PreferredOrientationGrowthGainThreshold = 0.01;
        private const int PreferredOrientationMinParametersForGainCheck = 3;
        private const int MaxPreferredOrientationGrowthSteps = 5;
        private const double PreferredOrientationWindow = 0.35;
        private const double PreferredOrientationMisfitSigma = 5d;
        private const double PreferredOrientationMisfitRelative = 0.25;
        private const double PreferredOrientationMisfitStrong = 0.5;
        private const int MaxPreferredOrientationCompetitors = 3;
        private const int MaxPreferredOrientationSizingAttempts = 2;
        private const double AsymmetryInnerFactor = 0.3;
        private const double AsymmetryOuterFactor = 2d;
        private const double AsymmetryFlankSigma = 3d;
        private const int AsymmetryMinPeaks = 3;
        private const double AsymmetryAngleLenience = 0.6;
        private const double AsymmetryChi2GainThreshold = 0.01;
        private const double UisoToUanisChi2WorseningTolerance = 0.05;
        private const double TruncationLoosenSigma = 3d;
        private const double TruncationTargetSigmaFactor = 1d;
        private const double TruncationCutoffFloor = 1e-06;
        private const double TruncationCutoffCeil = 0.01;
        private const double TruncationCutoffTightenSlack = 2d;
        private const double TruncationProfileXMaxFloor = 1d;
        private const double TruncationProfileXMaxSafety = 1.15;
        private const double TruncationWallTightenSlack = 2d;
        private const int TruncationWallBisectIterations = 8;
        private const double TruncationBackgroundQuantile = 0.1;
        private const double TruncationMinRelativeChange = 0.05;
        private const double TruncationChi2GainThreshold = 0.01;
        private const double TruncationChi2WorsenTolerance = 0.005;
        private const double TruncationConvolutionFloor = 2d;
        private const double TruncationConvolutionCap = 30d;
        private const double TruncationConvolutionProbeDeposit = 20d;
        private const double TruncationConvolutionLocalNoiseFactor = 1d;
        private const int TruncationConvolutionScanSteps = 6;

        private string workName;
        private Action<TelcharLiveUpdate> onParameterRefined;
        private bool refineInstrumentParameters;
        private bool isLatticeStandard;
        private bool processPreferredOrientation;
        private bool profileInExperimental;
        private bool profileFitOnlyScale;
        private int restartCount;
        private Action<StartingPointProbe> onStartingPointProbe;
        private Func<int, int, bool> walkDivergedForTest;
        private Func<string, string> jointVetoForTest;

        /// <summary>
        /// Used as the box multiple of the default EsdBoxPerturbation when no perturbation is
        /// supplied.
        /// </summary>
        internal const double RestartEsdMultiple = 3d;
        internal const double SpreadChi2Significance = 4d;

        private readonly ITelcharRestartPerturbation restartPerturbation;
        private readonly IStartingPointSpreadAnalyzer spreadAnalyzer;

        internal const int StartRepairRounds = 5;

        /// <summary>
        /// Passes null, so the internal constructor falls back to
        /// EsdBoxPerturbation(RestartEsdMultiple).
        /// </summary>
        public Telchar() : this(null)
        {
        }

        /// <summary>
        /// Keys are (zero-based line, index in line), matching ProblemAdjust lines minus one.
        /// Filled by recovery in fix mode with every adjusted key, literals included, and kept
        /// across runs until ResetRefinementMemory.
        /// </summary>
        private readonly HashSet<(int, int)> problematic = new HashSet<(int, int)>();
        /// <summary>
        /// Entries are matched by entry name (case-insensitive), occurrence and order rather than
        /// by line position, so refreshing an anchor replaces its entry instead of adding a
        /// duplicate.
        /// </summary>
        private readonly List<TelcharTextTools.ParameterAnchor> recoveryFixedLog = new List<TelcharTextTools.ParameterAnchor>();
        private readonly HashSet<int> saturatedIndefiniteLines = new HashSet<int>();
        private readonly Dictionary<int, double> indefiniteBestReducedChi2 = new Dictionary<int, double>();
        private readonly Dictionary<int, int> indefiniteNoGainStreak = new Dictionary<int, int>();
        private readonly HashSet<(int, int)> correlationDemoted = new HashSet<(int, int)>();
        private readonly Dictionary<(int, int), int> correlationStreak = new Dictionary<(int, int), int>();
        private readonly HashSet<(int, int)> correlationPersistent = new HashSet<(int, int)>();

        private bool refineU = true;
        private bool runFinalMarathon = true;
        private bool enforcePhysicalDisplacement = true;
        private bool convertUisoToUanis = true;

        /// <summary>
        /// NaN until the first run; ResolveChangeDirectionAsync treats a NaN χ² as a failed
        /// direction.
        /// </summary>
        internal double Chi2 { get; private set; } = double.NaN;

        internal double Ssr { get; private set; } = double.NaN;

        /// <summary>
        /// Replaced with a new list after each run, never appended to.
        /// </summary>
        internal IReadOnlyList<Error> Errors { get; private set; } = Array.Empty<Error>();

        internal Telchar(ITelcharRestartPerturbation restartPerturbation)
        {
            // A null perturbation is replaced by the ESD box default.
            this.restartPerturbation = restartPerturbation ?? new EsdBoxPerturbation(RestartEsdMultiple);
            // Each service comes from the constant container, and the concrete default is used
            // when resolution yields null.
            spreadAnalyzer = Locator.ConstantContainer.Resolve<IStartingPointSpreadAnalyzer>() ?? new StartingPointSpreadAnalyzer();
            interpreter = new Pelrenia.Interpreter.Interpreter();
            interpreter.SetFunctionLimitReader(true);
            // Installs a progress handler that discards every report.
            interpreter.SetProgressNotification(new Progress<PelreniaProgressArgument>(_ => { }));
            textServices = Locator.ConstantContainer.Resolve<IPelreniaTextServices>() ?? new PelreniaTextServices();
        }

        internal void SetMaxDegreeOfParallelism(int value)
        {
            interpreter.SetMaxDegreeOfParallelism(value);
        }

        internal LastRunInfo LastRun { get; private set; }

        /// <summary>
        /// False before any run, when LastRun is still null.
        /// </summary>
        internal bool LastRunDiverged => LastRun?.Diverged ?? false;

        /// <summary>
        /// Exposes the live set, so later recovery additions show through the same reference.
        /// </summary>
        internal IReadOnlyCollection<(int, int)> ProblematicParameters => problematic;

        /// <summary>
        /// Clears all eight recovery and correlation collections but leaves run options, χ², SSR,
        /// errors and LastRun as they are.
        /// </summary>
        public void ResetRefinementMemory()
        {
            problematic.Clear();
            saturatedIndefiniteLines.Clear();
            indefiniteBestReducedChi2.Clear();
            indefiniteNoGainStreak.Clear();
            correlationDemoted.Clear();
            correlationStreak.Clear();
            correlationPersistent.Clear();
            recoveryFixedLog.Clear();
        }

        public void SetWorkFolder(string folder, string name)
        {
            // The name is kept locally as well as forwarded to the interpreter.
            workName = name;
            interpreter.SetWorkFolder(folder, name);
        }

        /// <summary>
        /// Cancellation during the run calls ExecuteCancel; the second check then throws before any
        /// property is updated, so a cancelled run never replaces χ², SSR, errors or LastRun.
        /// </summary>
        internal async Task<string> ExecuteAsync(string text, char mode, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (cancellationToken.Register(() => interpreter.ExecuteCancel()))
            {
                await interpreter.ExecuteTaskAsync(mode, text).ConfigureAwait(false);
            }
            cancellationToken.ThrowIfCancellationRequested();

            // When the interpreter yields no text, the input text is returned unchanged.
            string result = interpreter.GetSinText() ?? text;
            Chi2 = interpreter.GetChi2();
            Ssr = interpreter.GetSsr();
            Errors = interpreter.GetErrors().ToList();
            LastRun = interpreter.GetLastRunInfo();
            return result;
        }

        /// <summary>
        /// Runs in mode 'D' and updates the same properties as ExecuteAsync, but returns the impact
        /// list instead of the output text, or an empty array when the interpreter gives none.
        /// </summary>
        internal async Task<IReadOnlyList<ParameterImpact>> ComputeParameterImpactAsync(string text, CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(text);
            cancellationToken.ThrowIfCancellationRequested();
            using (cancellationToken.Register(() => interpreter.ExecuteCancel()))
            {
                await interpreter.ExecuteTaskAsync('D', text).ConfigureAwait(false);
            }
            cancellationToken.ThrowIfCancellationRequested();

            Chi2 = interpreter.GetChi2();
            Ssr = interpreter.GetSsr();
            Errors = interpreter.GetErrors().ToList();
            LastRun = interpreter.GetLastRunInfo();
            return interpreter.GetParameterImpact() ?? Array.Empty<ParameterImpact>();
        }

        /// <summary>
        /// Returns the edited text and true when some edit took effect, otherwise the input text
        /// and false. Increase/Decrease problems are tried first; a Change problem is handled only
        /// when no such edit took effect.
        /// </summary>
        private async Task<(string, bool)> ApplyIndirectProblemRecoveryAsync(string text, IReadOnlyList<ParameterProblem> problems, bool fixVariables, TelcharRecoveryEpisode episode, CancellationToken cancellationToken)
        {
            string current = text;
            var untouchable = TelcharTextTools.UntouchableParameters(textServices, current);
            if (untouchable.Count > 0)
            {
                var touchable = new List<ParameterProblem>(problems.Count);
                foreach (ParameterProblem problem in problems)
                {
                    // Untouchable keys are zero-based while ParameterProblem.Line is one-based,
                    // hence the minus one. Skipped problems are recorded on the episode with their
                    // reason.
                    if (untouchable.TryGetValue((problem.Line - 1, problem.IndexInLine), out TelcharTextTools.UntouchedReason reason))
                    {
                        episode.AddUntouched(DescribeParameter(current, problem.Line - 1, problem.IndexInLine), TelcharTextTools.DescribeUntouchedReason(reason));
                    }
                    else
                    {
                        touchable.Add(problem);
                    }
                }
                problems = touchable;
            }

            var adjusts = new List<TelcharTextTools.ProblemAdjust>();
            // Fix mode adjusts every Increase and Decrease problem; Change problems are not
            // adjusted in this branch.
            if (fixVariables)
            {
                foreach (ParameterProblem problem in problems)
                {
                    if (problem.Action is ParameterProblemAction.Increase or ParameterProblemAction.Decrease)
                    {
                        adjusts.Add(new TelcharTextTools.ProblemAdjust(problem.Line, problem.IndexInLine, problem.Value, problem.Action, problem.IsLiteral));
                    }
                }
            }
            else
            {
                // Gentle mode makes at most two nudges: the lowest-valued Increase and the
                // highest-valued Decrease. With Increase values 0.2 and 0.5, only 0.2 is raised.
                ParameterProblem lowest = problems
                    .Where(p => p.Action == ParameterProblemAction.Increase)
                    .OrderBy(p => p.Value)
                    .FirstOrDefault();
                if (lowest is not null)
                {
                    adjusts.Add(new TelcharTextTools.ProblemAdjust(lowest.Line, lowest.IndexInLine, lowest.Value, ParameterProblemAction.Increase, lowest.IsLiteral));
                }

                ParameterProblem highest = problems
                    .Where(p => p.Action == ParameterProblemAction.Decrease)
                    .OrderByDescending(p => p.Value)
                    .FirstOrDefault();
                if (highest is not null)
                {
                    adjusts.Add(new TelcharTextTools.ProblemAdjust(highest.Line, highest.IndexInLine, highest.Value, ParameterProblemAction.Decrease, highest.IsLiteral));
                }
            }

            if (adjusts.Count > 0)
            {
                var (adjustedText, adjustedKeys) = AdjustProblemParametersKeepingRigidBodies(current, adjusts, fixVariables);
                // An empty key list means nothing was edited, so control falls through to the
                // Change handling below.
                if (adjustedKeys.Count > 0)
                {
                    current = adjustedText;
                    // Literal keys are values that were already literals: in fix mode they are
                    // only refreshed in the log and reported as nudges, while the remaining keys
                    // are logged and reported as newly fixed.
                    HashSet<(int, int)> literalKeys = LiteralAdjustKeys(adjusts);
                    if (fixVariables)
                    {
                        foreach ((int, int) key in adjustedKeys)
                        {
                            // Every adjusted key goes into the problematic set, literal or not.
                            problematic.Add(key);
                        }
                        LogRecoveryFixed(current, adjustedKeys.Where(k => !literalKeys.Contains(k)));
                        episode.AddFixed(adjustedKeys
                            .Where(k => !literalKeys.Contains(k))
                            .Select(k => DescribeParameter(current, k.Item1, k.Item2)));
                    }
                    // Refresh only updates anchors already in the log, so literals never add new
                    // entries here.
                    RefreshRecoveryFixedValues(current, adjustedKeys.Where(literalKeys.Contains));
                    foreach ((int, int) key in adjustedKeys)
                    {
                        // In gentle mode every adjusted key is a nudge; in fix mode only the
                        // literal ones are.
                        if (!fixVariables || literalKeys.Contains(key))
                        {
                            episode.AddNudge(DescribeParameter(current, key.Item1, key.Item2), literalKeys.Contains(key));
                        }
                    }
                    return (current, true);
                }
            }

            // Only the first Change problem is handled per call.
            ParameterProblem changeDirection = problems.FirstOrDefault(p => p.Action == ParameterProblemAction.Change);
            if (changeDirection is not null)
            {
                var (resolvedText, changed) = await ResolveChangeDirectionAsync(current, changeDirection, fixVariables, episode, cancellationToken).ConfigureAwait(false);
                return (resolvedText, changed);
            }
            return (current, false);
        }

        /// <summary>
        /// The rigid-member rewrite runs only when some key was adjusted and the text really
        /// differs, so a no-op edit leaves the text untouched.
        /// </summary>
        internal (string, List<(int, int)>) AdjustProblemParametersKeepingRigidBodies(string text, IReadOnlyList<TelcharTextTools.ProblemAdjust> problems, bool fixAsLiteral)
        {
            var (adjustedText, adjustedKeys) = TelcharTextTools.AdjustProblemParameters(textServices, text, problems, fixAsLiteral);
            if (adjustedKeys.Count > 0 && !string.Equals(adjustedText, text, StringComparison.Ordinal))
            {
                adjustedText = interpreter.RewriteRigidMembersForEditedText(adjustedText);
            }
            return (adjustedText, adjustedKeys);
        }

        internal static HashSet<(int, int)> LiteralAdjustKeys(IEnumerable<TelcharTextTools.ProblemAdjust> adjusts)
        {
            return adjusts
                .Where(a => a.IsLiteral)
                .Select(a => (a.Line - 1, a.IndexInLine))
                .ToHashSet();
        }

        /// <summary>
        /// Tries both directions from the same base text with two 'W' runs and keeps one.
        /// Afterwards the χ² and problem state belong to the decrease run, whichever side is kept.
        /// Returns the kept run's output text, not the edited input.
        /// </summary>
        private async Task<(string, bool)> ResolveChangeDirectionAsync(string text, ParameterProblem problem, bool fixVariables, TelcharRecoveryEpisode episode, CancellationToken cancellationToken)
        {
            var (upText, upKeys) = AdjustProblemParametersKeepingRigidBodies(text, new[] { new TelcharTextTools.ProblemAdjust(problem.Line, problem.IndexInLine, problem.Value, ParameterProblemAction.Increase, false) }, fixVariables);
            string upRun = await ExecuteAsync(upText, 'W', cancellationToken).ConfigureAwait(false);
            // A direction resolves only if the run did not diverge, produced a χ², and no longer
            // reports a problem at this position.
            bool upResolves = !LastRunDiverged && !double.IsNaN(Chi2) && !IsProblemPresentAt(problem.Line, problem.IndexInLine);
            double upChi2 = Chi2;

            var (downText, downKeys) = AdjustProblemParametersKeepingRigidBodies(text, new[] { new TelcharTextTools.ProblemAdjust(problem.Line, problem.IndexInLine, problem.Value, ParameterProblemAction.Decrease, false) }, fixVariables);
            string downRun = await ExecuteAsync(downText, 'W', cancellationToken).ConfigureAwait(false);
            bool downResolves = !LastRunDiverged && !double.IsNaN(Chi2) && !IsProblemPresentAt(problem.Line, problem.IndexInLine);
            double downChi2 = Chi2;

            // Resolving wins first: if only one side resolves it is kept, and if both or neither
            // resolve the lower χ² wins, ties going to increase. With neither resolving, χ²↑=2.1
            // and χ²↓=2.5 keep increase; a NaN χ²↑ makes the comparison false and keeps decrease.
            bool keepUp = upResolves ? !downResolves || upChi2 <= downChi2 : !downResolves && upChi2 <= downChi2;
            string keptText = keepUp ? upText : downText;
            List<(int, int)> keptKeys = keepUp ? upKeys : downKeys;
            // Reports a change if either direction edited anything, even when the kept side had no
            // keys.
            bool changed = upKeys.Count > 0 || downKeys.Count > 0;

            if (fixVariables)
            {
                foreach ((int, int) key in keptKeys)
                {
                    problematic.Add(key);
                }
                // Only non-literal keys are logged as newly fixed; literal ones are refreshed
                // below.
                if (!problem.IsLiteral)
                {
                    LogRecoveryFixed(keptText, keptKeys);
                }
            }
            if (problem.IsLiteral)
            {
                RefreshRecoveryFixedValues(keptText, keptKeys);
            }

            // Counts the two trial runs as walks on the episode.
            episode.AddWalks(2);
            episode.AddIndeterminate(FormattableString.Invariant(
                $"indeterminate direction on {DescribeParameters(keptText, keptKeys)}: kept {(keepUp ? "increase" : "decrease")} (criterion: resolve first, tie → lower χ²; χ²↑={upChi2:0.###}, χ²↓={downChi2:0.###}, resolved={(keepUp ? upResolves : downResolves)})"));
            return (keepUp ? upRun : downRun, changed);
        }

        private void LogRecoveryFixed(string text, IEnumerable<(int, int)> keys)
        {
            UpdateRecoveryFixedLog(text, keys, true);
        }

        private void RefreshRecoveryFixedValues(string text, IEnumerable<(int, int)> keys)
        {
            UpdateRecoveryFixedLog(text, keys, false);
        }

        /// <summary>
        /// Keys whose anchor cannot be described are skipped. A matching entry is always
        /// overwritten with the new anchor, while an unmatched one is appended only when addMissing
        /// is true.
        /// </summary>
        private void UpdateRecoveryFixedLog(string text, IEnumerable<(int, int)> keys, bool addMissing)
        {
            foreach ((int, int) key in keys)
            {
                if (TelcharTextTools.DescribeParameterAnchor(textServices, text, key.Item1, key.Item2) is not TelcharTextTools.ParameterAnchor anchor)
                {
                    continue;
                }

                int index = recoveryFixedLog.FindIndex(x =>
                    x.Occurrence == anchor.Occurrence &&
                    x.Order == anchor.Order &&
                    x.Entry.Equals(anchor.Entry, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    recoveryFixedLog[index] = anchor;
                }
                else if (addMissing)
                {
                    recoveryFixedLog.Add(anchor);
                }
            }
        }

        /// <summary>
        /// Looks at the problems of the latest interpreter run, so it must be called right after
        /// the run being judged.
        /// </summary>
        private bool IsProblemPresentAt(int line, int indexInLine)
        {
            IReadOnlyList<ParameterProblem> problems = interpreter.GetParameterProblems();
            return problems != null && problems.Any(p => p.Line == line && p.IndexInLine == indexInLine);
        }

        /// <summary>
        /// Expects the interpreter to still hold the problems of the run that produced the text.
        /// Each attempt reruns in 'W' mode; the first loop checks the problems of that earlier run,
        /// later ones the rerun's. Returns the input text when no attempt changed anything.
        /// </summary>
        private async Task<string> ResolveBlockedIndirectAsync(string text, char finalMode, IProgress<TelcharMessage> progress, CancellationToken cancellationToken)
        {
            string parsedInput = text;
            string result = text;
            bool recovered = false;
            // The episode starts from the χ² of that earlier run.
            var episode = new TelcharRecoveryEpisode(Chi2);

            for (int attempt = 0; attempt < MaxIndirectRecoveryAttempts; attempt++)
            {
                IReadOnlyList<ParameterProblem> problems = interpreter.GetParameterProblems();
                if (problems == null || problems.Count == 0)
                {
                    episode.MarkResolved();
                    break;
                }

                // Attempts 0–9 only nudge; attempts 10–19 fix variables as literals, for at most
                // 20 attempts in total.
                bool fixVariables = attempt >= GentleIndirectRecoveryAttempts;
                var (adjusted, changed) = await ApplyIndirectProblemRecoveryAsync(parsedInput, problems, fixVariables, episode, cancellationToken).ConfigureAwait(false);
                // Stops as soon as an attempt makes no edit, since rerunning the same text would
                // report the same problems.
                if (!changed)
                {
                    break;
                }

                result = await ExecuteAsync(adjusted, 'W', cancellationToken).ConfigureAwait(false);
                episode.AddWalks(1);
                // The next attempt edits the text just run; after a Change resolution this is the
                // interpreter output from that step.
                parsedInput = adjusted;
                recovered = true;
            }

            if (recovered)
            {
                // Rechecked because the loop can also end at the attempt cap or on a no-change
                // attempt after some reruns.
                IReadOnlyList<ParameterProblem> remaining = interpreter.GetParameterProblems();
                if (remaining == null || remaining.Count <= 0)
                {
                    episode.MarkResolved();
                }
            }

            // The text is rerun in the requested mode only if recovery edited it and that mode is
            // not the 'W' already used.
            if (recovered && finalMode != 'W')
            {
                result = await ExecuteAsync(parsedInput, finalMode, cancellationToken).ConfigureAwait(false);
                episode.MarkFinalMarathon();
            }

            // Reports only when the episode recorded some action, with the χ² of the last run as
            // the end value.
            if (episode.HasActions)
            {
                episode.SetChi2End(Chi2);
                progress?.Report(TelcharMessage.Step2("Recover", episode.Describe(), true));
            }
            return result;
        }

        /// <summary>
        /// A candidate counts as fixed by recovery only if it entered the problematic set between
        /// the two snapshots.
        /// </summary>
        internal static bool IsCandidateFixedByRecovery(IReadOnlySet<(int, int)> problematicBefore, IReadOnlySet<(int, int)> problematicAfter, (int, int) candidate)
        {
            return problematicAfter.Contains(candidate) && !problematicBefore.Contains(candidate);
        }

        internal static string DescribeReleaseLine(int parameterIndex, string entryKeyword, int line, double derivative, int refinedCount, int estimate, double chi2, bool fixedByRecovery)
        {
            // Prints the absolute derivative with four significant digits and adds the recovery
            // note only when fixedByRecovery is set.
            return FormattableString.Invariant(
                $"freed parameter {parameterIndex} of '{entryKeyword}' (line {line}) [worst-fit criterion {System.Math.Abs(derivative):G4}]{(fixedByRecovery ? "; the function-limit recovery then fixed it as a literal" : string.Empty)} | {refinedCount} of ~{estimate} parameter(s) (χ²={chi2:0.###})");
        }

        /// <summary>
        /// Copies run options into fields read by the refinement steps; MaxSteps is not stored and
        /// is passed to each step directly.
        /// </summary>
        private void ApplyRunOptions(TelcharRunOptions options)
        {
            onParameterRefined = options.OnParameterRefined;
            refineInstrumentParameters = options.RefineInstrumentParameters;
            isLatticeStandard = options.IsLatticeStandard;
            processPreferredOrientation = options.ProcessPreferredOrientation;
            profileInExperimental = options.ProfileInExperimental;
            refineU = options.RefineU;
            profileFitOnlyScale = options.ProfileFitOnlyScale;
            runFinalMarathon = options.RunFinalMarathon;
            enforcePhysicalDisplacement = options.EnforcePhysicalDisplacement;
            convertUisoToUanis = options.ConvertUisoToUanis;
            restartCount = options.RestartCount;
            onStartingPointProbe = options.OnStartingPointProbe;
        }

        internal async Task<string> RunAsymmetryReviewForTestAsync(string text, TelcharRunOptions options, IProgress<TelcharMessage> progress, CancellationToken cancellationToken = default, Func<int, int, bool> walkDivergedAt = null)
        {
            ApplyRunOptions(options);
            // The divergence hook is cleared in finally so later calls never see it, even after an
            // exception.
            walkDivergedForTest = walkDivergedAt;
            try
            {
                return await ApplyAsymmetryCorrectionAsync(text, options.MaxSteps, progress, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                walkDivergedForTest = null;
            }
        }

        private bool ReleaseWalkDiverged(int line, int index)
        {
            // Counts as diverged if the last real run diverged or the test hook reports divergence
            // for this position.
            return LastRunDiverged || (walkDivergedForTest?.Invoke(line, index) ?? false);
        }

        internal Task<(string, int)> ReviewRecoveryFixedParametersForTestAsync(string text, IEnumerable<(int, int)> fixedKeys, TelcharRunOptions options, IProgress<TelcharMessage> progress, string rewrittenText = null, bool rewrittenByRecovery = false, CancellationToken cancellationToken = default)
        {
            ApplyRunOptions(options);
            // Starts from an empty log seeded with the given keys as described in the original
            // text, then refreshes their values from the rewritten text when recovery produced it.
            recoveryFixedLog.Clear();
            List<(int, int)> keys = fixedKeys.ToList();
            LogRecoveryFixed(text, keys);
            if (rewrittenText != null && rewrittenByRecovery)
            {
                RefreshRecoveryFixedValues(rewrittenText, keys);
            }
            // Reviews the rewritten text when one is given, whether or not recovery produced it.
            return ReviewRecoveryFixedParametersAsync(rewrittenText ?? text, progress, cancellationToken);
        }

        internal async Task<(bool, string)> ApplyJointCorrectionsForTestAsync(string text, TelcharRunOptions options, IProgress<TelcharMessage> progress, Func<string, string> extraVeto = null, CancellationToken cancellationToken = default)
        {
            ApplyRunOptions(options);
            // The extra veto lives only for this call and is cleared in finally.
            jointVetoForTest = extraVeto;
            try
            {
                return await ApplyJointCorrectionsAsync(text, options.MaxSteps, progress, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                jointVetoForTest = null;
            }
        }

        public Task<BaseLibrary.GOSResult> RunAsync(string pelreniaText, int maxSteps, IProgress<TelcharMessage> progress = null, CancellationToken cancellationToken = default)
        {
            // Delegates to the options-based overload, passing maxSteps and progress with fixed
            // positional flag values.
            return RunAsync(pelreniaText, new TelcharRunOptions(maxSteps, false, progress, null, false, false, true), cancellationToken);
        }
    }
}

using System.Collections.Generic;

namespace Pelrenia.Objects
{
    /// <summary>
    /// Options of the NLS optimization.
    /// </summary>
    public record NLSOptions(IReadOnlyList<int> OneByOneFromUser, bool[] Frozen, bool IsFullRecalcule, bool IsFirstCycle, bool RecalculeJ, bool IsMarquardt, bool IsDualSideDerivative, bool IsNormalizeA, bool IsManageHighCorrelation, double HighCorrelationLimit, double LambdaMarquardt, int LocalTerminalLevel) : IOptimizerOptions
    {
        /// <summary>
        /// Zero based indexes (into the full pattern list) of the arguments optimized one by one.
        /// </summary>
        public IReadOnlyList<int> OneByOneFromUser { get; init; } = OneByOneFromUser;

        /// <summary>
        /// Frozen (active) flags sized to the full pattern list.
        /// </summary>
        public bool[] Frozen { get; init; } = Frozen;

        /// <summary>
        /// Forces a full recalculation of the Jacobian for an iteration.
        /// </summary>
        public bool IsFullRecalcule { get; init; } = IsFullRecalcule;

        /// <summary>
        /// True when the current iteration is the first cycle.
        /// </summary>
        public bool IsFirstCycle { get; init; } = IsFirstCycle;

        /// <summary>
        /// Allows a recalculation of the Jacobian columns.
        /// </summary>
        public bool RecalculeJ { get; init; } = RecalculeJ;

        /// <summary>
        /// True to use the Marquardt damping.
        /// </summary>
        public bool IsMarquardt { get; init; } = IsMarquardt;

        /// <summary>
        /// True to use a dual side derivative (central difference) for the jacobian calculation, false to use a single side (forward) derivative.
        /// </summary>
        public bool IsDualSideDerivative { get; init; } = IsDualSideDerivative;

        /// <summary>
        /// True to normalize the A (normal) matrix before solving the matrix system.
        /// </summary>
        public bool IsNormalizeA { get; init; } = IsNormalizeA;

        /// <summary>
        /// True to detect and handle the highly correlated (collinear) columns of the A matrix.
        /// </summary>
        public bool IsManageHighCorrelation { get; init; } = IsManageHighCorrelation;

        /// <summary>
        /// Bound of the high correlation test.
        /// </summary>
        public double HighCorrelationLimit { get; init; } = HighCorrelationLimit;

        /// <summary>
        /// Starting lambda of the Marquardt method.
        /// </summary>
        public double LambdaMarquardt { get; init; } = LambdaMarquardt;

        /// <summary>
        /// Terminal level requested by the solver for its messages.
        /// </summary>
        public int LocalTerminalLevel { get; init; } = LocalTerminalLevel;
        /// <summary>
        /// These init-only members are not positional parameters, so they keep their defaults
        /// unless set with an object initializer or a with expression.
        /// </summary>
        public bool IsBFGS { get; init; }
        /// <summary>
        /// Defaults to Reactive when not set.
        /// </summary>
        public CollinearityMode Collinearity { get; init; } = CollinearityMode.Reactive;
        public bool IsOneByOneSolve { get; init; } 
        public bool NormalizeBOncePerAssembly { get; init; } = false;
        public bool CoupleOneByOneToJoint { get; init; } = false;
        /// <summary>
        /// Null unless set, because no default collection is created.
        /// </summary>
        public IReadOnlyCollection<int> CoupledPartners { get; init; }
        /// <summary>
        /// Record equality compares this array, Frozen and the reference-typed members by
        /// reference, so options whose arrays have equal contents but are distinct instances are
        /// not equal.
        /// </summary>
        public int[] HacSegments { get; init; }
        /// <summary>
        /// Defaults to 1.0 when not set.
        /// </summary>
        public double HacDofFactor { get; init; } = 1.0;
    }
}

/*
 * Drives a least-squares refinement over every ICalculeYc in the refinement vector. Calcule first
 * flattens all experimental points into the shared y, w, yc and ycOld arrays and evaluates the
 * model. It then runs Optimize for a cycle count chosen by the execution mode, and computes the
 * final ESDs, the robust covariance and the R factors. In each cycle the optimizer gives a step
 * dP, which is applied and then checked by VerifyVariablesWithProblems; when the SSR rises,
 * Stabilize restores the variables and raises lambda. Every cycle's variable values and Chi2 go
 * into a history, so the run can end at, or restart from, the best cycle. The pools object holds
 * state that every method shares (cancel flags, errors, problem lists, variables, terminal
 * output), which is why trial evaluations clear their own faults before later decisions read them.
 */
using BaseLibrary;
using BaseLibrary.Collections;
using BaseLibrary.General;
using BaseLibrary.Math;
using BaseLibrary.Numbers;
using Pelrenia;
using Pelrenia.Basic;
using Pelrenia.Enumerators;
using Pelrenia.Math.Iterators;
using Pelrenia.Math.Matrix;
using Pelrenia.Math.Nodes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Pelrenia.Objects;

public partial class Calculation : ObjectBase
{
    #region Fields

    protected readonly bool[] Dependences = [false];

    /// <summary>
    /// Restraint children built from the header blocks. ProcessChildren reuses them across parses
    /// and AssignChildrenList trims them. The field is null until the first Restraint block and
    /// again after Reset.
    /// </summary>
    private List<Restraint> _restraints;

    /// <summary>
    /// Solver behind the step dP, the ESDs, the covariance and the rapid yc update. Calcule calls
    /// ResetAll on it at the start of each run, and the report getters read its last results.
    /// </summary>
    private IOptimizer optimizer;

    #endregion

    #region Properties

    /// <summary>
    /// These property overrides hand the static tables below to the base class. The position of an
    /// entry in each table is the property index read as Properties[i] throughout this class, for
    /// example Properties[2] for the mode.
    /// </summary>
    protected override PropertyType[] PropertiesType
    {
        get
        {
            return _propertiesType;
        }
    }
    protected override string[] PropertyNames
    {
        get
        {
            return _propertyNames;
        }
    }
    protected override (int Key, object value)[] PropertyDefault
    {
        get { return _propertyDefault; }
    }
    protected override (int Key, object value)[] PropertyPossibilities
    {
        get
        {
            return _propertyPossibilities;
        }
    }
    protected override (int Key, object value, bool include)[] PropertyMin
    {
        get
        {
            return _propertyMin;
        }
    }
    protected override (int Key, object value, bool include)[] PropertyMax
    {
        get
        {
            return _propertyMax;
        }
    }
    /// <summary>
    /// A single child list: index 0 of CountChildrenList and ChildrensList holds the Restraint
    /// blocks.
    /// </summary>
    protected override int TotalChildrenList
    {
        get { return 1; }
    }

    /// <summary>
    /// Restraint blocks declared in the Calculation header, registered as
    /// children, independently of any refinement having run.
    /// </summary>
    public IReadOnlyList<Restraint> DeclaredRestraints => _restraints ?? [];

    /// <summary>
    /// Type of each property by index. Its order must match _propertyNames and the Key values of
    /// the default, possibility, min and max tables, because accessors such as cycles and
    /// isMarquardt read Properties by position.
    /// </summary>
    protected PropertyType[] _propertiesType =
    [
        PropertyType.PropertyInteger, //Cycles	($Cycles = 15)
        PropertyType.PropertyBoolean, //IsDualSideDerivate ($IsDualSideDerivate = false)
        PropertyType.PropertyEnumerator, //Mode ($Mode = Marquardt)
        PropertyType.PropertyBoolean, //IsRapidRecalcule 		($IsRapidRecalcule = false)
        PropertyType.PropertyBoolean, //IsCalculeProfileInPeak 		($IsCalculeProfileInPeak = false)
        PropertyType.PropertyBoolean, //IsDynamicLambda 		($IsDynamicLambda = false)
        PropertyType.PropertyBoolean, //HighCorrelation 		($HighCorrelation = false)
        PropertyType.PropertyDecimal, //HighCorrelationLimit 	($HighCorrelationLimit = 1)
        PropertyType.PropertyDecimal, //Tolerance ($Tolerance = 1e-9)
        PropertyType.PropertyBoolean, //IsFinalPolish ($IsFinalPolish = false)
        PropertyType.PropertyDecimal, //RestraintWeight ($RestraintWeight = 1)
        PropertyType.PropertyEnumerator //CollinearityAnalysis ($CollinearityAnalysis = reactive)
    ];

    private static string[] _propertyNames =
    [
        "Cycles", //0
        "IsDualSideDerivate",//1
        "Mode",//2
        "IsRapidRecalcule",//3
        "IsCalculeProfileInPeak",//4
        "dynamicLambda",//5
        "HighCorrelation",//6
        "HighCorrelationLimit",//7
        "Tolerance",//8
        "IsFinalPolish",//9
        "RestraintWeight",//10
        "CollinearityAnalysis"//11
    ];

    /// <summary>
    /// Defaults keyed by property index: 15 cycles, Marquardt mode, reactive collinearity analysis,
    /// 1 for the decimals at 7 and 10, 1e-9 for the decimal at 8, and false for every boolean.
    /// </summary>
    private static (int Key, object value)[] _propertyDefault =
    [
        (0, new PropertyInteger((int)15)),
        (1, new PropertyBoolean((bool)false)),
        (2, new PropertyEnumerator(EnumeratorProperty.marquardt)),
        (3, new PropertyBoolean((bool)false)),
        (4, new PropertyBoolean((bool)false)),
        (5, new PropertyBoolean((bool)false)),
        (6, new PropertyBoolean((bool)false)),
        (7, new PropertyDecimal(new Node((double)1))),
        (8, new PropertyDecimal(new Node((double)1e-9))),
        (9, new PropertyBoolean((bool)false)),
        (10, new PropertyDecimal(new Node((double)1))),
        (11, new PropertyEnumerator(EnumeratorProperty.reactive))
    ];

    /// <summary>
    /// Allowed values of Mode (index 2). Only marquardt, damping and lm_BFGS switch on isMarquardt,
    /// isDamping or isBFGS, so with none or lm_SR1 Stabilize returns at once.
    /// </summary>
    private static EnumeratorProperty[] enumStabList =
    [
        EnumeratorProperty.marquardt,
        EnumeratorProperty.damping,
        EnumeratorProperty.none,
        EnumeratorProperty.lm_BFGS,
        EnumeratorProperty.lm_SR1
    ];

    /// <summary>
    /// Allowed values of CollinearityAnalysis (index 11), which collinearityMode maps to
    /// CollinearityMode.
    /// </summary>
    private static EnumeratorProperty[] enumCollinearityList =
    [
        EnumeratorProperty.off,
        EnumeratorProperty.reactive,
        EnumeratorProperty.preventive
    ];

    private static (int Key, object value)[] _propertyPossibilities =
    [
        (2, enumStabList),
        (11, enumCollinearityList)
    ];

    /// <summary>
    /// Cycles (index 0) has an inclusive minimum of 0, and its maximum entry holds a null integer.
    /// </summary>
    private static (int Key, object value, bool include)[] _propertyMin =
    [
        (0, new PropertyInteger(0), true)
    ];

    private static (int Key, object value, bool include)[] _propertyMax =
    [
        (0, new PropertyInteger((int?)null), true)
    ];

    /// <summary>
    /// Registers a Restraint block of the Calculation as a child; returns true
    /// when the keyword was claimed.
    /// </summary>
    protected override bool ProcessChildren(ObjectFields field)
    {
        // CountChildrenList[0] counts the blocks met in the current parse. If a Restraint already
        // exists at that position it is updated in place, so its object survives a reparse.
        // Example: a reparse with three blocks while two are pooled updates _restraints[0] and
        // _restraints[1] and appends a new one for the third.
        if (string.Equals(field.ObjectClass, "Restraint", System.StringComparison.OrdinalIgnoreCase))
        {
            CountChildrenList[0]++;
            _restraints ??= [];

            if (_restraints.Count < CountChildrenList[0])
                _restraints.Add(new Restraint(field));
            else
                _restraints[CountChildrenList[0] - 1].Update(field);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Rebinds the registered restraint children, truncating a pool that
    /// outlived a shrinking block.
    /// </summary>
    protected override void AssignChildrenList()
    {
        // Pooled restraints past the count seen in this parse are removed. A header that went from
        // three Restraint blocks to one keeps one child. If no block was ever seen, _restraints
        // stays null and ChildrensList[0] becomes null.
        if (_restraints?.Count > CountChildrenList[0])
            _restraints.RemoveRange(CountChildrenList[0],
                                    _restraints.Count - CountChildrenList[0]);

        ChildrensList[0] = _restraints?.Cast<ObjectBase>().ToList();
    }

    #endregion

    #region Métodos

    /// <summary>
    /// Returns every non-default property to its default and drops all restraint children, so the
    /// next parse starts with an empty child list.
    /// </summary>
    public void Reset()
    {
        for (int i = 0; i < Properties?.Length; i++)
        {
            if (!Properties[i].IsDefault)
                Properties[i].Reset();
        }
        _restraints = null;
        CountChildrenList[0] = 0;
        ChildrensList[0] = null;
    }

    /// <summary>
    /// Marks every reported statistic as not computed by setting it to NaN. ssr and the optimizer
    /// state are left as they are.
    /// </summary>
    public void ResetStatistics()
    {
        Rexp = double.NaN;
        Rwp = double.NaN;
        Rp = double.NaN;
        Chi2 = double.NaN;
        r2 = double.NaN;
        Chi2Pattern = double.NaN;
        RestraintSsr = double.NaN;
    }

    /// <summary>
    /// Evaluates the node-valued properties once before a run. The high-correlation limit cached in
    /// dHighCorrelationLimit later goes into every NLSOptions and every covariance block returned,
    /// and the nStructureFactorThreshold node becomes the pools threshold.
    /// </summary>
    public override void PreCalculateNode()
    {
        base.PreCalculateNode();
        pools.IsCalculationProfileInPeak = isCalculeProfileInPeak;

        //Pega o limite de alta correlação entre parametros
        dHighCorrelationLimit = pools.EvaluateNode(nHighCorrelationLimit, null, null, null);

        pools.StructureFactorThreshold = pools.EvaluateNode(nStructureFactorThreshold, null, null, null);
    }

    public void PreCalcule()
    {
        base.PreCalcule(null, null);
    }

    /// <summary>
    /// Queue passed to LambdaSchedule.Update. Optimize clears it at the start of every run.
    /// </summary>
    Queue<int> Qu;
    /// <summary>
    /// Convergence flag read at the end of each cycle. The lambda-out restart, the forced
    /// lambda-out and the final polish clear it so that the loop goes on.
    /// </summary>
    bool convergeCrit = false;
    string messageToEndCycle;

    /// <summary>
    /// Flat arrays over all points of all experimentals in functionYc order: y holds the observed
    /// values, w the weights, yc the current calculated values and ycOld the previous ones.
    /// VerifyFileChange sizes them. A point's index is its running position across experimentals,
    /// patterns and points.
    /// </summary>
    private double[] y;
    private double[] yc;
    private double[] ycOld;
    private double[] w;

    /// <summary>
    /// Block set by SetRestraints. restraintPoints is the point count of a restraint block in the
    /// vector, which Calcule requires to be the last entry so that CalculeFactors can split pattern
    /// points from restraint points.
    /// </summary>
    IRestraintBlock restraints;
    int restraintPoints;

    /// <summary>
    /// Hooks run by RunCycleHooks at the start of each cycle; a null or empty list turns them off.
    /// </summary>
    IReadOnlyList<IRefinementCycleHook> cycleHooks;

    /// <summary>
    /// Legend text of a refinement cycle in which a hook changed the calculated
    /// data at the cycle point — the cycle was recalculated then.
    /// </summary>
    public const string CycleHookChangedText = "Thermal correction refreshed at the cycle point";

    /// <summary>
    /// Registers the hooks that refresh their data at each cycle point.
    /// </summary>
    public void SetCycleHooks(IReadOnlyList<IRefinementCycleHook> hooks)
    {
        cycleHooks = hooks;
    }

    /// <summary>
    /// Refreshes the hook-dependent data at the cycle point and returns whether
    /// the data was changed. When a hook changed it, the point is recalculated,
    /// the experimental objects are updated and the previous Chi2/ssr take the
    /// recalculated values.
    /// </summary>
    private bool RunCycleHooks(List<ICalculeYc> functionYc, List<int> varFit)
    {
        // Every hook is called even after one has reported a change, because |= evaluates both
        // sides.
        bool changed = false;

        if (cycleHooks is not { Count: > 0 })
            return false;

        foreach (IRefinementCycleHook hook in cycleHooks)
            changed |= hook.OnCycleStart();

        if (!changed)
            return false;

        // A failed recalculation still returns true. The caller then treats the cycle as changed:
        // it runs it with the full Jacobian and checks for a cancellation.
        if (!CalculateY(functionYc, varFit, [], true))
            return true;

        restraints?.SaveYcBeforeOptimization();
        UpDateYcToExperimental(functionYc);

        // The recalculated Chi2 and ssr become the reference of the cycle, so the hook's change is
        // not counted as a rise or fall caused by the optimization step.
        chi2Old = Chi2;
        ssrOld = ssr;

        pools.TerminalWrite(TerminalLevel + 1,
            $"{CycleHookChangedText}: Chi2 {Chi2.ToString("F3", CultureInfo.InvariantCulture)}; " +
            $"ssr {ssr.ToString("G6", CultureInfo.InvariantCulture)}");

        return true;
    }
    /// <summary>
    /// chi2Old and ssrOld hold the reference of the last accepted point, and ssr holds the current
    /// weighted sum of squares. dssrt is the dynamic-lambda term from CalculeChi2SSR; it is NaN
    /// when dynamic lambda is off.
    /// </summary>
    double chi2Old, ssr, dssrt, ssrOld;
    public double r2;
    /// <summary>
    /// Damping factor of the run. Optimize sets it to 0, CalculeLambda updates it, and
    /// VerifyVariablesWithProblems and the BFGS line search grow it. Once it reaches lambdaLimit
    /// the cycles stop as a lambda-out.
    /// </summary>
    double lambda;
    readonly double lambdaDefault;
    readonly double lambdaLimit;
    readonly double ni;
    /// <summary>
    /// baseDamping and DampingLimit drive the damping of each variable in
    /// VerifyVariablesWithProblems. A variable's step is dP divided by baseDamping raised to its
    /// Lambda, and its Lambda stops growing at DampingLimit.
    /// </summary>
    readonly double baseDamping;
    readonly int DampingLimit;
    double dHighCorrelationLimit;
    bool isNormalizeA;
    /// <summary>
    /// Set at the end of Optimize when the last cycle scheduled a full Jacobian for a next cycle.
    /// In rapid mode, Calcule then recalculates every object at the final point.
    /// </summary>
    bool needRecalculeFully;

    /// <summary>
    /// True once a restore to the best cycle was recalculated with a
    /// cancellation pending: the calculation objects are recalculated at the
    /// end of the run.
    /// </summary>
    bool objectsBehindVariables;

    /// <summary>
    /// True when the final restore returned the refinable variables to a
    /// cycle point other than the last one evaluated.
    /// </summary>
    bool restoredToBestCycle;

    /// <summary>
    /// Outcome and results of the last <see cref="Calcule"/> call, readable
    /// through <see cref="LastRun"/>, also after the optimization failed.
    /// </summary>
    LastRunInfo lastRunInfo;
    /// <summary>
    /// Decides from a LambdaOutState whether a lambda-out leads to RestartFromBestCycle.
    /// </summary>
    readonly ILambdaOutRestartPolicy lambdaOutRestartPolicy;

    /// <summary>
    /// Bound of the attempts to bring a variable back to a recorded value.
    /// </summary>
    const int MaxRestartRestorePasses = 8;

    /// <summary>
    /// Text written when, after a lambda-out of a cycle that ran with the
    /// approximate Jacobian, the variables go back to the best cycle's point
    /// and the remaining cycles run with the full Jacobian.
    /// </summary>
    internal const string LambdaOutRestartText = "LAMBDA OUT in a cycle with the approximate (secant) Jacobian: restarting from the best cycle with a full Jacobian; the remaining cycles use the full Jacobian";

    /// <summary>
    /// Parameter impact of the last call (filled only in the derivatives mode).
    /// </summary>
    List<ParameterImpact> lastParameterImpact;

    /// <summary>
    /// Fatal parameter problems of the last call, built from the
    /// function-limit parameters.
    /// </summary>
    List<ParameterProblem> lastParameterProblems;

    /// <summary>Keys of the high-correlation relations of the last call.</summary>
    readonly HashSet<int> lastHighCorrelationKeys = [];

    /// <summary>Indices of the columns found null in the one-by-one passes
    /// of the last call.</summary>
    readonly HashSet<int> lastPassNullColumns = [];
    /// <summary>
    /// Report list built by BuildHighCorrelationParameters. The previous list is handed back to the
    /// builder when the list is rebuilt.
    /// </summary>
    List<HighCorrelationParameter> lastHighCorrelationParameters;

    /// <summary>
    /// Set after an error-free optimization: allows the suggestion of the
    /// preventive collinearity analysis when an ESD could not be determined.
    /// </summary>
    bool preventiveSuggestionAllowed;

    /// <summary>
    /// Step matrix with one row per varFit entry in column 0. UpdateVariables, the Armijo search
    /// and the damping read row i for varFit[i]. The one-by-one path writes each member's step into
    /// the row at that member's varFit position.
    /// </summary>
    iMatrix dP;
    /// <summary>
    /// Number of step fractions CoupledOneByOneStep tries: 1, 0.5 and 0.25.
    /// </summary>
    const int CoupledAlphaAttempts = 3;

    /// <summary>
    /// True while the evaluation immediately succeeding the last
    /// recollection runs: only in that evaluation can the recollection have
    /// moved the point.
    /// </summary>
    bool passAfterRecollection;
    #endregion

    /// <summary>
    /// Total point count cached by VerifyFileChange; 0 forces the arrays y and w to be rebuilt.
    /// </summary>
    int numX = 0;

    #region Métodos Protegidos

    public double Rexp { get; private set; }
    public double Rwp { get; private set; }
    public double Rp { get; private set; }

    public double Chi2 { get; private set; }
    public double Chi2Pattern { get; private set; }
    public double RestraintSsr { get; private set; }
    /// <summary>
    /// Restraint statistics read the block set by SetRestraints. Without a block the count is 0 and
    /// the weight is NaN.
    /// </summary>
    public int RestraintCount => restraints?.Count ?? 0;
    public double RestraintWeight => restraints?.Weight ?? double.NaN;
    public IRestraintBlock Restraints => restraints;

    /// <summary>Registers the block of declared restraints.</summary>
    public void SetRestraints(IRestraintBlock block)
    {
        restraints = block;
    }
    /// <summary>
    /// Property 10 evaluated as a node. The value is 1.0 when the property array has no index 10 or
    /// the value is null.
    /// </summary>
    public double RestraintWeightValue => Properties is { Length: > 10 } && !Properties[10].IsNull ? pools.EvaluateNode(Properties[10].ValueDecimal) : 1.0;
    public double Ssr => ssr;

    /// <summary>
    /// The mode flags read Properties[2] by position, and at most one of them is true. With none or
    /// lm_SR1 all three are false.
    /// </summary>
    bool isMarquardt => (Properties[2] as PropertyEnumerator).Value == Pelrenia.Enumerators.EnumeratorProperty.marquardt;
    bool isDamping => (Properties[2] as PropertyEnumerator).Value == Pelrenia.Enumerators.EnumeratorProperty.damping;
    bool isBFGS => (Properties[2] as PropertyEnumerator).Value == Pelrenia.Enumerators.EnumeratorProperty.lm_BFGS;
    bool isDualSideDerivate => (Properties[1] as PropertyBoolean).Value;
    bool isRapidRecalcule => (Properties[3] as PropertyBoolean).Value;
    bool isFinalPolish => (Properties[9] as PropertyBoolean).Value;
    bool isCalculeProfileInPeak => (Properties[4] as PropertyBoolean).Value;
    bool isDynamicLambda => (Properties[5] as PropertyBoolean).Value;
    bool isManageHighCorrelation => (Properties[6] as PropertyBoolean).Value;

    /// <summary>
    /// Every value other than off or preventive maps to Reactive.
    /// </summary>
    CollinearityMode collinearityMode => (Properties[11] as PropertyEnumerator).Value switch
    {
        Pelrenia.Enumerators.EnumeratorProperty.off => CollinearityMode.Off,
        Pelrenia.Enumerators.EnumeratorProperty.preventive => CollinearityMode.Preventive,
        _ => CollinearityMode.Reactive
    };

    Node nHighCorrelationLimit => (Properties[7] as PropertyDecimal).Value;
    Node nStructureFactorThreshold => (Properties[8] as PropertyDecimal).Value;
    /// <summary>
    /// Cycle count for the Walk mode; Marathon uses cyclesMax, Step uses one cycle.
    /// </summary>
    int cycles => (Properties[0] as PropertyInteger).Value;

    /// <summary>
    /// Outcome of the last Calcule run, surviving an optimization failure.
    /// </summary>
    public LastRunInfo LastRun => lastRunInfo;

    protected override int TerminalLevel => 1;

    #endregion

    readonly int cyclesMax;

    /// <summary>
    /// Armijo line-search constants. A trial at fraction alpha is accepted when ssr &lt;= ssrBefore
    /// - 0.0001·alpha·(predicted reduction). alpha halves from 1 down to 0.015625, so at most seven
    /// fractions are tried: 1, 0.5, 0.25, 0.125, 0.0625, 0.03125 and 0.015625.
    /// </summary>
    const double ArmijoC1 = 0.0001;
    const double ArmijoBacktrack = 0.5;
    const double ArmijoAlphaMin = 0.015625;
    bool rapidLineSearchExhausted;
    const int MaxConsecutiveRapidCycles = 6;
    /// <summary>
    /// After a successful cycle with the approximate Jacobian, a secant drift above 0.3 schedules
    /// the full Jacobian for the next cycle.
    /// </summary>
    const double SecantDriftThreshold = 0.3;

    /// <summary>
    /// Runs the calculation in the given execution mode: evaluates the model,
    /// optimizes the fitted variables for the mode's cycles and computes the
    /// final statistics. Returns <c>false</c> on a fatal error.
    /// </summary>
    public bool Calcule(List<ICalculeYc> functionYc, char mode)
    {
        // A pending cancellation returns before any state is reset, so the results of the previous
        // run stay readable.
        if (pools.IsCancel)
            return true; // cancellation is not a panic here

        // An optimization-cancel flag that is still set is cleared before the first evaluation
        // reads it.
        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        int totalCycles = cycles;
        ExecutionMode executionMode = ExecutionModeExtensions.ToExecutionMode(mode);

        restraintPoints = 0;
        // The restraint block must be the last entry, because CalculeFactors treats the last
        // restraintPoints entries of y as restraint points. A restraint block anywhere else
        // throws.
        for (int i = 0; i < functionYc.Count; i++)
        {
            if (functionYc[i] is IRestraintBlock block)
            {
                if (i != functionYc.Count - 1)
                    throw new System.InvalidOperationException("The restraint block must be the last entry of the refinement vector.");
                restraintPoints = block.NPoints;
            }
        }

        // Sizes and fills the point arrays. A cancellation raised during this step ends the run
        // before any result state is reset.
        VerifyFileChange(functionYc);
        if (pools.IsCancel)
            return true;

        // Per-run results are reset here, so LastRun and the report getters describe only this
        // call, including when it fails.
        optimizer.ResetAll();
        lastRunInfo = new LastRunInfo();
        lastParameterProblems = null;
        lastHighCorrelationParameters = null;
        lastHighCorrelationKeys.Clear();
        lastPassNullColumns.Clear();
        pools.FunctionLimitParametersClear();
        pools.DegenerateCellParametersClear();
        pools.FunctionLimitRecollectionStatsClear();

        // Cycle count by mode: Marathon uses cyclesMax, Walk the Cycles property, Step one cycle.
        // Interpret, Derivatives and Reset only evaluate the model: they skip Optimize, the final
        // ESDs and the preventive suggestion.
        switch (executionMode)
        {
            case ExecutionMode.Marathon:
                totalCycles = cyclesMax;
                break;
            case ExecutionMode.Walk:
                totalCycles = cycles;
                break;
            case ExecutionMode.Step:
                totalCycles = 1;
                break;
            case ExecutionMode.Interpret:
            case ExecutionMode.Derivatives:
            case ExecutionMode.Reset:
                totalCycles = 0;
                break;
        }

        // varFit lists the pool index of every fitted variable in VariableKeys order. Its
        // positions are the dP rows.
        List<int> varFit = ProcessVariablesToFit();

        // The initial evaluation fills yc, Chi2 and ssr. If it fails, the function-limit problem
        // report is still built, so GetParameterProblems can explain the failure.
        if (!CalculateY(functionYc, varFit, [], true))
        {
            BuildFunctionLimitParameterProblems();
            return false;
        }


        if (totalCycles > 0 && !Optimize(functionYc, totalCycles, varFit))
        {
            BuildFunctionLimitParameterProblems();
            return false;
        }

        BuildFunctionLimitParameterProblems();
        BuildHighCorrelationParameters();

        // The impact probes run at the refined point and put it back in place when they finish.
        if (executionMode == ExecutionMode.Derivatives)
            lastParameterImpact = ComputeParameterImpact(functionYc, varFit);

        if (totalCycles > 0)
        {
            // CalculeFinalESD skips its own object recalculation when the block below will
            // recalculate the objects anyway. Both use the same condition.
            CalculeFinalESD(functionYc, varFit,
                isRapidRecalcule && totalCycles > 1 && needRecalculeFully || objectsBehindVariables,
                totalCycles > 1);

            WritePreventiveSuggestion();
        }

        // The objects are recalculated in full here when a rapid multi-cycle run scheduled a full
        // recalculation, or when a restore ran with a cancellation pending. This brings their
        // state in line with the final variables.
        if ((isRapidRecalcule && totalCycles > 1 && needRecalculeFully) || objectsBehindVariables)
        {
            objectsBehindVariables = false;
            for (int i = 0; i < functionYc.Count; i++)
            {
                using (StageBarrier.Stage(CalculationStage.PreCalculate))
                {
                    functionYc[i].PreCalculateNode();
                    if (pools.IsCancel)
                        return false;
                    functionYc[i].PreCalculate();
                    if (pools.IsCancel)
                        return false;
                }

                using (StageBarrier.Stage(CalculationStage.CalculateCycle))
                {
                    functionYc[i].CalculateYc(false);
                }
                if (pools.IsCancel)
                    return false;
            }
        }

        // The R factors are computed from the flat arrays. CalculeFactors also overwrites Chi2 and
        // ssr, and a NaN Chi2 makes the call report failure.
        CalculeFactors(y, yc, w);

        TerminalFactors(TerminalLevel);

        if (pools.IsCancel || double.IsNaN(Chi2))
            return false;

        return true;
    }

    /// <summary>
    /// Parameter impact report produced by the last CALCULE run in the
    /// derivatives mode (null otherwise).
    /// </summary>
    public IReadOnlyList<ParameterImpact> GetParameterImpact() => lastParameterImpact;

    /// <summary>
    /// Fatal parameter problems found during the last CALCULE run (null or
    /// empty when every fitted variable calculated).
    /// </summary>
    public IReadOnlyList<ParameterProblem> GetParameterProblems() => lastParameterProblems;

    /// <summary>High-correlation relations grouped by pair of named parameters;
    /// null or empty when none remained.</summary>
    public IReadOnlyList<HighCorrelationParameter> GetHighCorrelationParameters() => lastHighCorrelationParameters;

    /// <summary>Parameter covariance block of the last CALCULE run, a copy bound
    /// to the current HighCorrelation limit; null when unavailable.</summary>
    public ParameterCovariance GetParameterCovariance()
    {
        // Wraps the optimizer's keys, active flags and covariance in a new ParameterCovariance
        // bound to the current dHighCorrelationLimit. A changed HighCorrelationLimit therefore
        // applies to what the caller receives. Returns null before any covariance exists.
        ParameterCovariance c = optimizer?.LastCovariance;
        return c is null ? null : new ParameterCovariance(
            c.Keys, c.Active, c.Covariance, dHighCorrelationLimit)
        { FullFinalPoint = c.FullFinalPoint };
    }

    /// <summary>Suggests preventive collinearity analysis when an ESD could
    /// not be determined after an error-free optimization.</summary>
    private void WritePreventiveSuggestion()
    {
        // The suggestion needs an error-free optimization and an undetermined ESD, and is never
        // given in preventive mode. The permission is cleared after each call, so the next run
        // must set it again.
        if (preventiveSuggestionAllowed && optimizer.LastEsdUndetermined
            && collinearityMode != CollinearityMode.Preventive)
        {
            pools.TerminalWrite(TerminalLevel, "Some parameter ESDs could not be determined " +
                "(near-singular normal matrix). Try setting \"CollinearityAnalysis preventive\" " +
                "in the Calculation paragraph to refine the correlated parameters one-by-one " +
                "and obtain their ESDs.");
        }

        preventiveSuggestionAllowed = false;
    }

    /// <summary>
    /// Recomputes the ESDs and the covariance from a full Jacobian at the final
    /// point when the covariance policy asks for it. Otherwise, or when the
    /// full Jacobian could not be computed, the ESDs of the last refinement
    /// pass are kept and its robust covariance is computed.
    /// </summary>
    /// <param name="objectsRecalculatedAtEnd">
    /// True when the calculation objects are recalculated at the end of the
    /// run anyway: no recalculation at the final point is then needed here.</param>
    /// <param name="multiCycleRun">
    /// True when the refinement ran more than one cycle.
    /// </param>
    private void CalculeFinalESD(List<ICalculeYc> functionYc, List<int> varFit,
                                 bool objectsRecalculatedAtEnd,
                                 bool multiCycleRun)
    {
        // refined is true when the last covariance has an active column, or a key that was not
        // found null in the one-by-one passes. A covariance made only of null one-by-one columns
        // counts as not refined.
        ParameterCovariance c = optimizer.LastCovariance;
        bool refined = c is not null && (c.Active.Contains(true)
            || c.Keys.Any(k => !lastPassNullColumns.Contains(k)));
        NLSOptions options = FinalJacobianOptions(functionYc, varFit);

        // FinalCovariancePolicy decides whether the full Jacobian is rebuilt. When it declines,
        // the ESDs of the last pass stay and only the robust covariance is added, and only if
        // something was refined.
        if (!FinalCovariancePolicy.ShouldRecompute(refined, optimizer.LastEsdFromFullJacobian,
                restoredToBestCycle, lastRunInfo.CanceledByUser, multiCycleRun))
        {
            if (refined)
                CalculeRobustCovarianceFromLastPass(varFit, options);
            return;
        }

        // Errors, a cancellation or a NaN Chi2 leave no point for a new Jacobian, so the
        // covariance of the last pass is used instead.
        if (pools.IsCancel || pools.ErrorsCount() > 0 || double.IsNaN(Chi2))
        {
            CalculeRobustCovarianceFromLastPass(varFit, options);
            return;
        }

        // The problem counts taken before the final Jacobian let ConsumeFinalJacobianArtifacts
        // clear only what this extra evaluation added.
        int variablesProblemBefore = pools.VariablesProblemCount();
        int nodesProblemBefore = pools.NodesProblemWithoutVariablesCount();
        TimeSpan startedAt = PelreniaStatic.SW.Elapsed;

        bool success = false;
        bool interrupted = false;
        // The optimize flag is raised for the final Jacobian and lowered in finally, even if the
        // solver throws.
        pools.SetIsOptimize(true);
        try
        {
            success = optimizer.CalculeESDFromFinalJacobian(functionYc, varFit,
                new DataReadOnly(y, yc, ycOld, w),
                options,
                Chi2);
            // A user cancel during the final Jacobian prepares the graceful finalize. The run is
            // marked as canceled only when the ESDs could not be recomputed.
            interrupted = pools.IsCancelAsync;
            if (interrupted)
            {
                pools.PrepareGracefulFinalizeAfterUserCancel();
                if (!success)
                    lastRunInfo.CanceledByUser = true;
            }

            ConsumeFinalJacobianArtifacts(variablesProblemBefore, nodesProblemBefore);

            // Unless Calcule recalculates the objects afterwards, they are recalculated here at
            // the final point, and the faults of that pass are cleared as well.
            if (!objectsRecalculatedAtEnd)
            {
                RecalculeObjectsAtFinalPoint(functionYc);
                ConsumeFinalJacobianArtifacts(variablesProblemBefore, nodesProblemBefore);
            }
        }
        finally
        {
            pools.SetIsOptimize(false);
        }

        lastRunInfo.EsdFromFinalFullJacobian = success;

        if (success)
        {
            pools.TerminalWrite(TerminalLevel,
                "ESD and covariance recomputed from a full Jacobian at the final point " +
                $"[{(PelreniaStatic.SW.Elapsed - startedAt).TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}ms]");
            WriteRobustCovarianceLine(optimizer.LastRobustCovariance);
            return;
        }
        else if (interrupted)
        {
            pools.TerminalWrite(TerminalLevel,
                "INTERRUPTED by user during the final full Jacobian: " +
                "ESD and covariance are those of the last refinement pass");
        }
        else
        {
            pools.TerminalWrite(TerminalLevel,
                "The full Jacobian at the final point could not be computed: " +
                "ESD and covariance are those of the last refinement pass");
        }

        CalculeRobustCovarianceFromLastPass(varFit, options);
    }

    private NLSOptions FinalJacobianOptions(List<ICalculeYc> functionYc,
        List<int> varFit)
    {
        // The HAC segments and the degrees-of-freedom factor are added only when the segment sizes
        // add up to y.Length and there are more points than fitted variables. Example: 1000 points
        // and 10 fitted variables give a factor of 1000/990 ≈ 1.0101. Otherwise the plain options
        // are returned.
        NLSOptions options = new NLSOptions(ProcessVariablesOneByOne(varFit), null,
            true, false, true, isMarquardt, isDualSideDerivate, isNormalizeA,
            isManageHighCorrelation, dHighCorrelationLimit, lambda, 0)
        { Collinearity = collinearityMode };

        if (y is not { Length: > 0 })
            return options;

        int[] segments = ResidualSegments.FromFunctions(functionYc);
        // The sum is kept in a long so that many large segments cannot overflow an int before the
        // comparison with y.Length.
        long total = 0;
        foreach (int n in segments)
            total += n;

        int fitted = pools.VariablesRead().Count(c => c.Value != null
            && ((Node)c.Value).IsFit);

        if (total != y.Length || y.Length <= fitted)
            return options;

        return options with
        {
            HacSegments = segments,
            HacDofFactor = (double)y.Length / (y.Length - fitted)
        };
    }

    private void CalculeRobustCovarianceFromLastPass(List<int> varFit,
        NLSOptions options)
    {
        // The source is reset first, so a failed computation is reported as None.
        lastRunInfo.RobustCovariance = RobustCovarianceSource.None;

        if (optimizer.CalculeLastPassEsdAndRobustCovariance(varFit,
                new DataReadOnly(y, yc, ycOld, w),
                options, Chi2))
        {
            WriteRobustCovarianceLine(optimizer.LastRobustCovariance);
        }
    }

    private void WriteRobustCovarianceLine(RobustCovarianceResult robust)
    {
        // A null result is reported as None and nothing is written.
        lastRunInfo.RobustCovariance = robust?.Source
            ?? RobustCovarianceSource.None;

        if (robust is null)
            return;

        pools.TerminalWrite(TerminalLevel, string.Format(CultureInfo.InvariantCulture,
            "Robust (HAC) covariance: Bartlett kernel, bandwidth {0} points (Andrews 1991), " +
            "{1} points in {2} segments [{3}ms]",
            robust.Bandwidth, robust.Points, robust.Segments,
            robust.Elapsed.TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)));
    }
    public RobustCovarianceResult GetRobustCovariance()
    {
        // Returns the robust result through a with-expression, with its covariance rewrapped for
        // the current high-correlation limit; returns null when there is no robust covariance.
        RobustCovarianceResult robust = optimizer?.LastRobustCovariance;
        if (robust is null)
        {
            return null;
        }

        ParameterCovariance c = robust.Covariance;
        return robust with
        {
            Covariance = new ParameterCovariance(
                c.Keys, c.Active, c.Covariance, dHighCorrelationLimit)
            { FullFinalPoint = c.FullFinalPoint }
        };
    }

    /// <summary>
    /// The final Jacobian is an additional evaluation: faults that only
    /// affect it — errors, problem variables and node problems that were not
    /// present before it — are cleared.
    /// </summary>
    private void ConsumeFinalJacobianArtifacts(
        int variablesProblemBefore, int nodesProblemBefore)
    {
        // On a user cancel nothing is cleared, so the cancel state survives. Otherwise errors and
        // the optimization-cancel flag are always cleared, while variable and node problems are
        // cleared only when there were none before the final Jacobian.
        if (pools.IsCancelAsync)
            return;

        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        if (pools.ErrorsCount() > 0)
            pools.ErrorsClear();

        if (variablesProblemBefore == 0 && pools.VariablesProblemCount() > 0)
            pools.VariablesProblemClear();

        if (nodesProblemBefore == 0 && pools.NodesProblemWithoutVariablesCount() > 0)
            pools.NodesProblemWithoutVariablesClear();
    }

    /// <summary>
    /// Recalculates the calculation objects at the final point and copies the
    /// calculated data to the experimentals.
    /// </summary>
    private void RecalculeObjectsAtFinalPoint(List<ICalculeYc> functionYc)
    {
        // A cancellation stops the loop early. Either way, UpDateYcToExperimental afterwards
        // writes the flat yc array into every experimental's Yc.
        for (int i = 0; i < functionYc.Count; i++)
        {
            using (StageBarrier.Stage(CalculationStage.PreCalculate))
            {
                functionYc[i].PreCalculateNode();
                if (pools.IsCancel)
                    break;
                functionYc[i].PreCalculate();
                if (pools.IsCancel)
                    break;
            }

            using (StageBarrier.Stage(CalculationStage.CalculateCycle))
            {
                functionYc[i].CalculateYc(false);
            }

            if (pools.IsCancel)
                break;
        }

        UpDateYcToExperimental(functionYc);
    }

    /// <summary>
    /// Builds the readable list of high-correlation relations grouped by pair
    /// of named parameters.
    /// </summary>
    private void BuildHighCorrelationParameters()
    {
        lastHighCorrelationParameters = RefinementReportBuilder.BuildHighCorrelationParameters(
            lastHighCorrelationKeys, pools.VariablesRead(),
            lastHighCorrelationParameters);
    }

    /// <summary>
    /// Builds the readable severe-problem list from the function-limit
    /// parameters registered during the refinement.
    /// </summary>
    private void BuildFunctionLimitParameterProblems()
    {
        lastParameterProblems = RefinementReportBuilder.BuildFunctionLimitParameterProblems(
            pools.FunctionLimitParametersRead(), lastParameterProblems,
            pools.FunctionLimitParameterStagesRead());
    }

    /// <summary>
    /// Central-difference SSR change per fitted parameter (2 SSR evaluations
    /// each, with a relative step of 1e-4 and at least 1e-6), evaluated at the
    /// refined value and restored afterwards. Problems and errors are cleared
    /// per probe; the refinement result is recalculated at the end.
    /// </summary>
    private List<ParameterImpact> ComputeParameterImpact(List<ICalculeYc> functionYc, List<int> varFit)
    {
        List<ParameterImpact> rows = [];

        // ssr0 is the SSR at the refined point and the base of both one-sided differences below.
        CalculeChi2SSR(y, yc);
        double ssr0 = ssr;

        for (int i = 0; i < varFit.Count; i++)
        {
            if (pools.IsCancelAsync)
                break;

            int key = varFit[i];
            Variable v = pools.VariablesReadNotThreadSafe(key);
            double f0 = pools.EvaluateNode(v);
            // The step is 1e-4 of the value, with a floor of 1e-6. Example: f0 = 5 gives h = 5e-4,
            // while f0 = 0.001 gives 1e-7, which is raised to 1e-6.
            double h = System.Math.Max(1e-6, System.Math.Abs(f0) * 1e-4);

            // Each probe moves the variable, recomputes its dependents and evaluates the model. It
            // then restores the old value and clears the faults, so the next probe is not judged
            // by this one. A failed evaluation gives NaN.
            double EvalSsrAt(double delta)
            {
                double s = double.NaN;
                v.UpdateDelta(delta);
                pools.CalculeAllVariablesThatDependOf(key);
                if (CalculateY(functionYc, varFit, [], true))
                {
                    CalculeChi2SSR(y, yc);
                    s = ssr;
                }
                v.RestoreOldValue();
                pools.CalculeAllVariablesThatDependOf(key);

                if (pools.isCancelOptimiation)
                    pools.CancelOptimizationWrite(false);
                if (pools.VariablesProblemCount() > 0)
                    pools.VariablesProblemClear();
                if (pools.ErrorsCount() > 0)
                    pools.ErrorsClear();

                return s;
            }

            double ssrPlus = EvalSsrAt(h);
            double ssrMinus = EvalSsrAt(-h);

            // Central slope. Example: ssrPlus = 10.2, ssrMinus = 9.8 and h = 0.01 give 0.4/0.02 =
            // 20.
            double slope = (ssrPlus - ssrMinus) / (2.0 * h);

            // Example: ssr0 = 10, ssrPlus = 10.3 and ssrMinus = 10.1 give dPlus = 0.3 and dMinus =
            // -0.1, which marks an extremum.
            double dPlus = ssrPlus - ssr0;
            double dMinus = ssr0 - ssrMinus;
            // Differences of opposite sign mean the SSR rises (or falls) on both sides, which
            // marks the value as an extremum.
            bool extremum = dPlus > 0 && dMinus < 0 || dPlus < 0 && dMinus > 0;

            rows.Add(new ParameterImpact(v.IndexSinText, v.Length, v.Identifier,
                f0, slope, dPlus, dMinus, extremum));
        }

        // Restore the refinement result (values, calculation objects, Chi2).
        CalculateY(functionYc, varFit, [], true);
        CalculeChi2SSR(y, yc);

        // Errors left by the restoring evaluation are cleared before the rows are returned.
        if (pools.ErrorsCount() > 0)
            pools.ErrorsClear();

        return rows;
    }

    private int[] ProcessVariablesOneByOne(IReadOnlyList<int> varFit)
    {
        // Fitted variables flagged OneByOneFit, kept in varFit order. The final Jacobian options
        // receive them as the one-by-one set.
        List<int> varToOptimize = [];
        for (int i = 0; i < varFit.Count; i++)
        {
            Variable v = pools.VariablesReadNotThreadSafe(varFit[i]);
            if (v.OneByOneFit)
                varToOptimize.Add(varFit[i]);
        }

        return varToOptimize.ToArray();
    }

    /// <summary>
    /// Processes the variables to be fitted.
    /// </summary>
    private List<int> ProcessVariablesToFit()
    {
        // Keys that are missing or null in the pool are skipped. For every fitted variable,
        // JFullyRecalcule is cleared and Lambda is reset to NaN, so damping from an earlier run
        // does not carry into this one.
        List<int> varFit = [];

        for (int i = 0; i < pools.VariableKeys.Length; i++)
        {
            if (pools.VariablesContainsKey(pools.VariableKeys[i]))
            {
                if (!pools.VariablesIsNull(pools.VariableKeys[i]))
                {
                    if (pools.VariablesReadNotThreadSafe(pools.VariableKeys[i]).IsFit)
                    {
                        varFit.Add(pools.VariablesReadNotThreadSafe(pools.VariableKeys[i]).IndexPoolVar);

                        if (pools.VariablesReadNotThreadSafe(pools.VariableKeys[i]).JFullyRecalcule)
                            pools.VariablesReadNotThreadSafe(pools.VariableKeys[i]).JFullyRecalcule = false;

                        if (!pools.VariablesReadNotThreadSafe(pools.VariableKeys[i]).Lambda.IsNaN())
                            pools.VariablesReadNotThreadSafe(pools.VariableKeys[i]).Lambda = double.NaN;
                    }
                }
            }
        }

        return varFit;
    }

    #region Otimização

    private bool Optimize(List<ICalculeYc> functionYc, int cyclesMode, List<int> varFit)
    {
        // Cycles stop when the loop counter passes cyclesMode or when runCycle is cleared. That
        // happens through stabilization at the lambda limit, convergence, lambda reaching the
        // limit, the forced lambda-out, or the end of the final polish.
        bool runCycle = true;
        lambda = 0;


        // Chi2 and ssr of the starting point, against which cycle 1 is judged.
        CalculeChi2SSR(y, yc);
        chi2Old = Chi2;
        ssrOld = ssr;

        Qu.Clear();
        bool flag = true;

        double bestChi2 = double.PositiveInfinity;
        int bestCycle = -1;
        int countCycle = 0;
        Dictionary<int, (double Chi2, Dictionary<int, double>)> eachCycles = [];

        // Cycle 0 records the starting values. It is the fallback when every cycle is worse, which
        // is reported as DIVERGED.
        SaveResult(ref bestChi2, ref bestCycle, countCycle, varFit, eachCycles);

        countCycle = 1;

        // needRecalcule is the cycle in which the full Jacobian is next rebuilt. Starting at 1,
        // the first cycle always uses it.
        int needRecalcule = 1;
        // flag2 keeps a flag3 from an earlier cycle for one more cycle. posNegative marks that the
        // last cycle did not lower the SSR.
        bool flag2 = false;
        bool posNegative = false;
        bool flag3Internal = false;
        bool highCorrelationCreated = false;
        bool canceledByUser = false;
        bool finalPolished = false;
        // Set by a lambda-out restart; from then on every cycle uses the full Jacobian.
        bool rapidJacobianRestarted = false;

        pools.TerminalWrite(TerminalLevel, string.Format(CultureInfo.InvariantCulture, "Initial: Chi2 {0}; ssr {1}",
            Chi2.ToString("F3", CultureInfo.InvariantCulture), ssr.ToString("G6", CultureInfo.InvariantCulture)));

        pools.SetIsOptimize(true);
        objectsBehindVariables = false;
        restoredToBestCycle = false;
        preventiveSuggestionAllowed = false;

        // A NaN starting Chi2 or ssr leaves nothing to compare against, so the optimization fails.
        if (pools.IsCancel || Chi2.IsNaN() || ssr.IsNaN())
            return false;

        // Each object keeps its current yc as its pre-optimization reference.
        for (int i = 0; i < functionYc.Count; i++)
            functionYc[i].SaveYcBeforeOptimization();


        for (; countCycle <= cyclesMode && runCycle; countCycle++)
        {
            // Only a user (async) cancel is finalized to the best cycle. Any other cancellation
            // leaves the loop with canceledByUser false.
            if (pools.IsCancel)// NÂO TIRAR
            {
                if (!pools.IsCancelAsync)
                    break;
                canceledByUser = true;
                break;
            }

            pools.TerminalWrite(TerminalLevel, string.Format(CultureInfo.InvariantCulture, "Cycle {0}", countCycle));

            TimeSpan t0 = PelreniaStatic.SW.Elapsed;

            //The hook-dependent calculated data is refreshed here, between
            //cycles, before the optimization reads Y or Yc.
            bool cycleHookChanged = RunCycleHooks(functionYc, varFit);
            // A cancellation during the hook's recalculation ends the loop in the same way as one
            // at the top of the cycle.
            if (cycleHookChanged && pools.IsCancel)
            {
                if (!pools.IsCancelAsync)
                    break;
                canceledByUser = true;
                break;
            }

            // A hook-refreshed cycle, like every cycle after a restart, runs
            // with the full Jacobian.
            bool posPositive = false;
            rapidLineSearchExhausted = false;
            // flag4 selects the full Jacobian in four cases: a scheduled cycle, rapid
            // recalculation off, BFGS, or after a restart or hook change. Example: in rapid mode,
            // cycle 1 sets needRecalcule to 8, so cycles 2 to 7 use the approximate Jacobian
            // unless something reschedules it.
            bool flag4 = (needRecalcule == countCycle || !isRapidRecalcule || isBFGS) | rapidJacobianRestarted | cycleHookChanged;
            (bool salt, bool flag3, flag3Internal, highCorrelationCreated, Queue<int> mgfBefore) =
                ProcessOptimization(functionYc, varFit, flag4, countCycle == 1, true, true);

            // CycleHistory.RemoveGoof edits the recorded cycles using the queue returned by
            // ProcessOptimization.
            CycleHistory.RemoveGoof(mgfBefore, eachCycles);

            // salt means ProcessOptimization stopped the cycle. Only a user cancel is marked for
            // the best-cycle finalize.
            if (salt)
            {
                if (!pools.IsCancelAsync)
                    break;
                canceledByUser = true;
                break;
            }

            if (flag3)
                flag2 = true;

            // A negative change means the cycle lowered the SSR. A zero or NaN change counts as a
            // failure and goes to stabilization.
            double ssrAverage = (ssr - ssrOld);

            // After a scheduled full-Jacobian cycle, the next one is scheduled seven cycles later.
            if (needRecalcule == countCycle)
                needRecalcule = needRecalcule + 7;

            if (!ssrAverage.IsNaN() && ssrAverage < 0)
            {
                pools.TerminalWrite(TerminalLevel + 1, TextStatistics(PelreniaStatic.SW.Elapsed - t0));
                CalculeLambda(ssrAverage);
                if (!flag)
                    flag = true;
                chi2Old = Chi2;
                ssrOld = ssr;

                // After a failed cycle, the first successful one schedules a full Jacobian for the
                // next cycle.
                if (posNegative)
                {
                    needRecalcule = countCycle + 1;
                    posNegative = false;
                }
            }
            else
            {
                posNegative = true;
                if (isBFGS)
                    optimizer.ResetBFGS();

                pools.TerminalWrite(TerminalLevel + 1, TextStatistics(PelreniaStatic.SW.Elapsed - t0));

                // Stabilization rebuilds the Jacobian fully when this cycle used the full one, or
                // when flag3Internal came back while HighCorrelation is managed.
                bool fullyRecalculeJ = flag4 || (flag3Internal && isManageHighCorrelation);

                // A true result means lambda reached its limit, or the mode has no stabilization.
                // The loop then stops and the cycle counts as a lambda-out.
                if (Stabilize(functionYc, varFit, flag3, fullyRecalculate: fullyRecalculeJ))
                {
                    runCycle = false;
                    posPositive = true;
                }
                // A NaN SSR (a failed Jacobian rebuild after stabilization) keeps the last
                // reference, so the next cycle is still judged against a number.
                else if (!ssr.IsNaN())
                    ssrOld = ssr;
            }


            // Every cycle is recorded, good or bad, before yc is copied to the experimentals. The
            // restores choose among these entries.
            SaveResult(ref bestChi2, ref bestCycle, countCycle, varFit, eachCycles);
            UpDateYcToExperimental(functionYc);

            // A flag3 cycle schedules a full Jacobian for the next cycle. flag2 repeats that
            // schedule for one cycle after flag3 stops and then clears itself.
            if (flag3 | flag2)
            {
                flag = true;
                needRecalcule = countCycle + 1;
                if (!flag3 & flag2)
                    flag2 = false;
            }

            //Este IF deve sempre ser avaliado no final, pois ele irá definir
            //se no próximo ciclo o jacob será recalculado
            if (isRapidRecalcule && !flag4 && !flag3 && !flag2 && !posNegative)
            {
                // Only a successful approximate cycle checks the drift. Example: a drift of 0.45
                // schedules the full Jacobian for the next cycle, while 0.2 keeps the approximate
                // one.
                double secantDrift = optimizer.GetLastSecantDrift();
                if (!double.IsNaN(secantDrift) && secantDrift > SecantDriftThreshold)
                    needRecalcule = countCycle + 1;
            }

            // A line search that used up every fraction forces a full Jacobian next, except under
            // BFGS, where RapidArmijoStep grows lambda instead.
            if (rapidLineSearchExhausted && !isBFGS && !flag4)
                needRecalcule = countCycle + 1;

            // Test fixture: forces a lambda-out at the pinned cycle.
            if ((int?)pools.ForcedSecantLambdaOutCycle == countCycle && !flag4 && !posPositive)
            {
                posPositive = true;
                runCycle = false;
                convergeCrit = false;
                lambda = lambdaLimit;
            }

            // On a restart the loop resumes from the best recorded point with lambda at its
            // default and the full Jacobian scheduled, and rapidJacobianRestarted keeps the full
            // Jacobian for every later cycle. The policy sees whether a restart has already
            // happened.
            if (posPositive && lambdaOutRestartPolicy.ShouldRestart(new LambdaOutState(
                    jacobianApproximateInCycle: !flag4,
                    cycle: countCycle,
                    maxCycles: cyclesMode,
                    isBfgs: isBFGS,
                    hasErrors: pools.ErrorsCount() > 0,
                    foundChi2: bestChi2,
                    alreadyRestarted: rapidJacobianRestarted))
                && RestartFromBestCycle(functionYc, varFit, eachCycles))
            {
                runCycle = true;
                lambda = lambdaDefault;
                convergeCrit = false;
                chi2Old = Chi2;
                ssrOld = ssr;
                posNegative = false;
                flag2 = false;
                needRecalcule = countCycle + 1;
                rapidJacobianRestarted = true;
            }

            // Once the polish cycle has run, the loop ends whatever its result.
            if (finalPolished)
                runCycle = false;
            else if (isFinalPolish && convergeCrit && isRapidRecalcule && !flag4 && lambda < lambdaLimit)
            {
                // Um ciclo final sobre o Jacobiano completo reduz a cauda
                // residual de um refinamento já convergido com o Jacobiano
                // aproximado; só roda com lambda abaixo do limite.
                needRecalcule = countCycle + 1;
                finalPolished = true;
                convergeCrit = false;
            }
            else if (convergeCrit || lambda >= lambdaLimit)
            {
                // Convergence, or lambda at its limit, ends the loop.
                runCycle = false;
            }
        }

        // A normal exit leaves the counter one past the last cycle, and a break leaves it on the
        // interrupted cycle. In both cases the decrement gives the last completed cycle.
        countCycle--;


        // A user cancel skips the messages and the restore below;
        // FinalizeBestResultAfterUserCancel decides the returned result.
        if (canceledByUser)
        {
            pools.SetIsOptimize(false);
            lastRunInfo.CanceledByUser = true;
            needRecalculeFully = false;
            return FinalizeBestResultAfterUserCancel(functionYc, varFit, eachCycles);
        }

        if (pools.ErrorsCount() == 0)
        {
            // CONVERGED needs LastCycleIsBest, a best cycle other than the start, and the
            // convergence flag.
            if (ConvergencePolicy.LastCycleIsBest(bestCycle, countCycle, Chi2, bestChi2) && bestCycle != 0 && convergeCrit)
            {
                pools.TerminalWrite(TerminalLevel, "CONVERGED");
            }
            else if (lambda >= lambdaLimit)
            {
                pools.TerminalWrite(TerminalLevel, "LAMBDA OUT");
            }

            if (highCorrelationCreated)
            {
                pools.TerminalWrite(TerminalLevel, "VARIABLES WITH HIGH CORRELATION");
            }

            // The preventive analysis is only suggested after an error-free
            // optimization.
            preventiveSuggestionAllowed = true;
        }
        else
        {
            pools.TerminalWrite(TerminalLevel, "PROBLEM FOUND");
            IReadOnlyList<Error> errors = pools.ErrorsRead();

            if (errors.Count > 0)
            {
                foreach (Error er in errors)
                {
                    pools.TerminalWrite(TerminalLevel + 1, $"Line {er.Line} | {er.Code} | {er.MessageError} | {er.ObjectClass} | {er.MessageObject}");
                }
            }
        }

        double t1d = 0.00001;

        // The best cycle is restored in four cases: Chi2 is NaN, errors remain and the best is not
        // cycle 0, no best was recorded, or the final Chi2 is worse than the best by more than
        // 1e-5 relative. Example: a best of 2.000 and a final of 2.001 differ by 5e-4, so the
        // restore runs.
        if (Chi2.IsNaN() || (pools.ErrorsCount() > 0 && bestCycle != 0) || (bestChi2.IsPositiveInfinity() || (((Chi2 - bestChi2) / bestChi2) > t1d)))
        {
            restoredToBestCycle = true;
            // Keeps the last cycle, so that the message below can tell whether the restore moved
            // to another cycle.
            int cloneBestcycle = countCycle;

            bestCycle = countCycle;
            pools.ErrorsClear();
            pools.CancelOptimizationWrite(false);

            int[] cycleKeys = eachCycles.Keys.ToArray();

            // The variable keys come from cycle 0's entry; SaveResult reads the same key set for
            // every later cycle.
            List<int> varKeys = eachCycles[0].Item2.Keys.ToList();

            RestoreToBestCycle(functionYc, varFit, eachCycles, cycleKeys, varKeys, ref bestChi2, ref bestCycle, ref countCycle);

            // Cycle 0 as the target means no cycle improved on the starting point.
            if (bestCycle == 0)
            {
                lastRunInfo.Diverged = true;
                pools.TerminalWrite(TerminalLevel, "DIVERGED");
                pools.TerminalWrite(TerminalLevel + 1, $"The refinable variables have been returned to the previous values.");
            }
            else if (bestCycle != cloneBestcycle)
            {
                pools.TerminalWrite(TerminalLevel + 1, $"The refinable variables have been returned to the best cycle results: " +
                    $"Cycle {bestCycle} | Chi2 {bestChi2.ToString("F3", CultureInfo.InvariantCulture)}");
            }

            UpDateYcToExperimental(functionYc);
        }

        pools.SetIsOptimize(false);


        // Records whether the last cycle scheduled a full Jacobian for a next cycle that never
        // ran.
        needRecalculeFully = needRecalcule == countCycle + 1;

        return true;
    }

    /// <summary>
    /// After a lambda-out of a cycle that ran with the approximate (secant)
    /// Jacobian, returns the variables to the best cycle's values and
    /// recalculates there. Returns <c>false</c> when the recalculation at the
    /// restored point fails.
    /// </summary>
    private bool RestartFromBestCycle(List<ICalculeYc> functionYc,
        List<int> varFit,
        Dictionary<int, (double Chi2, Dictionary<int, double>)> eachCycles)
    {
        // Errors and the optimization-cancel flag are cleared before the move, so the leftovers of
        // the lambda-out cycle do not fail the recalculation at the best point.
        int best = CycleHistory.SelectBestOverall(eachCycles);
        Dictionary<int, double> bestValues = eachCycles[best].Item2;

        if (pools.ErrorsCount() > 0)
            pools.ErrorsClear();

        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        foreach (KeyValuePair<int, double> env in bestValues)
        {
            Variable restartVar = pools.VariablesReadNotThreadSafe(env.Key);
            // Each pass applies the remaining difference. The loop stops on exact equality or
            // after MaxRestartRestorePasses passes.
            for (int step = 0; step < MaxRestartRestorePasses; step++)
            {
                double current = pools.EvaluateNode(restartVar, null, null, null);
                if (current == env.Value)
                    break;
                restartVar.UpdateDelta(env.Value - current);
            }
        }

        // Dependents are recomputed once, after every variable has moved. The model is then
        // evaluated in full at the restored point.
        pools.CalculeAllVariables();
        if (!CalculateY(functionYc, varFit, [], true))
            return false;

        UpDateYcToExperimental(functionYc);
        pools.TerminalWrite(TerminalLevel + 1, string.Format(CultureInfo.InvariantCulture,
            "{0} (Cycle {1} | Chi2 {2})", LambdaOutRestartText, best,
            Chi2.ToString("F3", CultureInfo.InvariantCulture)));
        return true;
    }


    /// <summary>
    /// Returns the refinable variables to the values of the best evaluated
    /// cycle, recalculating each target; a recalculated target that turns out
    /// worse lets the selection pick another one, until the selection repeats
    /// or every cycle was tried.
    /// </summary>
    void RestoreToBestCycle(
        List<ICalculeYc> functionYc, List<int> varFit,
        Dictionary<int, (double Chi2, Dictionary<int, double>)> eachCycles, int[] cycleKeys, List<int> varKeys,
        ref double bestChi2, ref int bestCycle, ref int countCycle)
    {
        // errorBestCycles maps each target already tried to the Chi2 it recalculated to, and
        // SelectRestoreTarget reads it when choosing the next one. correctedCycle is the last
        // target tried.
        Dictionary<int, double> errorBestCycles = [];
        int correctedCycle = -1;

        while (true)
        {
            int cloneBestcycle = CycleHistory.SelectRestoreTarget(
                cycleKeys, eachCycles, errorBestCycles, out bool exhausted);

            // A target equal to the last one tried ends the search with that cycle restored.
            if (cloneBestcycle == correctedCycle)
                break;

            if (pools.ErrorsCount() > 0)
                pools.ErrorsClear();

            for (int i = 0; i < varKeys.Count; i++)
            {
                Variable restartVar = pools.VariablesReadNotThreadSafe(varKeys[i]);
                double valorvar = pools.EvaluateNode(restartVar, null, null, null);
                double valovarsave = eachCycles[cloneBestcycle].Item2[varKeys[i]];

                // A single delta per variable, unlike the repeated passes of RestartFromBestCycle.
                restartVar.UpdateDelta(valovarsave - valorvar);
            }

            pools.CalculeAllVariables();

            // With a cancellation pending the recalculation does not reach the
            // objects: they are recalculated at the end of the run.
            bool restorePass = pools.IsCancel && !pools.IsCancelAsync;
            // The returned flag is not used; whatever Chi2 holds afterwards is recorded for this
            // target.
            CalculateY(functionYc, varFit, [], true);
            if (restorePass)
            {
                if (pools.ErrorsCount() > 0)
                    pools.ErrorsClear();

                if (pools.isCancelOptimiation)
                    pools.CancelOptimizationWrite(false);

                objectsBehindVariables = true;
            }

            errorBestCycles[cloneBestcycle] = Chi2;

            correctedCycle = cloneBestcycle;

            if (exhausted)
                break;
        }

        // The caller's best cycle, best Chi2 and cycle count all take the last target tried and
        // the Chi2 just recalculated.
        bestCycle = correctedCycle;
        bestChi2 = Chi2;
        countCycle = correctedCycle;
    }

    /// <summary>
    /// Finalizes a refinement interrupted by the user without additional
    /// cycles: the recorded cycle points are restored and recalculated, best
    /// first, and the first one that recalculates is kept. Points whose
    /// recalculation fails keep NaN Chi2 and are not selected again. Returns
    /// true when the objects were recalculated at the returned point.
    /// </summary>
    bool FinalizeBestResultAfterUserCancel(
        List<ICalculeYc> functionYc,
        List<int> varFit,
        Dictionary<int, (double Chi2, Dictionary<int, double>)> eachCycles)
    {
        int[] cycleKeys = eachCycles.Keys.ToArray();
        // checkedCycles maps each cycle tried to its recalculated Chi2, or to NaN when it failed.
        Dictionary<int, double> checkedCycles = [];

        int previousCheckedCycle = -1;
        bool restored = false;

        while (true)
        {
            int candidateCycle = CycleHistory.SelectRestoreTarget(
                cycleKeys, eachCycles, checkedCycles, out bool allChecked);

            // The search stops on a repeated selection, when all cycles were tried and the chosen
            // one failed, or when a user cancel is pending again after at least one attempt.
            if (candidateCycle == previousCheckedCycle
                || (allChecked && double.IsNaN(checkedCycles[candidateCycle]))
                || (previousCheckedCycle >= 0 && pools.IsCancelAsync))
                break;

            pools.PrepareGracefulFinalizeAfterUserCancel();

            RestoreCycleVariables(eachCycles[candidateCycle].Item2);
            restored = CalculateY(functionYc, varFit, [], true);
            // When set, UserCancelFinalizeFault can reject a cycle that did recalculate.
            if (restored
                && ((pools.UserCancelFinalizeFault?.Invoke(candidateCycle)) ?? false))
                restored = false; // rolled back as a whole — not a good cycle this time
            checkedCycles[candidateCycle] = restored ? Chi2 : double.NaN;

            previousCheckedCycle = candidateCycle;
            if (allChecked)
                break;
        }

        if (restored)
        {
            UpDateYcToExperimental(functionYc);
            pools.TerminalWrite(TerminalLevel,
                $"INTERRUPTED by user — keeping the best result obtained: " +
                $"Cycle {previousCheckedCycle} | Chi2 {Chi2.ToString("F3", CultureInfo.InvariantCulture)}");
            return true;
        }

        // If a user cancel is pending again, not even the restore without recalculation runs.
        if (pools.IsCancelAsync)
            return false;

        // Last resort: restore the best cycle without recalculating.
        int bestCycle = CycleHistory.SelectBestOverall(eachCycles);
        RestoreCycleVariables(eachCycles[bestCycle].Item2);

        // LastRun exposes the stored Chi2 of that cycle, because no recalculated value exists.
        lastRunInfo.BestCycleNotRecomputed = true;
        lastRunInfo.BestCycleStoredChi2 = eachCycles[bestCycle].Item1;

        pools.TerminalWrite(TerminalLevel,
            $"INTERRUPTED by user: the best cycle could not be recalculated " +
            $"(Cycle {bestCycle} | stored Chi2 {eachCycles[bestCycle].Item1.ToString("F3", CultureInfo.InvariantCulture)}); " +
            $"the inscription keeps its values, without results");
        return false;
    }

    /// <summary>
    /// Restores the fitted variables to the given values by precise deltas.
    /// </summary>
    private void RestoreCycleVariables(Dictionary<int, double> variables)
    {
        foreach (KeyValuePair<int, double> env in variables)
        {
            Variable v = pools.VariablesReadNotThreadSafe(env.Key);
            // Keys no longer in the pool are skipped.
            if (v is null)
                continue;

            double delta = env.Value - pools.EvaluateNode(v, null, null, null);
            v.UpdateDelta(delta);
        }

        pools.CalculeAllVariables();
    }

    (bool, bool) CalculeFunctionsYcWithNewVariables(List<ICalculeYc> functionYc,
            List<int> varFit, int[] varToJump, bool isFullRecalcule, int localTerminalLevel, int indexToUpdateOne = int.MinValue)
    {
        // Returns (stop, handled). stop is true on a cancel, or on a failure, in which case the
        // statistics are NaN. handled reports that VerifyVariablesWithProblems had to restore or
        // damp variables. UpdateVariables fails only on a user cancel.
        if (!UpdateVariables(functionYc, varFit, varToJump, indexToUpdateOne))
        {
            //	#NAO TIRAR
            Chi2 = double.NaN;
            Rwp = double.NaN;
            Rp = double.NaN;
            ssr = double.NaN;
            return (true, false);
        }

        (bool posNegativeInternal, bool posNegative, bool hasProblems) = VerifyVariablesWithProblems(
                 functionYc, varFit, varToJump, isFullRecalcule, localTerminalLevel, indexToUpdateOne);

        //Never set NaN Chi2 on async cancel: the last good value is kept.
        if (pools.IsCancelAsync)
            return (true, posNegativeInternal);

        // A NaN ssr makes Optimize treat the cycle as a failure and Stabilize treat it as a rise.
        if (hasProblems)
        {
            Chi2 = double.NaN;
            Rwp = double.NaN;
            Rp = double.NaN;
            ssr = double.NaN;
            return (true, posNegativeInternal);
        }


        if (pools.IsCancel)
            return (true, posNegativeInternal);


        // With isFullRecalcule false, the rapid update in UpDateYToOptimize is used.
        if (!CalculateY(functionYc, varFit, varToJump, isFullRecalcule))
        {
            if (pools.IsCancelAsync)
                return (true, posNegativeInternal);
            else
            {
                //	#NAO TIRAR
                Chi2 = double.NaN;
                Rwp = double.NaN;
                Rp = double.NaN;
                ssr = double.NaN;
                return (true, posNegativeInternal);
            }
        }

        if (pools.IsCancel)
            return (true, posNegativeInternal);

        return (false, posNegativeInternal);
    }

    /// <summary>
    /// Line search of the rapid-recalculation path: the step is accepted as
    /// soon as the SSR decreases by the Armijo condition
    /// (ssr_new &lt;= ssr_old - ArmijoC1 * alpha * predicted reduction);
    /// otherwise the trial is reverted and the step fraction halved, down to
    /// ArmijoAlphaMin. When every fraction fails, the BFGS lambda grows, the
    /// search is marked exhausted and the point is recalculated. Without a
    /// usable predicted reduction the plain full step is taken.
    /// </summary>
    (bool ret, bool posNegative) RapidArmijoStep(List<ICalculeYc> functionYc,
        List<int> varFit, int[] varToJump)
    {
        double ssrBefore = ssr;
        // The optimizer's predicted decrease is doubled before use. Example: a prediction of 5
        // gives 10, so at alpha 0.5 the SSR must fall below ssrBefore - 0.0005.
        double predictedReduction = 2.0 * optimizer.GetPredictedSsrDecrease();

        if (double.IsNaN(predictedReduction) || predictedReduction <= 0 || double.IsNaN(ssrBefore))
            return CalculeFunctionsYcWithNewVariables(functionYc, varFit, varToJump,
                isFullRecalcule: true, localTerminalLevel: 0);

        for (double alpha = 1.0; alpha >= ArmijoAlphaMin; alpha *= ArmijoBacktrack)
        {
            if (pools.IsCancelAsync)
                return (true, false);

            // Each trial applies alpha·dP to the current values and leaves variables in varToJump
            // alone; a Lambda left set is reset to NaN.
            for (int i = 0; i < varFit.Count; i++)
            {
                if (!varToJump.Contains(varFit[i]))
                {
                    Variable v = pools.VariablesReadNotThreadSafe(varFit[i]);
                    if (!v.Lambda.IsNaN())
                        v.Lambda = double.NaN;

                    v.UpdateDelta(alpha * dP[i, 0]);
                }
            }

            pools.CalculeAllVariables();

            // A trial is accepted when the full evaluation succeeds and its SSR meets the Armijo
            // bound.
            if (CalculateY(functionYc, varFit, [], true) && !double.IsNaN(ssr)
                && ssr <= ssrBefore - ArmijoC1 * alpha * predictedReduction)
                return (false, false);

            // A rejected trial clears its faults and restores every moved variable before the
            // next, smaller fraction.
            if (pools.isCancelOptimiation)
                pools.CancelOptimizationWrite(false);
            if (pools.VariablesProblemCount() > 0)
                pools.VariablesProblemClear();
            if (pools.ErrorsCount() > 0)
                pools.ErrorsClear();

            for (int i = 0; i < varFit.Count; i++)
            {
                if (!varToJump.Contains(varFit[i]))
                    pools.VariablesReadNotThreadSafe(varFit[i]).RestoreOldValue();
            }

            pools.CalculeAllVariables();
        }

        // Only BFGS grows lambda here. The other modes rely on rapidLineSearchExhausted, which
        // makes Optimize rebuild the Jacobian in the next cycle.
        if (isBFGS)
            lambda = LambdaSchedule.GrowOnStall(lambda, lambdaDefault, ni);

        rapidLineSearchExhausted = true;
        // The variables are back at their old values, and this evaluation refreshes yc and ssr
        // there. The step does not report a stop.
        CalculateY(functionYc, varFit, [], true);
        return (false, false);
    }

    /// <summary>
    /// Coupled step of a one-by-one member: the member moves along its own
    /// direction and its coupled partners along theirs, halving the step up
    /// to <see cref="CoupledAlphaAttempts"/> times. The step is kept when the
    /// SSR does not rise and no variable problem appears; otherwise the
    /// states are restored. Returns whether the step was kept and whether a
    /// cancellation stopped it.
    /// </summary>
    (bool, bool) CoupledOneByOneStep(List<ICalculeYc> functionYc, List<int> varFit,
        int key, int index, OneByOneCouplingStep coupling)
    {
        // Without a numeric SSR there is no baseline, so the coupled step is declined and the
        // caller takes the plain path.
        double ssrBefore = ssr;
        if (double.IsNaN(ssrBefore))
            return (false, false);

        Variable variable = pools.VariablesReadNotThreadSafe(key);
        // The member's state is captured once. The partner states are captured again in each
        // attempt, just before their deltas are added.
        Variable.CoupledState state = variable.CaptureCoupledState();
        Variable[] partners = new Variable[coupling.Indices.Length];
        Variable.CoupledState[] partnerStates = new Variable.CoupledState[partners.Length];

        for (int i = 0; i < partners.Length; i++)
            partners[i] = pools.VariablesReadNotThreadSafe(varFit[coupling.Indices[i]]);

        double alpha = 1.0;
        for (int attempt = 0; attempt < CoupledAlphaAttempts; attempt++)
        {
            if (pools.IsCancelAsync)
                return (false, true);

            if (!variable.Lambda.IsNaN())
                variable.Lambda = double.NaN;

            variable.UpdateDelta(alpha * coupling.DeltaO);

            for (int k = 0; k < partners.Length; k++)
            {
                partnerStates[k] = partners[k].CaptureCoupledState();
                partners[k].AddCoupledDelta(alpha * coupling.DeltaJ[k]);
            }

            pools.CalculeAllVariables();

            // A step is kept when the evaluation succeeds, no cancel is pending, the SSR does not
            // exceed the start and no variable problem appears. dP then records the fraction
            // taken: a step accepted in the second attempt stores 0.5·DeltaO.
            if (CalculateY(functionYc, varFit, [], true) && !pools.IsCancel
                && !double.IsNaN(ssr) && ssr <= ssrBefore && pools.VariablesProblemCount() == 0)
            {
                dP[index, 0] = alpha * coupling.DeltaO;
                return (true, false);
            }

            if (pools.isCancelOptimiation)
                pools.CancelOptimizationWrite(false);
            if (pools.VariablesProblemCount() > 0)
                pools.VariablesProblemClear();
            if (pools.ErrorsCount() > 0)
                pools.ErrorsClear();

            for (int k = 0; k < partners.Length; k++)
                partners[k].RestoreCoupledState(ref partnerStates[k]);

            variable.RestoreCoupledState(ref state);
            pools.CalculeAllVariables();

            // The step fractions are DeltaO, then DeltaO/2, then DeltaO/4.
            alpha *= 0.5;
        }

        return (false, false);
    }

    /// <summary>
    /// Optimizes the given variables one at a time, updating and verifying
    /// each before the next.
    /// </summary>
    (bool ret, bool posPositive) OptimizeVariablesOneByOne(List<ICalculeYc> functionYc, List<int> varFit, int[] varToOptimize, bool coupleToJoint = false)
    {
        try
        {
            return OptimizeVariablesOneByOneCore(functionYc, varFit, varToOptimize,
                coupleToJoint);

        }
        finally
        {
            // The pending null-column report is written on every path out.
            optimizer.ReportPendingNullColumns();
        }
    }

    (bool ret, bool posPositive) OptimizeVariablesOneByOneCore(List<ICalculeYc> functionYc,
        List<int> varFit, int[] varToOptimize, bool coupleToJoint)
    {
        // An empty member list returns (true, false) at once.
        if (varToOptimize.Length == 0)
            return (true, false);

        // Members already optimized in this pass, offered as coupling
        // partners of the following ones.
        List<int> earlierMembers = [];

        bool posFalse = false;
        bool posTrue = false;

        for (int k = 0; k < varToOptimize.Length; k++)
        {
            // key is the member's position in varFit and its dP row. Members not found in varFit
            // (-1) are skipped.
            int key = varFit.IndexOf(varToOptimize[k]);

            //	#NAO RETIRAR
            if (key >= 0 && pools.VariablesContainsKeyNotThreadSafe(varToOptimize[k]))
            {
                (GOSResult result, _, _, iMatrix singleDP) = optimizer.Optimize(
                    functionYc,
                    varFit,
                    new DataReadOnly(y, yc, ycOld, w),
                    new NLSOptions([], null, true, false, true, isMarquardt, isDualSideDerivate, isNormalizeA,
                        isManageHighCorrelation, dHighCorrelationLimit, lambda, 1)
                    { CoupleOneByOneToJoint = coupleToJoint,
                      CoupledPartners = coupleToJoint ? earlierMembers.ToArray() : null },
                    varToOptimize[k]);

                if (!result.Success)
                    return (true, false); // a failure in the one-by-one solve cancels the calculation

                if (pools.IsCancel)
                    return (true, false);

                // The null columns of each member's solve are collected for the refined test in
                // CalculeFinalESD.
                lastPassNullColumns.UnionWith(optimizer.LastNullColumns);

                // The single-variable step goes into the member's dP row, which UpdateVariables
                // reads through indexToUpdateOne.
                dP[key, 0] = singleDP[0, 0];

                bool ok;

                if (coupleToJoint)
                {
                    OneByOneCouplingStep coupling = optimizer.GetLastOneByOneCoupling();

                    if (coupling is not null)
                    {
                        (ok, bool coupledStop) = CoupledOneByOneStep(functionYc,
                            varFit, varToOptimize[k], key, coupling);

                        if (coupledStop)
                            return (true, posTrue);

                        // A kept coupled step records the member's ESD at the new point and adds
                        // the member to the partners of later members. The plain update below is
                        // skipped.
                        if (ok)
                        {
                            CalculeChi2SSR(y, yc);
                            optimizer.CalculeESDVariablesFit([varToOptimize[k]], [], Chi2, key);
                            earlierMembers.Add(varToOptimize[k]);
                            continue;
                        }
                    }
                }

                (bool ret, bool posNegativeInternal) = CalculeFunctionsYcWithNewVariables(
                    functionYc,
                    [varToOptimize[k]],
                    [],
                    isFullRecalcule: true,
                    localTerminalLevel: 1,
                    indexToUpdateOne: key);

                ok = ret;
                bool posNegative = posNegativeInternal;

                // ret false means the plain update succeeded, so the member's ESD is computed at
                // the new point and it becomes a partner.
                if (!ret)
                {
                    //	#NAO RETIRAR
                    CalculeChi2SSR(y, yc);
                    optimizer.CalculeESDVariablesFit([varToOptimize[k]], [], Chi2, key);
                    earlierMembers.Add(varToOptimize[k]);
                }

                if (ok && !posFalse)
                    posFalse = true;

                if (posNegative && !posTrue)
                    posTrue = true;

                // A cancellation after any member stops the pass and keeps the posTrue seen so
                // far.
                if (pools.IsCancel)
                    return (true, posTrue);
            }
        }

        return (false, posTrue);
    }

    private bool UpdateVariables(List<ICalculeYc> functionYc, List<int> varFit,
        int[] varToJump, int indexToUpdateOne = int.MinValue)
    {
        // Applies dP to each fitted variable. With indexToUpdateOne set, every varFit entry takes
        // that single row; the one-by-one path uses this by passing a one-element varFit.
        // varToJump holds variables back only when HighCorrelation is managed.
        TimeSpan t1 = PelreniaStatic.SW.Elapsed;
        for (int i = 0; i < varFit.Count; i++)
        {
            if (pools.IsCancelAsync)
                return false;

            if (!isManageHighCorrelation || !varToJump.Contains(varFit[i]))
            {
                double dif = 0.0;
                if (indexToUpdateOne == int.MinValue)
                    dif = dP[i, 0];
                else
                    dif = dP[indexToUpdateOne, 0];

                if (!pools.VariablesReadNotThreadSafe(varFit[i]).Lambda.IsNaN())
                    pools.VariablesReadNotThreadSafe(varFit[i]).Lambda = double.NaN;

                pools.VariablesReadNotThreadSafe(varFit[i]).UpdateDelta(dif);
            }
        }

        // Dependents are recomputed once, after all deltas are applied.
        pools.CalculeAllVariables();

        if (pools.TerminalDetail)
        {
            pools.TerminalWrite(TerminalLevel + 2, $"Atualizando as variáveis após otimização [{(PelreniaStatic.SW.Elapsed - t1).TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}ms]");
        }
        return true;
    }

    /// <summary>
    /// Handles a step after the update. Variables out of limits or with problems go back to their
    /// old values, and the model is re-evaluated until it calculates. Each problem variable is then
    /// retried with a damped step. Returns (first, posNegative, hasProblems); hasProblems is true
    /// only on a user cancel in the damping loop.
    /// </summary>
    private (bool first, bool posNegative, bool hasProblems) VerifyVariablesWithProblems(
        List<ICalculeYc> functionYc, List<int> varFit, int[] varToJump, bool isFullRecalcule, int localTerminalLevel, int indexToUpdateOne = int.MinValue)
    {
        TimeSpan t1 = PelreniaStatic.SW.Elapsed;
        bool posNegative = false;
        bool first = false;

        IList<int> varsToUpdate = FindVariablesProblem(functionYc);

        foreach (int variableIndex in varsToUpdate)
        {
            Variable v = pools.VariablesReadNotThreadSafe(variableIndex);
            v?.RestoreOldValue();
        }

        List<int> varsIndexProblem = [];

        bool flag2 = true;

        pools.CalculeAllVariables();

        // Each failed evaluation restores the listed problem variables. The loop ends when
        // evaluation succeeds, or when the problem set repeats the variables that could not be
        // restored. A failure with no listed problem returns at once.
        while (!CalculateY(functionYc, varFit, varToJump, isFullRecalcule) && flag2)
        {
            flag2 = false;

            if (pools.IsCancelAsync)
                return (false, true, false);

            if (pools.VariablesProblemCount() > 0)
            {
                IReadOnlyList<Variable> vp = pools.VariablesProblemRead();

                flag2 = !vp.Select(x => x.IndexPoolVar).IsAllEqual(varsIndexProblem);
                varsIndexProblem.Clear();

                for (int j = 0; j < vp.Count; j++)
                {
                    Variable v = pools.VariablesReadNotThreadSafe(vp[j].IndexPoolVar);

                    if (!varsToUpdate.Contains(v.IndexPoolVar))
                        varsToUpdate.Add(v.IndexPoolVar);

                    if (v.CanRstoreOldValue)
                        v.RestoreOldValue();
                    else
                        varsIndexProblem.Add(v.IndexPoolVar);
                }

                pools.CalculeAllVariables();

                if (pools.isCancelOptimiation)
                    pools.CancelOptimizationWrite(false);

                pools.VariablesProblemClear();
            }
            else
            {
                return (false, true, false);
            }
        }
        // Node problems without a variable are only reported, then cleared.
        IReadOnlyList<(IEnumerable<Node>, string, byte)> elementsWithoutVarsOnProblem = pools.NodesProblemWithoutVariablesRead();

        if (elementsWithoutVarsOnProblem is not null && elementsWithoutVarsOnProblem.Count > 0)
        {
            foreach ((IEnumerable<Node> elements, string messageError, _) in elementsWithoutVarsOnProblem)
            {
                string elms = elements.Aggregate(String.Empty, (x, y) => x + (string.Concat(new string('\t', TerminalLevel + 2 + localTerminalLevel),
                    y is Variable vv
                    ? vv.ToStringWithValueLine()
                    : $"line {y.Line} value {pools.EvaluateNode(y).ToString("G3", CultureInfo.InvariantCulture)}")
                    + ": " + messageError + (y == elements.Last() ? string.Empty : Environment.NewLine)));

                pools.TerminalWrite(TerminalLevel + 1 + localTerminalLevel, $"INDIRECT ERROR. The following decimal parameters may be indirectly associated with problems. Consider changing them manually: ");
                pools.TerminalWrite(0, elms);
            }

        }


        pools.NodesProblemWithoutVariablesClear();

        // lastSSR is the SSR that a replayed damped step must not exceed; each replay kept lowers
        // the bound to its own SSR.
        double lastSSR = ssr;
        bool flag3 = true;
        bool flag4 = true;
        List<string> listErrors = null;
        bool dampingFailed = false;

        // Damped trial steps that evaluated are stored with their SSR and delta. The next round
        // replays them lowest SSR first, keeping a step only if it does not raise the SSR.
        List<(int VarIndex, double BeforeSSR, double DeltaOfVar)> countVarsOnProbNegativeSSR = [];

        // firstCount is the size of the first round's list; at the end it tells whether some
        // variables were damped.
        int firstCount = 0;
        double maxLambda = 0;

        // flag4 marks the first round. That round writes the problem header and the errors, and
        // uses the list from the restore above instead of searching again.
        while (flag3)
        {
            if (pools.IsCancelAsync)
                return (false, false, true);

            posNegative = false;

            flag3 = false;
            if (!flag4)
                varsToUpdate = FindVariablesProblem(functionYc);

            // Stored entries whose SSR lies above the bound are dropped and their variables
            // retried; a stored SSR of 0 is never dropped here.
            if (countVarsOnProbNegativeSSR.Count > 0)
            {
                for (int i = 0; i < countVarsOnProbNegativeSSR.Count; i++)
                {
                    //	#NAO TIRAR: Apenas para remoção
                    if (countVarsOnProbNegativeSSR[i].BeforeSSR != 0 && countVarsOnProbNegativeSSR[i].BeforeSSR > lastSSR)
                    {
                        if (!varsToUpdate.Contains(countVarsOnProbNegativeSSR[i].VarIndex))
                            varsToUpdate.Add(countVarsOnProbNegativeSSR[i].VarIndex);

                        countVarsOnProbNegativeSSR.RemoveAt(i);
                        i--;
                    }
                }

                List<(int VarIndex, double BeforeSSR, double DeltaOfVar)> ordVarsIndexProbNegSSR = [.. countVarsOnProbNegativeSSR.OrderBy(x => x.BeforeSSR)];

                for (int i = 0; i < ordVarsIndexProbNegSSR.Count; i++)
                {
                    int varIndex = ordVarsIndexProbNegSSR[i].VarIndex;

                    double deltaOfVar = ordVarsIndexProbNegSSR[i].DeltaOfVar;

                    Variable v = pools.VariablesReadNotThreadSafe(varIndex);
                    v.UpdateDelta(deltaOfVar);


                    // A replay that fails, or in rapid mode puts a parameter out of limits, is
                    // undone and its variable is retried.
                    if (!CalculateY(functionYc, varFit, varToJump, isFullRecalcule) ||
                        (!isFullRecalcule && HasParameterOutOfLimits(functionYc)))
                    {
                        if (pools.isCancelOptimiation)
                            pools.CancelOptimizationWrite(false);

                        pools.VariablesProblemClear();
                        v.RestoreOldValue();
                        pools.CalculeAllVariablesThatDependOf(v.IndexPoolVar);


                        if (!varsToUpdate.Contains(varIndex))
                            varsToUpdate.Add(varIndex);
                    }
                    else
                    {
                        if (ssr > lastSSR)
                        {
                            if (!varsToUpdate.Contains(varIndex))
                                varsToUpdate.Add(varIndex);
                        }
                        else
                        {
                            countVarsOnProbNegativeSSR.RemoveAt(countVarsOnProbNegativeSSR.FindIndex(x => x.VarIndex == varIndex));

                            lastSSR = ssr;
                        }
                    }
                }
            }

            bool flagAverageLambda = true;
            bool flagUnchangedValues = true;

            if (varsToUpdate.Count > 0)
            {
                flag3 = true;
                if (!posNegative)
                    posNegative = true;

                if (!first)
                    first = true;

                t1 = PelreniaStatic.SW.Elapsed;

                if (flag4)
                {
                    pools.TerminalWrite(TerminalLevel + 1 + localTerminalLevel, "There were problems updating the variables:");
                }


                if (flag4)
                    firstCount = varsToUpdate.Count;

                for (int i = 0; i < varsToUpdate.Count; i++)
                {
                    if (pools.IsCancelAsync)
                        return (false, false, true);

                    Variable v = pools.VariablesReadNotThreadSafe(varsToUpdate[i]);

                    if (!isManageHighCorrelation || !varToJump.Contains(v.IndexPoolVar))
                    {
                        if (v.IsFit)
                        {
                            if (flag4)
                            {
                                string textError = v.GetErrorOptimizing()?.ErrorToString();

                                if (!string.IsNullOrWhiteSpace(textError))
                                {
                                    bool exist = false;
                                    for (int k = 0; k < (listErrors ?? []).Count; k++)
                                    {
                                        if (listErrors[k] == textError)
                                            exist = true;
                                    }

                                    if (!exist)
                                    {
                                        (listErrors ?? (listErrors = [])).Add(textError);
                                        pools.TerminalWrite(TerminalLevel + 2 + localTerminalLevel, textError);
                                    }
                                }
                                else
                                {
                                    pools.TerminalWrite(TerminalLevel + 2 + localTerminalLevel,
                                        $"The {v.ToStringWithValueLine()} caused an error during calculation.");
                                }

                                v.ClearErrorMessageOptimize();
                            }


                            // Lambda ladder: NaN or 0 becomes 1, then it grows by one per round up
                            // to DampingLimit, and after that it is infinite and the step is zero.
                            // Example: if baseDamping were 10, a Lambda of 2 would divide the dP
                            // row by 100.
                            if (v.Lambda.IsNaN() || v.Lambda == 0)
                                v.Lambda = 1;
                            else if (v.Lambda < DampingLimit)
                                v.Lambda = v.Lambda + 1;
                            else
                                v.Lambda = Double.PositiveInfinity;

                            if (v.Lambda > maxLambda)
                                maxLambda = v.Lambda.IsPositiveInfinity() ? this.DampingLimit : v.Lambda;

                            if (!v.JFullyRecalcule)
                                v.JFullyRecalcule = true;

                            // In one-by-one mode the shared row is used; otherwise the variable's
                            // varFit position is used. A variable outside varFit (-1) is skipped.
                            int innerIndexToUpdateOne = indexToUpdateOne != int.MinValue ? indexToUpdateOne : varFit.IndexOf(v.IndexPoolVar);

                            //	#NAO RETIRAR
                            if (innerIndexToUpdateOne >= 0 && innerIndexToUpdateOne < dP.RowCount)
                            {
                                double beforeV = pools.EvaluateNode(v);

                                if (v.Lambda == Double.PositiveInfinity)
                                    v.UpdateDelta(0.0);
                                else
                                    v.UpdateDelta(dP[innerIndexToUpdateOne, 0] / System.Math.Pow(this.baseDamping, v.Lambda));

                                pools.CalculeAllVariablesThatDependOf(v.IndexPoolVar);

                                if (flagAverageLambda && v.Lambda != Double.PositiveInfinity)
                                    flagAverageLambda = false;

                                double afterV = pools.EvaluateNode(v);

                                if (flagUnchangedValues && System.Math.Abs(beforeV - afterV) > 1e-12)
                                    flagUnchangedValues = false;

                                // A nonzero delta is tried on the model. A failure, a new problem,
                                // or in rapid mode a limit breach undoes it and records nothing.
                                if (v.Delta != 0)
                                {
                                    if (!CalculateY(functionYc, varFit, varToJump, isFullRecalcule) ||
                                        pools.VariablesProblemCount() > 0 ||
                                        (!isFullRecalcule && HasParameterOutOfLimits(functionYc)))
                                    {
                                        if (pools.isCancelOptimiation)
                                            pools.CancelOptimizationWrite(false);

                                        pools.VariablesProblemClear();
                                        v.RestoreOldValue();
                                        pools.CalculeAllVariablesThatDependOf(v.IndexPoolVar);

                                        continue;
                                    }
                                }

                                // The trial's SSR and delta are stored and the variable is put
                                // back; the step is applied only when it is replayed in the next
                                // round.
                                countVarsOnProbNegativeSSR.Add(new(v.IndexPoolVar, ssr, v.Delta));
                                v.RestoreOldValue();
                                pools.CalculeAllVariablesThatDependOf(v.IndexPoolVar);
                            }
                        }
                    }
                }

                // No variable could be damped: the lambda grows and the
                // variables keep their previous values.
                if (flagAverageLambda | flagUnchangedValues)
                {
                    // Example: if lambdaDefault were 0.01 and ni 10, a lambda under 0.1 would jump
                    // to 0.1. Otherwise lambda is multiplied by ni and capped at lambdaLimit.
                    if (lambda < lambdaDefault * ni)
                        lambda = lambdaDefault * ni;
                    else
                    {
                        lambda = lambda * ni;
                        if (lambda > lambdaLimit)
                            lambda = lambdaLimit;
                    }

                    dampingFailed = true;
                    // The damping rounds end here and the variables keep their previous values.
                    flag3 = false;
                    if (varsToUpdate.Count > 0)
                    {
                        pools.TerminalWrite(TerminalLevel + 2 + localTerminalLevel,
                            $"The variables below couldn't be damped. Its value was returned to its previous value");
                        for (int k = 0; k < varsToUpdate.Count; k++)
                        {
                            pools.TerminalWrite(TerminalLevel + 3 + localTerminalLevel, pools.VariablesRead(varsToUpdate[k]).ToStringWithValueLine());
                        }
                    }
                }

                pools.VariablesProblemClear();

                if (pools.isCancelOptimiation)
                    pools.CancelOptimizationWrite(false);
            }
            else if (pools.isCancelOptimiation && !pools.IsCancelAsync)
            {
                pools.TerminalWrite(TerminalLevel + 2 + localTerminalLevel, string.Format(CultureInfo.InvariantCulture,
                    "An error was encountered while updating the fitted variables. However, no variable was directly associated with the error. All variables returned to their previous values"));

                //	#NAO RETIRAR
                for (int i = 0; i < varFit.Count; i++)
                    pools.VariablesReadNotThreadSafe(varFit[i]).RestoreOldValue();

                pools.CalculeAllVariables();
                pools.CancelOptimizationWrite(false);
                posNegative = true;
            }


            flag4 = false;
        }

        // A final search for variables still out of limits or with problems.
        varsToUpdate = FindVariablesProblem(functionYc);


        // Entries whose stored SSR is above the final SSR are the steps that could not be kept.
        List<(int VarIndex, double BeforeSSR, double DeltaOfVar)> problematicVars =
            [.. countVarsOnProbNegativeSSR.Where((x) => x.BeforeSSR > ssr)];

        if (problematicVars.Count > 0)
        {
            // Fewer failures than first-round problems means the others were damped.
            bool is2 = firstCount > problematicVars.Count;

            pools.TerminalWrite(TerminalLevel + 2 + localTerminalLevel,
                $"The variables below cound not be damped and were restored to their previous value(s)." +
                (is2 ? " The other variable(s) was(were) successfully damped." : string.Empty)
                + $" [{(PelreniaStatic.SW.Elapsed - t1).TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}ms]");

            for (int k = 0; k < problematicVars.Count; k++)
            {
                int varIndex = problematicVars[k].VarIndex;
                Variable v = pools.VariablesReadNotThreadSafe(varIndex);

                pools.TerminalWrite(TerminalLevel + 3 + localTerminalLevel, v.ToStringWithValueLine());
            }
        }
        else if (varsToUpdate.Count == 0 && first && !dampingFailed)
        {
            pools.TerminalWrite(TerminalLevel + 2 + localTerminalLevel,
                $"The problematic variables were successfully damped. " +
                $"[{(PelreniaStatic.SW.Elapsed - t1).TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}ms]");
        }


        return (first, posNegative, false);
    }

    void PreCalculeNodesForVerification(List<ICalculeYc> functionYc)
    {
        // Runs only the node pre-calculation of every object, with OnlyCalculeNode set, so that
        // limits and NaN values can be checked without calling CalculateYc.
        pools.OnlyCalculeNode = true;

        using (StageBarrier.Stage(CalculationStage.PreCalculate))
        {
            for (int i = 0; i < functionYc.Count; i++)
            {
                functionYc[i].PreCalculateNode();
                functionYc[i].PreCalculate();
            }

            pools.OnlyCalculeNode = false;
        }
    }

    private bool HasParameterOutOfLimits(List<ICalculeYc> functionYc)
    {
        // The variable-problem list gives the verdict. The list and the optimization-cancel flag
        // are then cleared, so the check leaves no problems behind.
        PreCalculeNodesForVerification(functionYc);

        bool hasFault = pools.VariablesProblemCount() > 0;

        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        pools.VariablesProblemClear();

        return hasFault;
    }

    private IList<int> FindVariablesProblem(List<ICalculeYc> functionYc)
    {
        // Collects the fitted variables to retry, each restored to its old value. Sources:
        // variables out of limits, where a dependent one points to the fitted variables it depends
        // on; variables on the problem list; then a node pre-calculation with a NaN check, whose
        // problems are added last.
        List<int> varsToUpdate = [];

        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        for (int i = 0; i < pools.VariablesCount(); i++)
        {
            if (pools.IsCancelAsync)
                return varsToUpdate;

            Variable v = pools.VariablesRead(pools.VariableKeys[i]);

            if (v?.IsOutOfLimits == true)
            {
                if (v.IsFit)
                {
                    if (!varsToUpdate.Contains(v.IndexPoolVar))
                        varsToUpdate.Add(v.IndexPoolVar);

                    v.RestoreOldValue();
                    pools.CalculeAllVariablesThatDependOf(v.IndexPoolVar);
                }
                else
                {
                    // For a non-fitted variable out of limits, all the fitted variables it depends
                    // on are restored first, and their dependents are recomputed afterwards.
                    IReadOnlyList<Variable> vT = v.GetVariablesFitDependence();

                    foreach (Variable vtt in vT)
                    {
                        if (!varsToUpdate.Contains(vtt.IndexPoolVar))
                            varsToUpdate.Add(vtt.IndexPoolVar);

                        vtt.RestoreOldValue();
                    }

                    foreach (Variable vtt in vT)
                    {
                        pools.CalculeAllVariablesThatDependOf(vtt.IndexPoolVar);
                    }
                }

                if (pools.VariablesProblemContain(v.IndexPoolVar))
                    pools.VariablesProblemRemove(v);
            }
        }


        // Problem variables are restored first and their dependents recomputed in a second loop,
        // so the dependents see every restored value.
        for (int i = 0; i < pools.VariablesProblemCount(); i++)
        {
            if (pools.IsCancelAsync)
                return varsToUpdate;

            Variable v = pools.VariablesRead(pools.VariablesProblemRead(i).IndexPoolVar);

            if (v is not null)
            {
                if (!varsToUpdate.Contains(v.IndexPoolVar))
                    varsToUpdate.Add(v.IndexPoolVar);

                //Restaurando o valor antigo o mesmo irá calcular a parte do codigo que está dependente deste nó
                v.RestoreOldValue();
            }
        }

        for (int i = 0; i < pools.VariablesProblemCount(); i++)
        {
            if (pools.IsCancelAsync)
                return varsToUpdate;

            pools.CalculeAllVariablesThatDependOf(pools.VariablesProblemRead(i).IndexPoolVar);
        }


        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        pools.VariablesProblemClear();

        for (int i = 0; i < pools.VariablesCount(); i++)
        {
            if (pools.IsCancelAsync)
                return varsToUpdate;

            //Variáveis que não são fitadas não são pré-calculadas pelo nó local,
            //por isso a função PreCalculeNode é usada aqui.
            if (pools.VariablesRead(pools.VariableKeys[i]) is not null
                && !pools.VariablesRead(pools.VariableKeys[i]).IsFit)
            {
                pools.VariablesRead(pools.VariableKeys[i]).PreCalculeNode();
            }
        }

        int errc = pools.ErrorsCount();

        PreCalculeNodesForVerification(functionYc);

        int countErro = pools.ErrorsCount();

        TimeSpan t2 = PelreniaStatic.SW.Elapsed;

        // The index loops rely on the pool and VariableKeys having the same length.
        if (pools.VariablesCount() != pools.VariableKeys.Length)
            throw new Exception($"VariablesCount != Keys.Length");

        for (int i = 0; i < pools.VariablesCount(); i++)
        {
            if (pools.IsCancelAsync)
                return varsToUpdate;

            try
            {
                if (pools.VariablesIsNull(pools.VariableKeys[i]))
                    continue;
            }
            catch (Exception ex)
            {
                throw new Exception($"Erro ao acessar VariablesIsNull i={i} key={pools.VariableKeys[i]}: {ex.Message}");
            }

            Variable v = pools.VariablesRead(pools.VariableKeys[i]);

            if (v is not null)
            {
                // A NaN value in a variable that is not internally dependent and not yet listed is
                // reported as an error node.
                if (!v.IsInternalDependent && double.IsNaN(pools.EvaluateNode(v)) && !pools.VariablesProblemContain(v))
                {
                    pools.AddErrorNode(TerminalLevel + 1, v.Line, 3210, "Variables", string.Empty, v);
                }
            }
        }

        IReadOnlyList<Variable> vr = pools.VariablesProblemRead();

        for (int i = 0; i < vr.Count; i++)
        {
            if (pools.IsCancelAsync)
                return varsToUpdate;

            if (!varsToUpdate.Contains(vr[i].IndexPoolVar))
                varsToUpdate.Add(vr[i].IndexPoolVar);
        }

        if (pools.TerminalDetail)
        {
            pools.TerminalWrite(TerminalLevel + 2, $"Verificação das variáveis NaN [{(PelreniaStatic.SW.Elapsed - t2).TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}ms]");
        }

        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        pools.VariablesProblemClear();

        return varsToUpdate;

    }

    bool CalculateY(List<ICalculeYc> functionYc, List<int> varFit, int[] varToJump, bool isFullyRecalcule)
    {
        // Evaluates the point and refreshes Chi2 and ssr; returns false on a cancellation or a NaN
        // Chi2. Full recalculations also log failed passes, run inside the error barrier when it
        // is active, feed the profiler and may recollect the function-limit parameters after a
        // failure.
        if (pools.IsCancel)
            return false;

        // Function-limit parameters added by this pass start at this count; the later truncations
        // cut back to it.
        int functionLimitsBefore = pools.FunctionLimitParametersCount();

        // Only full recalculations are recorded in the failed-pass log.
        FailedPassLog failedPassLog = isFullyRecalcule
            ? pools.FailedPassLog
            : null;

        failedPassLog?.BeginPass(true);

        long profileBegin = pools.Profiler.Begin();

        bool barrier = isFullyRecalcule && pools.IsErrorBarrierActive;

        if (barrier)
            pools.SetErrorBarrierPass(true);

        try
        {
            UpDateYToOptimize(functionYc, varFit, varToJump, isFullyRecalcule);
        }
        finally
        {
            if (barrier)
                pools.SetErrorBarrierPass(false);
        }

        if (isFullyRecalcule)
        {
            pools.Profiler.EndFullPass(profileBegin, pools.IsCancel,
                passAfterRecollection);
            passAfterRecollection = false;
        }

        if (pools.IsCancel)
        {
            if (isFullyRecalcule)
            {
                // RecollectFunctionLimits is attempted when skipRecollection is true, or when the
                // policy is Calculable with skipRecollection false. Any other policy with the
                // barrier active does not attempt it.
                bool skipRecollection = !barrier ||
                    pools.FunctionLimitRecollection == FunctionLimitRecollection.Always ||
                    pools.SkipFunctionLimitChannelInPass;
                bool recollectCalculable = !skipRecollection &&
                    pools.FunctionLimitRecollection == FunctionLimitRecollection.Calculable;

                // An absurd point drops the function-limit parameters of the pass.
                if (!skipRecollection && pools.IsFunctionLimitPointAbsurd)
                    pools.FunctionLimitParametersTruncate(functionLimitsBefore);

                // The failed pass is logged with its variable problems and its own function-limit
                // entries.
                failedPassLog?.RecordFailedPass(
                    pools.VariablesProblemRead(),
                    ReadFunctionLimitEntries(functionLimitsBefore));

                (Node Persistent, byte Code, string Body, CalculationStage Stage)[] recollectionTail =
                    recollectCalculable
                        ? ReadFunctionLimitTail(functionLimitsBefore)
                        : null;

                long recollectionBegin = pools.Profiler.Begin();

                if ((skipRecollection ||
                        recollectCalculable) &&
                    RecollectFunctionLimits(functionYc, functionLimitsBefore))
                {
                    pools.Profiler.EndRecollection(recollectionBegin);

                    // The next evaluation follows a recollection.
                    passAfterRecollection = true;

                    failedPassLog?.SetLastRecollected(
                        ReadFunctionLimitEntries(functionLimitsBefore));
                }

                // Under the Calculable policy the function-limit parameters
                // of the failed pass are the ones reported, not those of the
                // recollection.
                if (recollectionTail != null)
                {
                    // The recollection's entries are discarded and the snapshot taken before it is
                    // added back with its stages.
                    pools.FunctionLimitParametersTruncate(functionLimitsBefore);

                    foreach ((Node persistent, byte code, string body, CalculationStage stage) in recollectionTail)
                        pools.FunctionLimitParametersAdd(new[] { persistent }, code, body, stage);
                }
            }

            return false;
        }

        // A successful pass refreshes Chi2 and ssr from the new yc.
        CalculeChi2SSR(y, yc);

        if (pools.IsCancel || double.IsNaN(Chi2))
            return false;

        return true;
    }

    /// <summary>
    /// Re-evaluates the point collecting the function-limit parameters,
    /// single-threaded and with the errors and the optimization cancellation
    /// of the enclosing pass set aside and restored afterwards. An absurd
    /// point drops the collected parameters. Returns false when the
    /// recollection is off or not applicable.
    /// </summary>
    private bool RecollectFunctionLimits(List<ICalculeYc> functionYc, int functionLimitsBefore)
    {
        if (pools.IsCancelAsync)
            return false;

        // The Off policy, and WellLimits with RecollectOnlyWithReader but no reader, return false
        // without recollecting.
        if (pools.FunctionLimitRecollection == FunctionLimitRecollection.Off)
            return false;

        if (pools.FunctionLimitRecollection == FunctionLimitRecollection.WellLimits
            && pools.RecollectOnlyWithReader
            && !pools.HasFunctionLimitReader)
            return false;

        long recollectionBegin = Stopwatch.GetTimestamp();

        bool isOptim = pools.isCancelOptimiation;

        // The errors, the thread count and the optimization-cancel flag are saved here and
        // restored in finally. The collection runs on one thread.
        Error[] errorsBefore = pools.ErrorsRead().ToArray();

        int threadsBefore = pools.CountThreadsRead();
        pools.FunctionLimitParametersTruncate(functionLimitsBefore);


        if (isOptim)
            pools.CancelOptimizationWrite(false);

        // The enclosing errors are kept aside and restored at the end.
        if (errorsBefore.Length > 0)
            pools.ErrorsClear();

        pools.CountThreadsWrite(1);
        pools.SetCollectingFunctionLimits(true);

        bool success = false;
        bool best = false;

        try
        {
            for (int i = 0; i < functionYc.Count; i++)
            {
                if (pools.IsCancel || pools.IsFunctionLimitPointAbsurd)
                {
                    break;
                }

                using (StageBarrier.Stage(CalculationStage.PreCalculate))
                {
                    functionYc[i].PreCalculateNode();
                    if (pools.IsCancel || pools.IsFunctionLimitPointAbsurd)
                        break;
                    functionYc[i].PreCalculate();
                    if (pools.IsCancel || pools.IsFunctionLimitPointAbsurd)
                        break;
                }

                using (StageBarrier.Stage(CalculationStage.CalculateCycle))
                {
                    functionYc[i].CalculateYc(false);
                }
            }

            // An absurd point keeps none of the collected parameters.
            if (success = pools.IsFunctionLimitPointAbsurd)
            {
                // success holds the absurd-point flag. best records whether the absurd point had
                // collected parameters before they are dropped.
                best = pools.FunctionLimitParametersCount() > functionLimitsBefore;
                pools.FunctionLimitParametersTruncate(functionLimitsBefore);
            }
        }
        finally
        {
            pools.SetCollectingFunctionLimits(false);
            pools.CountThreadsWrite(threadsBefore);

            if (pools.ErrorsCount() > 0)
                pools.ErrorsClear();

            for (int i = 0; i < errorsBefore.Length; i++)
                pools.ErrorsWrite(errorsBefore[i]);

            if (isOptim)
                pools.CancelOptimizationWrite(true);

            pools.FunctionLimitRecollectionCount(
                Stopwatch.GetTimestamp() - recollectionBegin, success, best);
        }

        // Returns true whenever the recollection ran, whatever it found.
        return true;
    }

    /// <summary>
    /// Snapshot of the function-limit parameters from <paramref name="from"/>
    /// up to now, with their stages.
    /// </summary>
    private (Node Persistent, byte Code, string Body, CalculationStage Stage)[] ReadFunctionLimitTail(int from)
    {
        // A from at or past the end gives an empty array, and an entry with no matching stage gets
        // CalculationStage.None.
        IReadOnlyList<(Node Persistent, byte Code, string Body)> all = pools.FunctionLimitParametersRead();
        if (all == null || all.Count <= from)
            return [];

        IReadOnlyList<CalculationStage> stages = pools.FunctionLimitParameterStagesRead();
        (Node, byte, string, CalculationStage)[] tail = new (Node, byte, string, CalculationStage)[all.Count - from];
        for (int i = 0; i < tail.Length; i++)
        {
            (Node persistent, byte code, string body) = all[from + i];
            tail[i] = (persistent, code, body,
                stages != null && from + i < stages.Count
                    ? stages[from + i]
                    : CalculationStage.None);
        }

        return tail;
    }

    /// <summary>
    /// The function-limit records added from <paramref name="from"/> on,
    /// reduced to the entry data (line, parameter, repair code, stage).
    /// </summary>
    private FailedPassChannel2Entry[] ReadFunctionLimitEntries(int from)
    {
        // Same indexing as ReadFunctionLimitTail, keeping each node's line and parameter index.
        IReadOnlyList<(Node Persistent, byte Code, string Body)> all = pools.FunctionLimitParametersRead();
        if (all == null || all.Count <= from)
            return [];

        IReadOnlyList<CalculationStage> stages = pools.FunctionLimitParameterStagesRead();
        FailedPassChannel2Entry[] entries = new FailedPassChannel2Entry[all.Count - from];
        for (int i = 0; i < entries.Length; i++)
        {
            (Node persistent, byte code, _) = all[from + i];
            CalculationStage stage = stages != null && from + i < stages.Count
                ? stages[from + i]
                : CalculationStage.None;
            entries[i] = new FailedPassChannel2Entry(persistent.Line, persistent.IndexParameter, code, stage);
        }

        return entries;
    }

    private void CalculeLambda(double sigma)
    {
        // LambdaSchedule receives the SSR change, the dynamic term dssrt, the mode flags and the
        // queue Qu; its result replaces lambda.
        lambda = LambdaSchedule.Update(sigma, lambda, dssrt, isMarquardt, isDamping, isBFGS,
            isDynamicLambda, Qu, ni, lambdaDefault, lambdaLimit);
    }

    bool Stabilize(List<ICalculeYc> functionsYc, List<int> varFit, bool recalculeJ, bool fullyRecalculate)
    {
        // Without Marquardt, damping or BFGS there is no stabilization and true is returned, which
        // ends the cycles in Optimize.
        if (!isMarquardt && !isDamping && !isBFGS)
            return true;

        bool state = false;

        double ssrAverage = ssr - ssrOld;

        // The loop restores the variables, raises lambda and retries until the SSR no longer rises
        // or lambda reaches the limit. A NaN SSR, a rejected step, counts as a rise.
        while (!state && !(ssrAverage <= 0))
        {
            TimeSpan t0 = PelreniaStatic.SW.Elapsed;

            // Each retry starts from the values held before the failed step.
            for (int i = 0; i < varFit.Count; i++)
                pools.VariablesRead(varFit[i]).RestoreOldValue();

            CalculeLambda(ssrAverage);

            if (isMarquardt || isBFGS)
            {
                // Marquardt and BFGS solve again with the raised lambda. The full evaluation at
                // the restored point runs first only when both flags are set.
                if (recalculeJ & fullyRecalculate)
                {
                    pools.CalculeAllVariables();
                    CalculateY(functionsYc, varFit, [], true);
                }

                (bool salt, bool flag3, bool flag3Internal, bool flag5, Queue<int> mgfBefore)
                = ProcessOptimization(functionsYc, varFit, fullyRecalculate, false, recalculeJ, false);

                // A flag3 result keeps the Jacobian rebuild on for the next retry; otherwise it is
                // switched off after one retry.
                if(flag3)
                {
                    recalculeJ = true;
                }
                else if (recalculeJ)
                    recalculeJ = false;

            }
            else if (isDamping)
            {
                // Damping mode scales the old step by 1/(1 + baseDamping^log10(lambda)). Example:
                // if baseDamping were 10, lambda 100 would give dP/101. A NaN lambda gives dP/2,
                // and lambda 0 gives log10 = -infinity and therefore the full step.
                for (int i = 0; i < varFit.Count; i++)
                {
                    double log = 0.0;
                    double step = 0.0;

                    if (!double.IsNaN(lambda))
                        log = System.Math.Log10(lambda);
                    step = dP[i, 0] / (1.0 + System.Math.Pow(baseDamping, log));

                    pools.VariablesReadNotThreadSafe(varFit[i]).UpdateDelta(step);
                }

                CalculateY(functionsYc, varFit, [], fullyRecalculate);
            }

            pools.TerminalWrite(TerminalLevel + 1, (isMarquardt ? "Marquardt " : isDamping ? "Damping " : "") + TextStatistics(PelreniaStatic.SW.Elapsed - t0));

            // The loop also ends when lambda reaches the limit, which Optimize treats as a
            // lambda-out.
            state = lambda >= lambdaLimit;

            ssrAverage = ssr - ssrOld;
        }

        // A pending Jacobian rebuild runs through NLS after the loop; if it fails, Chi2 and ssr
        // become NaN. With any other optimizer type it is skipped.
        if (recalculeJ)
        {
            if (optimizer is NLS nls && !nls.RecalculeJ(functionsYc, varFit,
                null, new DataReadOnly(y, yc, ycOld, w),
                new NLSOptions(Array.Empty<int>(),
                null, true, false, true, isMarquardt, isDualSideDerivate, isNormalizeA,
                 isManageHighCorrelation, dHighCorrelationLimit, lambda, 0)))
            {
                Chi2 = double.NaN;
                ssr = double.NaN;
                return state;
            }
        }

        return state;
    }

    private string TextStatistics(TimeSpan t)
    {
        return $"[{t.TotalMilliseconds.ToString("F0", CultureInfo.InvariantCulture)}ms]: Chi2 {Chi2.ToString("F3", CultureInfo.InvariantCulture)} | ssr {ssr.ToString("G6", CultureInfo.InvariantCulture)} | lambda {lambda.ToString("G5", CultureInfo.InvariantCulture)}" +
            (string.IsNullOrWhiteSpace(messageToEndCycle) ? string.Empty : " | " + messageToEndCycle);
    }

    protected void SaveResult(
        ref double bestChi2, ref int bestCycle, int countCycle, List<int> varFit,
        Dictionary<int, (double Chi2, Dictionary<int, double>)> eachCycles)
    {
        Dictionary<int, double> dict = [];

        // Once cycle 0 is recorded, its key set is used for every later entry, so all entries hold
        // the same variables.
        int[] nVarKeys = eachCycles.Count > 0 ? eachCycles[0].Item2.Keys.ToArray() : [.. varFit];

        for (int i = 0; i < nVarKeys.Length; i++)
        {
            Variable v = pools.VariablesReadNotThreadSafe(nVarKeys[i]);
            dict.Add(v.IndexPoolVar, pools.EvaluateNode(v));
        }

        CycleHistory.Save(countCycle, Chi2, dict, eachCycles, ref bestChi2, ref bestCycle);
    }

    #endregion

    private void VerifyFileChange(List<ICalculeYc> functionYC)
    {
        if (pools.IsCancel || functionYC == null)
            return;

        // An experimental that is null, or has null or empty X, Y or W arrays or inner arrays,
        // writes an error and stops the setup.
        if (functionYC.Any(ex => ex is null || ex.X.IsNullOrEmpty() || ex.Y.IsNullOrEmpty() || ex.W.IsNullOrEmpty()
            || ex.X.Any((x) => x.IsNullOrEmpty()) || ex.Y.Any((x) => x.IsNullOrEmpty()) || ex.W.Any((x) => x.IsNullOrEmpty())))
        {
            pools.ErrorsWrite(Line, 4320, ObjectClass, "Some experimental data is not properly loaded");
            return;
        }

        // O número total de pontos muda quando algum experimental é trocado, mas
        // também quando seu tamanho muda sem que o flag sinalize isso.
        // Qualquer divergência dos comprimentos cacheados força o recálculo.
        bool recalcule = false;

        for (int i = 0; i < functionYC.Count; i++)
        {
            if (functionYC[i].XYEChanged)
            {
                recalcule = true;
                break;
            }
        }

        if (numX != 0)
        {
            if (numX != functionYC.Sum(f => f.NPoints))
                recalcule = true;
        }

        if (recalcule || numX == 0)
        {
            recalcule = true;
            numX = 0;
            for (int i = 0; i < functionYC.Count; i++)
            {
                numX = numX + functionYC[i].NPoints;
            }
        }

        // yc and ycOld are reallocated on every call, so they start zeroed. y and w are rebuilt
        // only when the points changed.
        yc = new double[numX];
        ycOld = new double[numX];

        if (!recalcule)
            return;

        y = new double[numX];
        w = new double[numX];

        int indexPonto = 0;
        // Points are laid out experimental by experimental, pattern by pattern;
        // UpDateYcToExperimental and UpDateYToOptimize walk the same order. Example: two
        // experimentals with one pattern of 3 and 2 points take indices 0–2 and 3–4.
        for (int i = 0; i < functionYC.Count; i++)
        {
            for (int j = 0; j < functionYC[i].X.Length; j++)
            {
                for (int k = 0; k < functionYC[i].X[j].Length; k++)
                {
                    y[indexPonto] = functionYC[i].Y[j][k];
                    w[indexPonto] = functionYC[i].W[j][k];
                    indexPonto++;
                }
            }
        }
    }

    private void UpDateYcToExperimental(List<ICalculeYc> Experimentals)
    {
        // The positions of y and yc are the same as the positions of each x
        // point within each experimental pattern.

        if (y is null || yc is null)
            return;

        int indexPonto = 0;
        for (int i = 0; i < Experimentals.Count; i++)
        {
            for (int j = 0; j < Experimentals[i].X.Length; j++)
            {
                for (int k = 0; k < Experimentals[i].X[j].Length; k++)
                {
                    Experimentals[i].Yc[j][k] = yc[indexPonto];
                    indexPonto++;
                }
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    private void UpDateYToOptimize(
        List<ICalculeYc> functionYc,
        List<int> varFit,
        int[] varToJump,
        bool isFullyRecalcule)
    {
        if (pools.isCancelOptimiation)
            pools.CancelOptimizationWrite(false);

        // Collects the indices of NaN calculated points for the error text.
        List<int> veridxa = [];
        if (isFullyRecalcule)
        {
            int indexPonto = 0;

            for (int i = 0; i < functionYc.Count; i++)
            {
                using (StageBarrier.Stage(CalculationStage.PreCalculate))
                {
                    functionYc[i].PreCalculateNode();
                    if (pools.IsCancel)
                        return;
                    functionYc[i].PreCalculate();
                    if (pools.IsCancel)
                        return;
                }

                using (StageBarrier.Stage(CalculationStage.CalculateCycle))
                {
                    functionYc[i].CalculateYc(false);
                }

                if (pools.IsCancel)
                    return;

                if (pools.ErrorsCount() > 0)
                    _ = pools.ErrorsRead();

                for (int j = 0; j < functionYc[i].X.Length; j++)
                {
                    for (int k = 0; k < functionYc[i].X[j].Length; k++)
                    {
                        // ycOld keeps each point's previous value before the new one is written.
                        ycOld[indexPonto] = yc[indexPonto];
                        yc[indexPonto] = functionYc[i].Yc[j][k];

                        if (double.IsNaN(yc[indexPonto]))
                            veridxa.Add(indexPonto);

                        indexPonto++;
                    }
                }
            }

            //This error means that theoretical patterns fault
            if (veridxa.Count > 0)
            {
                // The error text carries the number of NaN points and the first NaN index.
                pools.ErrorsWrite(Line, 4210, ObjectClass, (string)$"Point(s) in Yc is NaN in UpDateYToOptimize. Total NaN points {veridxa.Count}, first index {veridxa[0]}");
                return;
            }
        }
        else
        {
            // The rapid path lets the optimizer update yc and ycOld from the current variables,
            // holding back varToJump only when HighCorrelation is managed.
            optimizer.UpDateYRapid(
                varFit,
                isManageHighCorrelation ? varToJump : [],
                yc, ycOld);
        }
    }

    /// <summary>
    /// Calcules R factors: Rexp, Rwp, Rp and r2.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    private void CalculeFactors(double[] y, double[] yc, double[] w)
    {
        if (y is not { Length: > 0 })
            return;

        // countVar is the number of fitted variables in the pool, passed as the parameter count to
        // the statistics.
        int countVar = pools.VariablesRead().Count(c => c.Value is not null && c.Value.IsFit);

        (double chi2, double ssrV, double rexp, double rwp, double r2calc) = RefinementStatistics.ComputeFactors(y, yc, w, countVar);
        ssr = ssrV;
        Chi2 = chi2;

        if (restraintPoints == 0)
        {
            r2 = r2calc;
            Rwp = rwp;
            Rexp = rexp;
            Rp = RefinementStatistics.ComputeRp(y, yc, w);
            Chi2Pattern = Chi2;
            RestraintSsr = 0.0;
            return;
        }

        // With restraints, the first y.Length - restraintPoints entries are pattern points.
        // Example: 1000 entries with 20 restraint points give diffRange 980, so the pattern
        // factors use 0–979 and RestraintSsr the tail 980–999. Chi2 and ssr above still cover
        // every entry.
        int diffRange = y.Length - restraintPoints;

        // The pattern factors are computed over the pattern points only; the
        // restraint points contribute the tail SSR.
        (double chi2Pattern, _, double rexpWithRestraint, double rwpWithRestraint, double r2calc2)
            = RefinementStatistics.ComputeFactors(y, yc, w, countVar, diffRange);
        r2 = r2calc2;
        Rwp = rwpWithRestraint;
        Rexp = rexpWithRestraint;
        Rp = RefinementStatistics.ComputeRp(y, yc, w, diffRange);
        Chi2Pattern = chi2Pattern;
        RestraintSsr = RefinementStatistics.ComputeTailSsr(y, yc, w, diffRange);
    }

    /// <summary>
    /// Calcules Chi2 and SSR.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveOptimization)]
    private void CalculeChi2SSR(double[] y, double[] yc)
    {
        // A null y, before VerifyFileChange has run, leaves Chi2 and ssr unchanged.
        if (y is null)
            return;

        int countVar = pools.VariablesRead().Count(c => c.Value is not null && c.Value.IsFit);

        (double chi2, double ssrV) = RefinementStatistics.ComputeChi2Ssr(y, yc, w, countVar);
        ssr = ssrV;
        Chi2 = chi2;

        // dssrt is refreshed with every Chi2, so CalculeLambda sees the term of the current point.
        if (isDynamicLambda)
        {
            dssrt = optimizer.CalculeDynamicLambda(y, Chi2, ssr, countVar);
            return;
        }

        dssrt = double.NaN;
    }

    public void CalculeESD()
    {
        // The ESDs of non-fitted variables are cleared before the loop computes them again.
        for (int i = 0; i < pools.VariableKeys.Length; i++)
        {
            if (!pools.VariablesIsNull(pools.VariableKeys[i]) && !pools.VariablesRead(pools.VariableKeys[i]).IsFit)
            {
                pools.VariablesRead(pools.VariableKeys[i]).CleanESDPublic();
            }
        }

        //Esta rotina pode repetir várias vezes. Cada vez que algum nó tiver seu valor ESD
        //calculado novos nós podem ser calculados, por isso é interessante não limpar os que já foram calculados
        while (pools.VariablesRead().Any(c => c.Value is not null && double.IsNaN(c.Value.ESD)))
        {
            if (pools.IsCancel)
                return;

            for (int i = 0; i < pools.VariableKeys.Length; i++)
            {
                if (!pools.VariablesIsNull(pools.VariableKeys[i]) && double.IsNaN(pools.VariablesRead(pools.VariableKeys[i]).ESD))
                    pools.VariablesRead(pools.VariableKeys[i]).CalculeESD();
            }
        }
    }

    /// <summary>
    /// Writes the terminal final fator (statistical factors results after the execution).
    /// </summary>
    public void TerminalFactors(int TerminalLevel)
    {
        // The restraint part is appended only when the block counts at least one restraint.
        string restraintText = RestraintCount <= 0 ? string.Empty
            : $" | Chi2 pattern {Chi2Pattern.ToString("F3", CultureInfo.InvariantCulture)}" +
              $" | restraints {RestraintCount} sum {RestraintSsr.ToString("G6", CultureInfo.InvariantCulture)}" +
              $" weight {RestraintWeight.ToString("G4", CultureInfo.InvariantCulture)}";

        pools.TerminalWrite(TerminalLevel, $"Statistical factors: Chi2 {Chi2.ToString("F3", CultureInfo.InvariantCulture)} | " +
            $"ssr {ssr.ToString("G6", CultureInfo.InvariantCulture)} | " +
            $"r2 {r2.ToString("F5", CultureInfo.InvariantCulture)} | " +
            $"Rexp {Rexp.ToString("F4", CultureInfo.InvariantCulture)} | " +
            $"Rwp {Rwp.ToString("F4", CultureInfo.InvariantCulture)}" +
            restraintText);
    }

}

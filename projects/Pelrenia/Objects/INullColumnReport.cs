namespace Pelrenia.Objects;

/// <summary>
/// Null-column consolidation (N4: compass). A reset carrier defers the emission of the
/// informative-train codes 258/259 (and 254's tail for the one-by-one columns) until
/// the base has attempted to rebuild the block (2x, then 4x N if the 2x solve is not clean) and
/// the premature emission has been pulled back if the rebuild succeeds. Narrow by design
/// (null columns, no numerical predicate, no shared infrastructure); the accumulators
/// clear at reset and after training, bare solve failures never defer.
/// </summary>
public interface INullColumnReport
{
    /// <summary>A joint solve found the (preliminary) columns <c>number = (key, label)</c> exactly null.</summary>
    void ReportJointSolve(int terminalLevel, IReadOnlyList<(int Key, string Label)> columns);

    /// <summary>A one-by-one solve found a column exactly null (<c>CalculeESDVariablesFit</c> null leg).</summary>
    void AddOneByOne(int key, string label);

    /// <summary>Train end: emit the deferred informative codes unless a rebuild cured them.</summary>
    void FlushOneByOne(int terminalLevel);

    /// <summary>Reset.</summary>
    void Clear();
}

namespace Pelrenia.Objects;

/// <summary>
/// The application execution mode (Interpret / Step / Walk / Marathon / Derivatives / Reset), set through
/// <c>PropertyApplication.SetExecutionMode</c> and switched during <c>EXECUTE</c> execution.
/// </summary>
public enum ExecutionMode
{
    /// <summary>No evaluation requested (normal language execution).</summary>
    Unknown,

    /// <summary>The script runs as a whole, a single final calculation at the end of processing.</summary>
    Interpret,

    /// <summary>Debug mode, each line body is executed instruction by instruction (the option is immutable during an EXECUTE).</summary>
    Step,

    /// <summary>A full calculation of the residuals is performed for every line (a long computation is interrupted between lines).</summary>
    Walk,

    /// <summary>Optimization with gradient calculations off, until <c>PropertyApplication.IsInterruptRequested</c> goes true.</summary>
    Marathon,

    /// <summary>The Jacobian computation is requested once (a single derivative pass for continuous model analysis).</summary>
    Derivatives,

    /// <summary>The evaluation is in progress (internal mode set by the terminal <c>RESULTS</c> instruction reset).</summary>
    Reset,

    /// <summary>A <c>show[...]</c> opcode requests its result from the engine (no matrix argument: the calling block's
    /// current variance-covariance matrix is never modified). Automatic statistical blocks sequenced before a terminal
    /// results block are routed to it; otherwise the block's own ad-hoc computation finishes and persists any
    /// requested matrix (<c>matrix=var</c>) after the executing block returns, in legacy execution order.</summary>
    Results,

    /// <summary>A <c>showPhases[...]</c>/<c>showYc[...]</c> opcode requests the time-phase data:
    /// YType 1 phase residuals, YType 3 model/Black curve.</summary>
    PhasesData,

    /// <summary>A <c>showBackgrounds[...]</c>/<c>showYc[...]</c> opcode requests the background-data block:
    /// YType 2 backgrounds, YType 3 model/Black curve.</summary>
    BackgroundsData,

    /// <summary>A <c>showReflections[...]</c>/<c>showYc[...]</c> opcode requests the phase x background data block.</summary>
    ReflectionsData,

    /// <summary>A <c>showWhite[...]</c> opcode requests the White-Time data block.</summary>
    WhiteData
}

namespace Pelrenia.Objects;

/// <summary>How the g Marquardt damping is chosen when the normal Hessian is ill-conditioned (<c>OPTIONS COLLINEARITY</c>).</summary>
public enum CollinearityMode
{
    /// <summary>No collinearity diagnosis: the historical behavior.</summary>
    Off,

    /// <summary>Damping applied when the warning appears.</summary>
    Reactive,

    /// <summary>Damping chosen before the Marquardt system is built.</summary>
    Preventive
}

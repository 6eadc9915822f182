namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// The coordination-shell query the sphere and range tools ask (S009 §4.4): filter settings
/// applied and settled, never heuristics the tool added itself. The concrete source lands
/// with its selection patch (S011 §4.8); the tools bind to this contract now.
/// </summary>
public interface ICoordinationShellSource
{
    /// <summary>The shell of one atom as the current filter settings define it.</summary>
    CoordinationSphere Shell(int atom);
}

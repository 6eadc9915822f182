/*
 * Immutable record grouping a scene sequence with a caption, warning messages and a failure
 * string.
 */
using System.Collections.Generic;
using Viewer3D;

namespace Brivirel.ViewModels.Tools.Crystallography
{
    /// <summary>
    /// Record equality compares Warnings by list reference, not by contents.
    /// </summary>
    public sealed record AnimationRead(SceneSequence Sequence,
                                       string Caption,
                                       IReadOnlyList<string> Warnings,
                                       string Failure);
}

namespace Pelrenia.Workspace;

/// <summary>
/// A folder that may serve as the Brivirel control folder, together with the source it was taken from.
/// </summary>
public readonly record struct BrivirelControlFolderCandidate(string Path, string Source);

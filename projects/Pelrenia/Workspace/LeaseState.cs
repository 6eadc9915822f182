namespace Pelrenia.Workspace;

/// <summary>
/// The result of inspecting a work directory's lease. <see cref="Status"/> is the programme-actionable
/// distinction; <see cref="Info"/> is the advisory "who", absent whenever there is no holder to describe.
/// </summary>
/// <param name="Status">What the inspection found.</param>
/// <param name="Info">The holder, if there is one on record.</param>
public sealed record LeaseState(LeaseStatus Status, LeaseInfo? Info);

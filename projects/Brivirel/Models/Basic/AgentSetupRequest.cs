namespace Brivirel.Models.Basic;

/// <summary>
/// Inputs for the setup run: the library folder and whether managing works is allowed.
/// </summary>
public sealed record AgentSetupRequest(string LibraryFolder, bool AllowManageWorks);

using Brivirel.Business.COD;
using Brivirel.Models.COD;

namespace Brivirel.Tests.Business;

public class CodUpdateDecisionTests
{
    static CodVersion? V(string? version, string? correction = null) =>
        version is null ? null : new CodVersion { Version = version, LastCorrectionVersion = correction };

    [Theory]
    [InlineData(true, "2026.01", null, null, null, 1, CodDatabaseState.Offline)]
    [InlineData(false, null, "2026.02", null, null, 1, CodDatabaseState.NoDatabase)]
    [InlineData(true, "2026.01", "2026.02", null, 1, 1, CodDatabaseState.IncrementalAvailable)]
    [InlineData(true, "2026.02", "2026.02", null, 1, 1, CodDatabaseState.UpToDate)]
    // A database stamped below this build's peak format needs the correction, even with a current manifest.
    [InlineData(true, "2026.02", "2026.02", "2026.02", 0, 1, CodDatabaseState.CorrectionAvailable)]
    // A local manifest older than the last correction needs it too; the pending incremental does not hide it.
    [InlineData(true, "2026.01", "2026.03", "2026.02", 1, 1, CodDatabaseState.CorrectionAvailable)]
    [InlineData(true, "2026.02", "2026.03", "2026.02", 1, 1, CodDatabaseState.IncrementalAvailable)]
    public void Update_state_follows_manifests_and_peak_format(bool present, string? local, string? remote, string? correction,
        int? localFormat, int currentFormat, CodDatabaseState expected) =>
        Assert.Equal(expected, CodUpdateDecision.Decide(present, V(local), V(remote, correction), localFormat, currentFormat));
}

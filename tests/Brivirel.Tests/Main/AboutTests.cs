using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Services;
using Brivirel.ViewModels.Main;

namespace Brivirel.Tests.Main;

/// <summary>The About page reads the licence, change log, privacy policy and citation that projects/Brivirel.Desktop ships beside the program.</summary>
public class AboutTests : IClassFixture<MainFixture>
{
    [Fact]
    public async Task About_reads_the_shipped_texts_and_citation_from_the_program_folder()
    {
        // The program's own environment service: its base directory is the folder the shipped files are copied to.
        var environment = new AppEnvironmentService();
        var about = new AboutViewModel(new FileServices(), new HTTPServices(), environment, new global::Pelrenia.Citation.SoftwareCitation());
        about.SetVersions(environment.AppVersion, typeof(global::Pelrenia.Interpreter.Interpreter).Assembly.GetName().Version);

        await about.ReadLicenseText();
        await about.ReadChangeLogText();
        await about.ReadPrivacyPolicyText();
        await about.ReadCitationAsync();

        Assert.Contains(about.CopyrightNotice.Split(' ', 4)[3], about.LicenseText);
        // The change log has the heading of the version the program reports, the scroll target of "what's new".
        Assert.Contains("## " + AboutViewModel.ChangeLogHeading(environment.AppVersion), about.ChangeLogText);
        Assert.Contains("TelemetryEnabled", about.PrivacyPolicyText);
        Assert.Null(about.CitationStatus);
        Assert.StartsWith("Example, J. (n.d.). Brivirel (Version " + about.BrivirelVersion[..^2] + ")", about.BrivirelApa);
        Assert.StartsWith("Example, J. (n.d.). Pelrenia (Version " + about.PelreniaVersion[..^2] + ")", about.PelreniaApa);
    }
}

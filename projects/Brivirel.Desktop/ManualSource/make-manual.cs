// Makes "Pelrenia manual.pdf" and pelrenia_manual_version.txt beside the program's project (projects/Brivirel.Desktop):
// the manual sections embedded in the engine (ManualLibrary, the text the Help page shows) laid out by the report
// renderer the program writes its PDF reports with (MigraDocReportRenderer); the version is the day it is made (yyMMdd,
// the six-digit form PelreniaManualFromAzureBlobBusiness compares).
// Run from the repository root: dotnet run projects/Brivirel.Desktop/ManualSource/make-manual.cs
#:project ../../Brivirel/Brivirel.csproj
#:property PublishAot=false
using Brivirel.Business.Reporting;
using Brivirel.ViewModels.Main;
using Pelrenia.Agent.Knowledge;
using Pelrenia.Reporting;

var manual = ManualLibrary.Embedded();
string folder = Path.GetFullPath(Path.Combine("projects", "Brivirel.Desktop"));
DateTimeOffset made = DateTimeOffset.Now;

// One report section per chapter; its text holds the deeper sections under "#" headings, which become bold lead-ins.
var sections = manual.Sections.Where(s => s.Level == 1).Select(chapter => new ReportSection(chapter.Number, chapter.Title,
    manual.FindSection(chapter.Number)!.Text.Split("\n\n").SelectMany(block => block.StartsWith('#')
        ? [new ReportParagraph([new ReportRun(HelpPageViewModel.Readable(block.Split('\n')[0])!, Bold: true)]) { Subheading = true },
           .. block.Split('\n').Skip(1).Select(text => new ReportParagraph(text))]
        : new[] { new ReportParagraph(block) }).ToList<ReportBlock>())).ToList();
var document = new ReportDocument(
    new ReportHeader($"Manual version {manual.Version}", "Pelrenia manual"),
    new ReportFooter(made.ToString("yyyy-MM-dd"), [$"Pelrenia manual {manual.Version}"]),
    sections,
    new ReportMetadata("Pelrenia manual", "", $"Pelrenia manual {manual.Version}", made, "Brivirel"));

ReportFonts.Configure();
using (var pdf = File.Create(Path.Combine(folder, "Pelrenia manual.pdf")))
    new MigraDocReportRenderer().Render(document, pdf);
File.WriteAllText(Path.Combine(folder, "pelrenia_manual_version.txt"), made.ToString("yyMMdd"));
Console.WriteLine($"Pelrenia manual {manual.Version} ({sections.Count} chapters) written to {folder}");

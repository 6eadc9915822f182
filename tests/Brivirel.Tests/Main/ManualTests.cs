/*
 * Checks how the Pelrenia manual is handled between the program folder, a temporary control folder
 * and an online source. One test copies the shipped PDF and version file into the control folder,
 * then has HelpViewModel open the manual through a recording file service. Another test checks
 * that a failed PDF copy also leaves the version file uncopied. A third test serves the version
 * file and the PDF from a local listener and checks that a failed download keeps the old copy.
 * Each test instance gets its own temporary folder, which Dispose deletes.
 */
using System.Reflection;
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Main;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Main;

namespace Brivirel.Tests.Main;

/// <summary>The Pelrenia manual shipped beside the program reaches the control folder, and the copy there is the one opened.</summary>
public sealed class ManualTests : IClassFixture<MainFixture>, IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh empty folder, passed
    /// as both the first and third folder to SetFolders.
    /// </summary>
    private readonly string control = Directory.CreateTempSubdirectory("manual").FullName;

    /// <summary>
    /// The delete is recursive, so copied and downloaded files go with the folder.
    /// </summary>
    public void Dispose() => Directory.Delete(control, true);

    [Fact]
    public async Task The_shipped_manual_is_copied_and_a_newer_download_is_the_copy_that_opens()
    {
        // The program's folder: projects/Brivirel.Desktop copies the manual and its version file there.
        string folderApp = AppContext.BaseDirectory;
        var manual = new PelreniaManualFromAzureBlobBusiness(new HTTPServices(), new FileServices());
        manual.SetFolders(control, folderApp, control);

        // Failure comes back in the result rather than as an exception, so the next assert shows
        // its Message or Exception text.
        GOSResult seeded = manual.VerifyExistManualFile();

        Assert.True(seeded.Success, seeded.Message ?? seeded.Exception?.Message);
        string copy = Path.Combine(control, "Pelrenia manual.pdf");
        Assert.StartsWith("%PDF", File.ReadAllText(copy));
        // The copied version file must hold a plain integer with six digits.
        Assert.InRange(int.Parse(File.ReadAllText(Path.Combine(control, "pelrenia_manual_version.txt"))), 200000, 999999);

        // The manual update writes a newer PDF there (VerifyManualOnline's download): Help opens that one.
        File.WriteAllText(copy, "%PDF downloaded");
        // Records each path passed to OpenFile instead of opening it, so the assert can see which
        // copy Help chose.
        var opened = new OpenedFiles();
        // The proxy answers every IAppState call through Answer; property getters arrive as "get_"
        // methods, and anything not listed gets a default value or null.
        var state = DispatchProxy.Create<IAppState, MainSettingsTests.Answering>();
        ((MainSettingsTests.Answering)(object)state).Answer = (m, _) => m.Name switch
        {
            "get_FolderControl" or "get_FolderAppData" => control,
            "get_FolderApp" => folderApp,
            _ => m.ReturnType.IsValueType ? Activator.CreateInstance(m.ReturnType) : null,
        };
        // The recording file service goes into FileServices, so the manual's open request lands in
        // opened.Paths.
        var help = new HelpViewModel(() => state, new HTTPServices(), new MenssageAzureTrackTrace("InstrumentationKey=0"), new FileServices(file: opened));

        await help.OpenPelreniaManualAsync();

        // Exactly one file was opened, and it is the control-folder copy, not the one in the
        // program folder.
        Assert.Equal([copy], opened.Paths);
        // Opening the manual did not replace the newer downloaded copy with the shipped PDF.
        Assert.Equal("%PDF downloaded", File.ReadAllText(copy));
    }

    [Fact]
    public void A_manual_that_fails_to_copy_leaves_the_version_file_uncopied()
    {
        // The app folder holds the version file but not the PDF: the copy throws FileNotFoundException, an IOException.
        string folderApp = Directory.CreateDirectory(Path.Combine(control, "app")).FullName;
        // The version file exists but the PDF does not, so the copy fails partway through.
        File.WriteAllText(Path.Combine(folderApp, "pelrenia_manual_version.txt"), "250301");
        var manual = new PelreniaManualFromSiteBusiness(new HTTPServices(), new FileServices());
        manual.SetFolders(control, folderApp, control);

        GOSResult seeded = manual.VerifyExistManualFile();

        Assert.False(seeded.Success);
        // The version file is not copied after the PDF copy fails.
        Assert.False(File.Exists(Path.Combine(control, "pelrenia_manual_version.txt")));
    }

    [Fact]
    public async Task A_newer_manual_whose_download_fails_leaves_the_old_manual()
    {
        using var server = Brivirel.Tests.Library.CodPageTests.StartLocalHosts(out string hosts);
        // Answers exactly two requests: the version file gets 200 with "999999", and every other
        // path gets 404.
        _ = Task.Run(async () =>
        {
            // The version file announces a newer manual; the PDF itself is not found.
            for (int i = 0; i < 2; i++)
            {
                var context = await server.GetContextAsync();
                bool version = context.Request.Url!.AbsolutePath.EndsWith("pelrenia_manual_version.txt");
                context.Response.StatusCode = version ? 200 : 404;
                if (version)
                    await context.Response.OutputStream.WriteAsync("999999"u8.ToArray());
                context.Response.Close();
            }
        });
        string copy = Path.Combine(control, "Pelrenia manual.pdf");
        // The local version 999998 is one below the announced 999999, so the newer PDF is
        // requested, and that request fails.
        File.WriteAllText(copy, "%PDF old");
        File.WriteAllText(Path.Combine(control, "pelrenia_manual_version.txt"), "999998");
        // The previous value is kept so the finally block can restore it for other tests.
        object? setting = AppContext.GetData(HostAddress.Setting);
        AppContext.SetData(HostAddress.Setting, hosts);
        try
        {
            // A fresh load of the class, so its fixed online addresses are resolved with the setting above.
            Type type = new System.Runtime.Loader.AssemblyLoadContext(null).LoadFromAssemblyPath(typeof(PelreniaManualFromAzureBlobBusiness).Assembly.Location)
                .GetType(typeof(PelreniaManualFromAzureBlobBusiness).FullName!)!;
            // dynamic is needed because a type from another load context is distinct from the
            // test's own copy, so a cast to it would fail.
            dynamic manual = Activator.CreateInstance(type, new HTTPServices(), new FileServices())!;
            manual.SetFolders(control, AppContext.BaseDirectory, control);

            GOSResult result = await manual.VerifyManualOnline();

            // Option holds a byte, so the enum value is cast for the comparison.
            Assert.Equal((byte)GOSResultType.ErrorDownloadingFile, result.Option);
            Assert.Equal("%PDF old", File.ReadAllText(copy));
        }
        finally
        {
            AppContext.SetData(HostAddress.Setting, setting);
        }
    }

    private sealed class OpenedFiles : FileServicesFile, IFileServicesFile
    {
        public readonly List<string> Paths = [];
        /// <summary>
        /// new hides the base OpenFile; because the class lists IFileServicesFile again, calls
        /// through that interface reach this method.
        /// </summary>
        public new void OpenFile(string path, sbyte os) => Paths.Add(path);
    }
}

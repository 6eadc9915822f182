/*
 * Registers file and storage services in the global Locator container and finds the repository
 * root by walking up from the test binary folder. It then turns the desktop project's Tutorials
 * and Examples folders into Library projects under a temporary Works folder. Finally it runs the
 * first sample work's Workfile through the Pelrenia interpreter. Dispose removes the whole
 * temporary tree.
 */
using BaseLibrary;
using BaseLibrary.DependencyInjection;
using Brivirel.Business.Main;
using Brivirel.Models.HubWorks;

namespace Brivirel.Tests.Main;

/// <summary>The Tutorials and Examples folders shipped beside the program become Library projects, and their Workfile runs.</summary>
public sealed class TutorialFoldersTests : IDisposable
{
    private readonly string temp = Directory.CreateTempSubdirectory("tutorials").FullName;

    public void Dispose() => Directory.Delete(temp, true);

    [Fact]
    public async Task The_shipped_folders_become_projects_whose_sample_work_runs()
    {
        Locator.ConstantContainer.Register<IFileTXTIO>(() => new FileTXTIO());
        Locator.ConstantContainer.RegisterConstant<IFileServices>(new FileServices());
        Locator.ConstantContainer.RegisterConstant<IWorkStorageService>(new Brivirel.Business.Library.WorkStorageService());
        // The folders ship in projects/Brivirel.Desktop, which copies them to the program's folder (IAppState.FolderApp).
        string folderApp = AppContext.BaseDirectory;
        // Climbs parent folders and stops at the first one holding Brivirel.slnx.
        while (!File.Exists(Path.Combine(folderApp, "Brivirel.slnx")))
            folderApp = Path.GetDirectoryName(folderApp)!;
        folderApp = Path.Combine(folderApp, "projects", "Brivirel.Desktop");
        string works = Directory.CreateDirectory(Path.Combine(temp, "Works")).FullName;

        var business = new PelreniaFolderSinBusiness(new FileServices());
        business.SetPelreniaFolderNames(["Tutorials", "Examples"]);
        // The temporary folder is passed alongside the works folder, so the whole run stays inside
        // the tree that Dispose deletes.
        GOSResult result = await business.CreateProjectsFromPelreniaFolder(new PoolCodeID(), folderApp, temp, works, ObjectCodeID.SizeCodeID);

        // The result must succeed and carry an empty message. A non-empty message is passed as the
        // assertion text so it shows on failure.
        Assert.True(result.Success, result.Message);
        Assert.True(string.IsNullOrEmpty(result.Message), result.Message);
        var projects = Assert.IsType<ProjectInfo[]>(result.Object);
        Assert.Equal(["Tutorials", "Examples"], projects.Select(p => p.Title));
        // The Tutorials project holds exactly one experiment with exactly one work. Single throws
        // if either count differs.
        var work = projects[0].Children.Single().Children.Single();
        Assert.Equal("Silicon (simulated data)", work.Title);
        string folder = Path.Combine(works, "PTutorialPP", "ESiliconEEE", "Wsample0WWW");
        Assert.True(File.Exists(Path.Combine(folder, "sample.xye")));

        var interpreter = new global::Pelrenia.Interpreter.Interpreter();
        // Points the interpreter at the copied work folder before the Workfile.sin text is
        // executed.
        interpreter.SetWorkFolder(folder, "Workfile");
        await interpreter.ExecuteTaskAsync('M', File.ReadAllText(Path.Combine(folder, "Workfile.sin")));
        Assert.Empty(interpreter.GetErrors());
        // Passes only if the run reports no errors and the Rwp is below 0.1.
        Assert.True(interpreter.GetRwp() < 0.1, $"Rwp {interpreter.GetRwp()}");
    }
}

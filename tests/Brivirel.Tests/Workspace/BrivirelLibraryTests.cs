/*
 * Runs one work through the library's lifecycle in a temporary folder. Creating it also creates
 * its project and experiment, and the work is then classified, listed and found by code. A
 * duplicate title is refused, and deleting moves the work into a trash folder with an info file.
 */
using Pelrenia.Workspace;

namespace Brivirel.Tests.Workspace;

public class BrivirelLibraryTests
{
    [Fact]
    public void CreatedWorkIsListedFoundRefusedTwiceAndDeletedIntoTheTrash()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var library = new BrivirelLibrary(folder);
            // The title Fit/1 is stored as Fit1, which is why WorkTitleAdjusted is true.
            LibraryCreateResult created = library.CreateWork("Quartz", "Run 1", "Fit/1", null);
            Assert.Null(created.Error);
            Assert.True(created.ProjectCreated && created.ExperimentCreated && created.WorkTitleAdjusted);
            Assert.Equal(LibraryPathKind.Work, library.Classify(created.WorkFolder));
            Assert.True(File.Exists(Path.Combine(created.WorkFolder!, "Workfile.sin")));

            LibraryWorkEntry listed = Assert.Single(library.ListWorks().Works);
            Assert.Equal(("Fit1", created.WorkCode, "Quartz"), (listed.Properties.Title, listed.Code, listed.ProjectTitle));
            Assert.Equal(created.WorkFolder, library.FindWorkByCode(created.WorkCode!));
            // FIT1 collides with the stored Fit1, so title matching ignores letter case.
            Assert.Equal("title_taken", library.CreateWork(created.ProjectCode, "run 1", "FIT1", null).Error);

            LibraryDeleteResult deleted = library.DeleteWork(created.WorkFolder, "gone");
            Assert.Null(deleted.Error);
            Assert.True(File.Exists(Path.Combine(deleted.TrashFolder!, BrivirelWorkFiles.DeletedInfoFileName)));
            // After deletion the work is no longer listed.
            Assert.Empty(library.ListWorks().Works);
        }
        finally { Directory.Delete(folder, true); }
    }
}

/*
 * Checks that deleting a work folder also removes the files and the nested subfolders inside it.
 */
using BaseLibrary;
using Brivirel.Business.Library;

namespace Brivirel.Tests.Business;

public class WorkStorageTests
{
    [Fact]
    public void Deleting_a_work_removes_its_folder_with_its_files()
    {
        // A GUID in the path keeps parallel runs from sharing a folder.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"Brivirel-{Guid.NewGuid():N}", "work")).FullName;
        File.WriteAllText(Path.Combine(folder, "Workfile.sin"), "Calculation");
        // An extra subfolder makes sure deletion recurses instead of failing on a non-empty
        // directory.
        Directory.CreateDirectory(Path.Combine(folder, ".history"));

        Assert.True(new WorkStorageService(new FileServices()).DeleteWorkFolder(folder).Success);
        Assert.False(Directory.Exists(folder));
    }
}

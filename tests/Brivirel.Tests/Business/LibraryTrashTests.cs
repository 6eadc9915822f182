/*
 * Tests the library trash on a temporary library folder. Data files and whole works are moved in
 * and restored to their old paths, and same-named files from different folders stay apart. A work
 * is restored only if its place is free, and purging goes by ages read from a clock the test
 * controls.
 */
using Brivirel.Business.Files;

namespace Brivirel.Tests.Business;

public sealed class LibraryTrashTests : IDisposable
{
    /// <summary>
    /// A clock whose time is set by hand through Now, so items can be trashed at different ages
    /// without waiting.
    /// </summary>
    sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public DateTimeOffset Now = now;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    readonly string library = Directory.CreateTempSubdirectory("brivirel-trash-").FullName;
    public void Dispose() => Directory.Delete(library, true);

    /// <summary>
    /// Creates a work folder three levels below the library, holding the app's Workfile.sin and the
    /// two data files the tests trash and count.
    /// </summary>
    string Work()
    {
        string work = Path.Combine(library, "Project", "Experiment", "Work");
        Directory.CreateDirectory(work);
        File.WriteAllText(Path.Combine(work, "Workfile.sin"), "phase");
        File.WriteAllText(Path.Combine(work, "quartz.xy"), "10 100");
        File.WriteAllText(Path.Combine(work, "corundum.xy"), "20 200");
        return work;
    }

    [Fact]
    public void Data_files_go_to_the_trash_and_come_back_to_their_work()
    {
        string work = Work();
        LibraryTrash trash = new(() => library);
        string[] files = [Path.Combine(work, "quartz.xy"), Path.Combine(work, "corundum.xy")];

        Assert.True(trash.MoveFilesToTrash(files, "Work").Success);
        Assert.All(files, f => Assert.False(File.Exists(f)));
        LibraryTrashItem item = Assert.Single(trash.List());
        Assert.Equal(LibraryTrashKind.DataFiles, item.Kind);
        // Several loose files become one trash item of kind DataFiles, titled by how many files it
        // holds.
        Assert.Equal("2 data files", item.Title);

        Assert.True(trash.Restore(item).Success);
        // Each restored file must hold its own text, so contents are not swapped between files.
        Assert.All(files, f => Assert.Equal(f.EndsWith("quartz.xy") ? "10 100" : "20 200", File.ReadAllText(f)));
        Assert.Empty(trash.List());
    }

    [Fact]
    public void Data_files_of_the_same_name_come_back_from_the_trash()
    {
        string work = Work();
        string raw = Directory.CreateDirectory(Path.Combine(work, "raw")).FullName;
        File.WriteAllText(Path.Combine(raw, "quartz.xy"), "11 110");
        LibraryTrash trash = new(() => library);
        // Both files are named quartz.xy but sit in different folders, so the trash must keep them
        // without one overwriting the other.
        string[] files = [Path.Combine(work, "quartz.xy"), Path.Combine(raw, "quartz.xy")];

        Assert.True(trash.MoveFilesToTrash(files, "Work").Success);
        Assert.True(trash.Restore(Assert.Single(trash.List())).Success);
        // Each path gets its own content back: "10 100" in the work folder and "11 110" in raw.
        Assert.Equal(["10 100", "11 110"], files.Select(File.ReadAllText));
    }

    [Fact]
    public void A_work_comes_back_only_to_a_free_place_and_only_its_own_files_count()
    {
        string work = Work();
        LibraryTrash trash = new(() => library);
        // CountFiles finds the two .xy files. Workfile.sin is not counted.
        Assert.Equal(2, trash.CountFiles(work)); // Workfile.sin is the app's own

        Assert.True(trash.MoveFolderToTrash(work, LibraryTrashKind.Work, "Work").Success);
        LibraryTrashItem item = Assert.Single(trash.List());
        Assert.Equal("Work", item.Title);
        // A folder recreated at the old path makes Restore report failure. Once that folder is
        // removed, the same item restores.
        Directory.CreateDirectory(work);
        Assert.False(trash.Restore(item).Success);

        Directory.Delete(work);
        Assert.True(trash.Restore(item).Success);
        Assert.True(File.Exists(Path.Combine(work, "quartz.xy")));
        Assert.False(File.Exists(Path.Combine(work, "deleted.json")));
    }

    [Fact]
    public void Purge_deletes_only_items_older_than_the_age()
    {
        Clock clock = new(new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero));
        LibraryTrash trash = new(() => library, clock: clock);
        string work = Work();
        trash.MoveFilesToTrash([Path.Combine(work, "quartz.xy")], "Work");
        // The clock advances 40 days between the two moves. With an age of 30 days, only the
        // quartz.xy item is older, so PurgeOlderThan removes it and returns 1.
        clock.Now = clock.Now.AddDays(40);
        trash.MoveFilesToTrash([Path.Combine(work, "corundum.xy")], "Work");

        Assert.Equal(1, trash.PurgeOlderThan(TimeSpan.FromDays(30)));
        // The item left is a single file, and it is titled by its file name.
        Assert.Equal("corundum.xy", Assert.Single(trash.List()).Title);
    }
}

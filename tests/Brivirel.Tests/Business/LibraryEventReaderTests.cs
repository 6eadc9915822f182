/*
 * Tests the event-log reader. After SeekToEnd only lines appended later are returned, and each
 * only once. A line is held back until its newline arrives. When the log moves to the rotated path
 * and starts again, the reader finishes the old generation before reading the new one.
 */
using Brivirel.Business.Library;
using Pelrenia.Workspace;

namespace Brivirel.Tests.Business;

public sealed class LibraryEventReaderTests : IDisposable
{
    readonly string library = Directory.CreateTempSubdirectory("brivirel-events-").FullName;
    public void Dispose() => Directory.Delete(library, true);

    /// <summary>
    /// Builds one serialized run-started event with its closing newline. Only the run id differs
    /// between the lines.
    /// </summary>
    static string Line(string run) => LibraryEventLog.Serialize(LibraryEvent.RunStarted("W-1", "P/E/W", "/lib/W", run)) + "\n";

    [Fact]
    public void Only_events_after_the_seek_are_read_once_and_a_rotation_is_followed()
    {
        string log = LibraryEventLog.PathFor(library);
        Directory.CreateDirectory(Path.GetDirectoryName(log)!);
        File.WriteAllText(log, Line("old"));
        LibraryEventReader reader = new(library);
        reader.SeekToEnd();

        // run-2 is written without its newline, so only run-1 is complete.
        File.AppendAllText(log, Line("run-1") + Line("run-2").TrimEnd('\n'));
        Assert.Equal(["run-1"], reader.ReadNew().Events.Select(e => e.RunId));
        Assert.True(reader.ReadNew().IsEmpty); // the unfinished line waits for its newline

        // The writer rotates: the old generation (with its last line finished) moves to .1.
        File.AppendAllText(log, "\n");
        // The rotated path is taken from the reader itself, so the old log goes exactly where the
        // reader looks for it.
        File.Move(log, reader.RotatedPath);
        File.WriteAllText(log, Line("run-3"));
        LibraryEventBatch batch = reader.ReadNew();
        // Following the rotation needs no reload. run-2, finished in the old file, comes before
        // run-3 from the new one.
        Assert.False(batch.ReloadRequired);
        Assert.Equal(["run-2", "run-3"], batch.Events.Select(e => e.RunId));
    }
}

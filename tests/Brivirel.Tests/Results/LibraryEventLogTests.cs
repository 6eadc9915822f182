/*
 * Writes one serialized run-start event to a temporary file, followed by three lines that must not
 * parse: broken JSON, a JSON object lacking the event's fields, and an empty line. It then reads
 * the file line by line through TryParse and expects only the written event back, equal to the
 * original.
 */
using Pelrenia.Workspace;

namespace Brivirel.Tests.Results;

public class LibraryEventLogTests
{
    [Fact]
    public void LinesOfTheLogReadBackAndBadLinesAreSkipped()
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".jsonl");
        try
        {
            LibraryEvent written = LibraryEvent.RunStarted("W-12", @"P\E\Work", @"C:\Lib\Works\1\2\3", "run-7") with { Source = "gui", Session = "12@x" };
            File.WriteAllLines(file, [LibraryEventLog.Serialize(written), "{not json", "{\"v\":1}", ""]);

            List<LibraryEvent> read = [];
            foreach (string line in File.ReadLines(file))
                if (LibraryEventLog.TryParse(line, out LibraryEvent? e))
                    read.Add(e!);

            LibraryEvent only = Assert.Single(read);
            Assert.Equal(written, only);
            Assert.Equal("run_started", only.Kind);
            Assert.Null(only.Lines);
        }
        finally { File.Delete(file); }
    }
}

/*
 * Writes two completed runs to a temporary work folder, pins the first and makes it the head, then
 * uses a new store instance to check that all of this was persisted under the history folder. The
 * second run starts from the first run's output text, and the test expects the first run to be
 * recorded as its parent.
 */
using Pelrenia.Runs;

namespace Brivirel.Tests.Results;

public class RunHistoryStoreTests
{
    [Fact]
    public void RunsAppendReadPinAndRestoreThroughTheWorkFolder()
    {
        string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(work);
        try
        {
            RunHistoryStore store = new();
            RunHistoryWriteResult first = store.Complete(store.Begin(work, "seq 1", 'D', "input one"),
                new RunHistoryCompletion("converged", 1.5, 0.08, "output one"));
            RunHistoryWriteResult second = store.Complete(store.Begin(work, "seq 2", 'D', "output one"),
                new RunHistoryCompletion("stopped", 1.2, 0.07, "output two"));
            Assert.True(first.Ok && second.Ok);
            Assert.True(store.Pin(work, first.Number!.Value, "good start").Ok);
            Assert.True(store.SetHead(work, first.Number.Value).Ok);
            // Pinning a run number that was never recorded fails.
            Assert.False(store.Pin(work, 99, "none").Ok);

            // A fresh store reads everything back from <work>/.history.
            RunHistoryStore reader = new();
            IReadOnlyList<RunHistoryEntry> runs = reader.List(work);
            Assert.Equal(2, runs.Count);
            RunHistoryEntry pinned = reader.Get(work, first.Number.Value);
            Assert.Equal("good start", pinned.Pin);
            Assert.Equal((1.5, "converged"), (pinned.Chi2!.Value, pinned.EndState));
            Assert.Equal(first.Number, reader.Get(work, second.Number!.Value).ParentNumber);
            // Texts are read back by hash: the pinned run's output hash returns its output text.
            Assert.Equal("output one", reader.ReadText(work, pinned.OutputHash));
            Assert.Equal(first.Number, reader.Head(work).Number);
            Assert.True(File.Exists(Path.Combine(RunHistoryStore.HistoryFolder(work), "runs.jsonl")));
        }
        finally { Directory.Delete(work, recursive: true); }
    }
}

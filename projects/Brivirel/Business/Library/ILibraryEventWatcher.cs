/*
 * Declares a watcher that publishes event batches for a library folder and can be started,
 * stopped, paused, resumed and moved to the end.
 */
using System;
using Pelrenia.Workspace;

namespace Brivirel.Business.Library
{
    public interface ILibraryEventWatcher : IDisposable
    {
        IObservable<LibraryEventBatch> Batches { get; }

        string LibraryFolder { get; }

        void Start(string libraryFolder, bool paused);

        void Stop();

        void Pause();

        void Resume();

        void SeekToEnd();
    }
}

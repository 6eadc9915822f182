/*
 * Declares the work-library contract: a DynamicData SourceCache of work entries keyed by string,
 * loading from a works folder, removing an entry with its children, searching, progress reporting,
 * and applying a watcher event to get a LibraryEventOutcome.
 */
using Brivirel.Models.HubWorks;
using DynamicData;
using System;
using System.Threading.Tasks;
using BaseLibrary;
using Pelrenia.Workspace;

namespace Brivirel.Business.Library
{
    public interface ILibraryWorkBusiness
    {
        SourceCache<WorkInfoBase, string> SourceEnties { get; }

        bool VerifyBak
        {
            set;
        }
        Task GetLibrary(string folderWorks);
        void RemoveAndChildren(WorkInfoBase enty);
        bool SearchWork(WorkInfoBase info, string[] searchs);
        bool SearchWorkInFile(WorkInfoBase info, string pelreniaFileName, string[] searchs);
        void SetProgressNotification(IProgress<GOSNotification> progressNotifier);
        LibraryEventOutcome ApplyLibraryEvent(LibraryEvent libraryEvent, string worksFolder);
    }
}

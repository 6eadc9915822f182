using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Brivirel.Models.HubWorks;

namespace Brivirel.ViewModels.Main
{
    // What Home hands up to the window for opening a work and navigating
    // pages.
    public interface IHomeHost
    {
        /// <summary>
        /// This observable carries each new list of library works.
        /// </summary>
        IObservable<IReadOnlyList<WorkInfo>> LibraryWorksChanges { get; }

        Task OpenWorkAsync(WorkInfo work);

        Task NewWorkAsync();

        void ShowPage(MainPage page);

        void ShowCodLibrary();

        Task OpenManualAsync();

        Task OpenYoutubeAsync();

        Task ShowWhatsNewAsync();
    }
}

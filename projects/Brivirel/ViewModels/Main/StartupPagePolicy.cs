using System;

namespace Brivirel.ViewModels.Main
{
    // Pure decision: which main page to show on startup, given the page saved
    // from the previous session. The saved page wins when it is known, is not
    // Home and can open right now; otherwise the app opens on Home.
    internal static class StartupPagePolicy
    {
        // canOpen answers whether a page can open now (it has work).
        internal static MainPage Resolve(int savedPage, Func<MainPage, bool> canOpen)
        {
            ArgumentNullException.ThrowIfNull(canOpen);

            // An undefined saved value, whether from an older enum or a corrupt setting, falls
            // back to Home rather than casting to an unnamed page.
            if (!Enum.IsDefined(typeof(MainPage), savedPage))
            {
                return MainPage.Home;
            }

            MainPage saved = (MainPage)savedPage;

            // Home is never offered to canOpen, so a Home result always means nothing to restore,
            // which is what Offer relies on.
            return saved != MainPage.Home && canOpen(saved)
                ? saved
                : MainPage.Home;
        }
    }

    // Restores the saved page once: the restore stays pending until the page
    // is shown, a work opening cancels it, or the app closes.
    internal sealed class StartupPageRestorer
    {
        private readonly int savedPage;
        private readonly Func<MainPage, bool> canOpen;
        private readonly Action<MainPage> show;

        internal StartupPageRestorer(int savedPage, Func<MainPage, bool> canOpen, Action<MainPage> show)
        {
            ArgumentNullException.ThrowIfNull(canOpen);
            ArgumentNullException.ThrowIfNull(show);

            this.savedPage = savedPage;
            this.canOpen = canOpen;
            this.show = show;

            // Only a defined non-Home page can ever be restored, so anything else starts out not
            // pending and Offer does nothing.
            IsPending = Enum.IsDefined(typeof(MainPage), savedPage) && savedPage != (int)MainPage.Home;
        }

        internal bool IsPending { get; private set; }

        // Shows the saved page if it can open now; stays pending while it cannot.
        internal void Offer()
        {
            if (!IsPending)
            {
                return;
            }

            MainPage page = StartupPagePolicy.Resolve(savedPage, canOpen);

            // Home here means the page cannot open yet, so the restore stays pending for a later
            // Offer.
            if (page == MainPage.Home)
            {
                return;
            }

            // Pending is cleared before show so that a re-entrant Offer from inside show cannot
            // show the page twice.
            IsPending = false;
            show(page);
        }

        // A work is opening: the work's own page wins over the saved one.
        internal void Cancel()
        {
            IsPending = false;
        }

        // App shutdown: restore if reached (closing right after startup),
        // then stop for good.
        internal void Close()
        {
            // The order matters: Offer first gives a last chance to restore, then pending is
            // cleared so later Offers are ignored.
            Offer();
            IsPending = false;
        }
    }
}

namespace Brivirel.ViewModels.Main;

/// <summary>
/// Decides whether a page may be opened — DP117/UX-6-99: a page whose
/// prerequisite is missing is kept inaccessible, with the reason, until the
/// work is created and has data. Development mode opens the Data page without
/// a work.
/// </summary>
internal static class MainPageGate
{
    /// <summary>
    /// The reason is null whenever the page is allowed. For Processing, when there are no data
    /// files, the reason depends on whether a work is open.
    /// </summary>
    internal static (bool Allowed, string Reason) For(
        MainPage page, bool hasWork, bool hasDataFiles, bool hasFitResult, bool hasResults, bool modeDev) =>
        page switch
        {
            MainPage.Data =>
                hasWork || modeDev
                    ? (true, null!)
                    : (false, "Open or create a work first"),

            MainPage.Processing =>
                hasDataFiles
                    ? (true, null!)
                    : (false, hasWork ? "Add a data file to the work first" : "Open or create a work first"),

            MainPage.Model =>
                hasWork
                    ? (true, null!)
                    : (false, "Open or create a work first"),

            MainPage.Fit =>
                !hasWork ? (false, "Open or create a work first")
                : hasFitResult ? (true, null!)
                : (false, "Run the model to see the fit"),

            MainPage.Results =>
                !hasWork ? (false, "Open or create a work first")
                : hasResults ? (true, null!)
                : (false, "Run the model to see the results"),

            // Home, Library, Settings and Tools are always open.
            _ => (true, null!),
        };
}

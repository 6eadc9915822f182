/*
 * Lists the main window pages that navigation, startup restore and the host interfaces switch
 * between.
 */
namespace Brivirel.ViewModels.Main
{
    public enum MainPage
    {
        Home,
        Library,
        Model,
        Fit,
        Results,
        Data,
        Settings,
        Processing,
        Tools,
    }
}

/*
 * Holds three run trend values: Flat, Down and Up.
 */
namespace Brivirel.ViewModels.Main
{
    public enum RunTrend
    {
        Flat,
        Down,
        Up,
    }
}

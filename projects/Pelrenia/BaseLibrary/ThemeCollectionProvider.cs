/*
 * Stores the given keyed-theme sequence and returns it as-is from GetAllThemes.
 */
namespace BaseLibrary;

public class ThemeCollectionProvider(IEnumerable<(char Type, IThemeBase Theme)> value) : IThemeCollectionProvider
{
    private IEnumerable<(char Type, IThemeBase Theme)> values = value;

    public IEnumerable<(char Type, IThemeBase Theme)> GetAllThemes()
    {
        return values;
    }
}

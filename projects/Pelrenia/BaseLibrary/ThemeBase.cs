/*
 * Themes carry a char Type; a provider lists themes paired with char keys.
 */
namespace BaseLibrary;

public interface IThemeBase
{
    char Type { get; }
}


public interface IThemeTransparencyBase : IThemeBase
{
    bool Transparency { get; }
    bool isAllTransparent { get; }
}

public interface IThemeCollectionProvider
{
    IEnumerable<(char Type, IThemeBase Theme)> GetAllThemes();
}

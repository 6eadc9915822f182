namespace BaseLibrary;

/// <summary>
/// Switches the application's theme (by its <see cref="IThemeBase.Type"/> character), its
/// transparency and accent colour, and reports the system's accent colours as ARGB byte arrays.
/// </summary>
public interface IThemeChanger
{
    /// <summary>Applies the theme of that type; true when the theme is dark.</summary>
    Task<bool> SetTheme(char type);
    Task SetTransparency(bool isTransparent, bool isAllTransparent, char themeType);
    /// <summary>The accent colour (ARGB), or null for the system's.</summary>
    void SetAccentColor(byte[]? argb);
    /// <summary>The action runs whenever the system's colours change.</summary>
    void SubscribeSystemColorUpdate(Action systemColorUpdate);
    byte[] SystemAccentColor { get; }
    byte[] SystemAccentColorLight1 { get; }
    byte[] SystemAccentColorLight2 { get; }
    byte[] SystemAccentColorLight3 { get; }
    byte[] SystemAccentColorDark1 { get; }
    byte[] SystemAccentColorDark2 { get; }
    byte[] SystemAccentColorDark3 { get; }
}

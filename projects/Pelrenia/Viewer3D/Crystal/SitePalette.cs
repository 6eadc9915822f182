namespace Viewer3D.Crystal;

/// <summary>
/// The color a symmetry-inequivalent site is drawn in, cycling through ten swatches.
/// </summary>
internal static class SitePalette
{
    /// <summary>
    /// Ten swatches; site 10 shares the colour of site 0.
    /// </summary>
    private static readonly Rgba[] Colors =
    {
        new Rgba(0x1F, 0x77, 0xB4, 255), new Rgba(0xFF, 0x7F, 0x0E, 255), new Rgba(0x2C, 0xA0, 0x2C, 255),
        new Rgba(0xD6, 0x27, 0x28, 255), new Rgba(0x94, 0x67, 0xBD, 255), new Rgba(0x8C, 0x56, 0x4B, 255),
        new Rgba(0xE3, 0x77, 0xC2, 255), new Rgba(0x7F, 0x7F, 0x7F, 255), new Rgba(0xBC, 0xBD, 0x22, 255),
        new Rgba(0x17, 0xBE, 0xCF, 255)
    };

    /// <summary>The swatch of a site, by the order in which sites are first met.</summary>
    public static Rgba Color(int order) => Colors[((order % Colors.Length) + Colors.Length) % Colors.Length];
}

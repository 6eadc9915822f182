/*
 * Maps a tool view model to the title of the manual section its help button opens, by matching the
 * tool's runtime type against four tool classes; any other tool maps to null.
 */
using Brivirel.ViewModels.Tools;
using Brivirel.ViewModels.Tools.CrystalDefects;
using Brivirel.ViewModels.Tools.Crystallography;
using Brivirel.ViewModels.Tools.DiffractionSimulator;
using Brivirel.ViewModels.Tools.Diffractometer;

namespace Brivirel.ViewModels.Tools;

/// <summary>ID разделов документации для кнопки «?» в секциях инструментов.</summary>
public static class ToolManualSections
{
    /// <summary>
    /// These strings are the section titles that lookups use, so editing one changes which section
    /// the matching tool opens.
    /// </summary>
    public const string Diffractometer = "Fundamental Parameters Approach (FPA)";
    public const string Crystallography = "Crystallographic Information";
    public const string CrystalDefects = "Whole powder pattern modelling (WPPM)";
    public const string DiffractionSimulator = "An overview of peak diffraction calculation";

    /// <summary>
    /// Type patterns test the runtime type, so a subclass of one of these tools maps to that tool's
    /// section. A null tool matches no type pattern and falls to the discard, which returns null.
    /// </summary>
    public static string? For(ToolViewModelBase tool) =>
        tool switch
        {
            DiffractometerToolViewModel => Diffractometer,
            CrystallographyToolViewModel => Crystallography,
            CrystalDefectsToolViewModel => CrystalDefects,
            DiffractionSimulatorViewModel => DiffractionSimulator,
            _ => null,
        };
}

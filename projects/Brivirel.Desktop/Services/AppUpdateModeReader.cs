using System;
using System.IO;
using System.Xml.Linq;
using Brivirel.Models.Basic;
using Brivirel.ViewModels.Base;

namespace Brivirel.Desktop.Services;

/// <summary>
/// Lê o modo de atualização (<see cref="AppUpdateMode"/>) direto do <c>Settings.xml</c> do usuário,
/// antes de qualquer outro serviço de configuração subir.
///
/// Valores ausentes, ilegíveis ou fora do range conhecido são tratados como
/// <see cref="AppUpdateMode.Automatic"/> — o valor seguro/padrão.
/// </summary>
internal static class AppUpdateModeReader
{
    /// <summary>
    /// Caminho canônico do <c>Settings.xml</c>.
    /// </summary>
    internal static string SettingsFilePathFor(IUserPathsService userPaths) =>
        Path.Combine(userPaths.ControlFolder, "Settings", "Settings.xml");

    public static AppUpdateMode Read(IUserPathsService userPaths)
        => ReadFromFile(SettingsFilePathFor(userPaths));

    /// <summary>
    /// Lógica pura e testável, separada de <see cref="IUserPathsService"/>: lê a prop
    /// <c>AppUpdateModeIndex</c> de um Settings.xml.
    /// </summary>
    internal static AppUpdateMode ReadFromFile(string path)
    {
        try
        {
            // A missing file is the normal state on first run, so it is not treated as an error.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                return AppUpdateMode.Automatic;

            return ParseMode(File.ReadAllText(path));
        }
        catch (Exception)
        {
            // Arquivo corrompido, ilegível ou XML inválido: uma preferência ilegível nunca deve
            // impedir o app de subir.
            return AppUpdateMode.Automatic;
        }
    }

    internal static AppUpdateMode ParseMode(string xmlText)
    {
        if (string.IsNullOrWhiteSpace(xmlText))
            return AppUpdateMode.Automatic;

        try
        {
            var doc = XDocument.Parse(xmlText);

            // A prop é lida como filho direto da raiz.
            var element = doc.Root?.Element("AppUpdateModeIndex");
            // The element is read only as a direct child of the root. Its text must parse as an
            // int; for example, "abc" gives Automatic.
            if (element is null || !int.TryParse(element.Value, out var value))
                return AppUpdateMode.Automatic;

            // Valor desconhecido (corrompido, de build futura) não derruba: volta para o padrão seguro.
            if (value < (int)AppUpdateMode.Automatic || value > (int)AppUpdateMode.NoUpdates)
                return AppUpdateMode.Automatic;

            return (AppUpdateMode)value;
        }
        catch
        {
            return AppUpdateMode.Automatic;
        }
    }
}

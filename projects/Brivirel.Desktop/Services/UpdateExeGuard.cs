using System;
using System.IO;
using System.Linq;

namespace Brivirel.Desktop.Services;

/// <summary>
/// Protege <c>Update.exe</c> contra ser corrompido durante o download de um update do Velopack:
/// captura os bytes de <c>Update.exe</c> antes do update (<see cref="Capture"/>, que também
/// guarda um backup em disco) e, na falha, restaura os bytes bons (<see cref="RestoreIfChanged"/>).
/// </summary>
public sealed class UpdateExeGuard
{
    private readonly string? updateExePath;
    private byte[]? captured;

    public UpdateExeGuard(string? updateExePath)
    {
        this.updateExePath = string.IsNullOrWhiteSpace(updateExePath) ? null : updateExePath;
    }

    /// <summary>Caminho do backup em disco, ou null se não há caminho de Update.exe.</summary>
    public string? BackupPath => updateExePath is null ? null : updateExePath + ".brivirel-backup";

    /// <summary>Guarda os bytes de Update.exe (e um backup em disco). Só chamar com o updater parado.</summary>
    public void Capture()
    {
        // The previous capture is cleared first, so a missing Update.exe leaves nothing to restore
        // and RestoreIfChanged returns false.
        captured = null;

        if (updateExePath is null || !File.Exists(updateExePath))
            return;

        captured = File.ReadAllBytes(updateExePath);

        try
        {
            File.WriteAllBytes(BackupPath!, captured);
        }
        catch (Exception)
        {
            // Backup em disco é puramente defensivo; a cópia em memória já basta.
        }
    }

    /// <summary>
    /// Se os bytes de Update.exe mudaram desde a captura, restaura os capturados (corrigindo a
    /// corrupção). Devolve true se restaurou. Só chamar com o updater parado.
    /// </summary>
    public bool RestoreIfChanged()
    {
        if (updateExePath is null || captured is null)
            return false;

        // A missing file also counts as changed, so a deleted Update.exe is rewritten from the
        // captured bytes.
        if (File.Exists(updateExePath)
            && File.ReadAllBytes(updateExePath).AsSpan().SequenceEqual(captured))
        {
            return false; // intacto: nada a fazer
        }

        // This overwrites Update.exe in place. Any I/O exception reaches the caller, where
        // RestoreKeepingCopy turns it into false.
        File.WriteAllBytes(updateExePath, captured);
        return true;
    }

    /// <summary>Descarta capturas e o backup após um update que terminou bem.</summary>
    public void Discard()
    {
        captured = null;

        // A null BackupPath means no Update.exe path was ever given, so there is no backup to
        // delete.
        if (BackupPath is null)
            return;

        try
        {
            if (File.Exists(BackupPath))
                File.Delete(BackupPath);
        }
        catch (Exception)
        {
            // Backup obsoleto é inofensivo; o próximo Capture o substitui.
        }
    }
}

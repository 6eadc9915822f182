using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brivirel.Desktop.Services;

/// <summary>
/// Orquestra baixar → verificar um update, com a verificação criptográfica logo após o download.
///
/// Se o pacote baixado não passou na verificação, ele é apagado, o <c>Update.exe</c> ganha de
/// volta os bytes bons (<see cref="UpdateExeGuard"/>) e o download é refeito sem deltas; só se o
/// pacote inteiro também falhar é que a tentativa termina sem update.
/// </summary>
public sealed class VerifiedUpdateDownload
{
    private readonly Func<bool, CancellationToken, Task> download;
    private readonly Func<CancellationToken, Task<string?>> verify;
    private readonly Action deleteStaged;
    private readonly UpdateExeGuard guard;

    /// <param name="download">Download do update; <c>true</c> usa os deltas, <c>false</c> baixa o pacote inteiro.</param>
    /// <param name="verify">Confere o nupkg staged; <c>null</c> se íntegro, senão um motivo curto.</param>
    /// <param name="deleteStaged">Apaga o pacote corrompido do disco (best-effort), p/ o próximo boot baixar de novo.</param>
    public VerifiedUpdateDownload(
        Func<bool, CancellationToken, Task> download,
        Func<CancellationToken, Task<string?>> verify,
        Action deleteStaged,
        UpdateExeGuard guard)
    {
        this.download = download ?? throw new ArgumentNullException(nameof(download));
        this.verify = verify ?? throw new ArgumentNullException(nameof(verify));
        this.deleteStaged = deleteStaged ?? throw new ArgumentNullException(nameof(deleteStaged));
        this.guard = guard ?? throw new ArgumentNullException(nameof(guard));
    }

    /// <summary>
    /// Devolve <c>true</c> se um pacote passou na verificação e ficou staged (update aplicado na
    /// reinicialização). Já restaura <c>Update.exe</c> se o download mexeu nele.
    /// </summary>
    public async Task<bool> RunAsync(bool hasDeltas, CancellationToken ct = default)
    {
        // Captura o Update.exe antes de qualquer I/O e descarta o backup após o run; até lá um
        // crash deixa `<updateexepath>.brivirel-backup` como rescue manual.
        guard.Capture();

        try
        {
            if (await TryOnceAsync(hasDeltas, ct).ConfigureAwait(false))
            {
                // The backup is only removed after a verified package is staged.
                guard.Discard();
                return true;
            }

            // Retentativa com o pacote inteiro, sem deltas.
            if (hasDeltas && !ct.IsCancellationRequested)
            {
                if (await TryOnceAsync(false, ct).ConfigureAwait(false))
                {
                    guard.Discard();
                    return true;
                }
            }

            // After a final failure, Update.exe is restored and the backup is deleted, but only if
            // the restore worked.
            Restore();
            return false;
        }
        catch
        {
            // Cancelamento/erro inesperado: devolve os bytes bons antes de propagar.
            Restore();
            throw;
        }
    }

    /// <summary>One download+verify pass. Verified → keep staged; otherwise restore (and delete a package that failed verification).</summary>
    private async Task<bool> TryOnceAsync(bool allowDeltas, CancellationToken ct)
    {
        try
        {
            await download(allowDeltas, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation during download skips the restore here, because RunAsync's catch
            // performs it before rethrowing.
            throw;
        }
        catch (Exception)
        {
            // Falha de download também pode ter corrompido o Update.exe.
            RestoreKeepingCopy();
            return false;
        }

        string? why;
        try
        {
            why = await verify(ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancelamento durante a verificação (ex.: download da assinatura cortado): descarta o
            // staged e propaga para o chamador, em vez de engolir como falha ou promover para "ok".
            deleteStaged();
            throw;
        }
        catch (Exception ex)
        {
            // A verifier exception counts as a failed check, so the package is never accepted when
            // verification could not finish.
            why = "erro na verificacao: " + ex.Message;
        }

        if (why is null)
            return true; // assinatura e hash OK

        // The package is deleted before restoring, so a rejected package is never left staged for
        // the next boot.
        deleteStaged();
        RestoreKeepingCopy();
        return false;
    }

    /// <summary>Restaura, mas guarda o backup em disco para poder tentar de novo.</summary>
    private bool RestoreKeepingCopy()
    {
        try
        {
            guard.RestoreIfChanged();
            return true;
        }
        catch (Exception)
        {
            // A failed restore keeps the disk backup, because Restore only calls Discard when this
            // returns true.
            return false;
        }
    }

    /// <summary>Restaura e descarta o backup (estado final da tentativa).</summary>
    private void Restore()
    {
        if (RestoreKeepingCopy())
            guard.Discard();
    }
}

using Brivirel.Services;
using Brivirel.Updates.Signing;
using Brivirel.ViewModels.Base;
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Brivirel.Desktop.Services;

/// <summary>
/// Sistema de atualizações do Brivirel usando <c>Velopack</c>.
/// </summary>
public sealed class UpdateService : IUpdateService
{
    private readonly UpdateManager manager;
    private readonly string updateUrl;
    private UpdateInfo? pendingUpdate;

    public UpdateService(string updateUrl)
    {
        if (string.IsNullOrWhiteSpace(updateUrl))
            throw new ArgumentException("Update URL cannot be null or empty.", nameof(updateUrl));

        this.updateUrl = updateUrl;
        manager = new UpdateManager(updateUrl);
    }

    public bool IsInstalled => manager.IsInstalled;
    public string? CurrentVersion => manager.CurrentVersion?.ToString();

    public string? PendingUpdateVersion => pendingUpdate?.TargetFullRelease?.Version?.ToString();

    /// <summary>
    /// Consulta o feed Velopack e memoriza a atualização pendente. Devolve a versão disponível,
    /// ou <c>null</c> se já estiver em dia, não instalado ou o feed falhar.
    /// </summary>
    public async Task<string?> CheckForUpdatesAsync(CancellationToken ct = default)
    {
        // A copy that is not installed through Velopack has no feed to check against, so no update
        // is reported.
        if (!manager.IsInstalled)
            return null;

        ct.ThrowIfCancellationRequested();

        try
        {
            var info = await manager.CheckForUpdatesAsync().ConfigureAwait(false);
            // A null result (already up to date) also overwrites and clears any earlier pending
            // update.
            pendingUpdate = info;
            return info?.TargetFullRelease?.Version?.ToString();
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Baixa e verifica a atualização pendente. Devolve <c>true</c> se um pacote verificado ficou staged.
    /// Qualquer falha é emitida como <c>false</c> (update silenciosamente não aconteceu).
    /// </summary>
    /// <remarks>
    /// <see cref="UpdateExeGuard"/> captura os bytes de <c>Update.exe</c> antes do download e os
    /// restaura após falha de download ou de verificação (<see cref="UpdateSignatureVerifier"/>).
    /// Um pacote que não passa na verificação é apagado do disco para o próximo boot baixar de novo.
    /// </remarks>
    public async Task<bool> DownloadPendingAsync(CancellationToken ct = default)
    {
        // The field is copied to a local so that the lambdas below keep using this update even if
        // another check replaces the field.
        var pending = pendingUpdate;
        if (pending is null)
            return false;

        var target = pending.TargetFullRelease;
        if (target is null)
        {
            // A pending update with no full release cannot be downloaded or verified, so it is
            // dropped.
            pendingUpdate = null;
            return false;
        }

        var packagesDir = VelopackLocator.Current?.PackagesDir;
        var updateExePath = VelopackLocator.Current?.UpdateExePath;

        // Sem deltas, recria o DTO só com o pacote Full.
        var download = new VerifiedUpdateDownload(
            (allowDeltas, token) => manager.DownloadUpdatesAsync(
                allowDeltas ? pending : new UpdateInfo(target, pending.IsDowngrade, null, null),
                null,
                token),
            token => UpdateSignatureVerifier.VerifyAsync(packagesDir, target.FileName, target.Version?.ToString() ?? string.Empty, updateUrl, token),
            () =>
            {
                // Apaga o pacote corrompido staged para o próximo boot baixar de novo (Best effort).
                TryDeleteStaged(packagesDir, target.FileName);
            },
            new UpdateExeGuard(updateExePath));

        try
        {
            // Deltas are only tried when the feed listed some; otherwise RunAsync goes straight to
            // the full package.
            var applied = await download.RunAsync(pending.DeltasToTarget.Length > 0, ct).ConfigureAwait(false);
            if (!applied)
                pendingUpdate = null;

            return applied;
        }
        catch (Exception)
        {
            // Cancellation and other exceptions are also reported as false here and are not
            // propagated to the caller.
            pendingUpdate = null;
            return false;
        }
    }

    /// <summary>Best-effort: apaga o pacote staged. Qualquer falha de I/O é engolida.</summary>
    private static void TryDeleteStaged(string? packagesDir, string? fileName)
    {
        if (string.IsNullOrWhiteSpace(packagesDir) || string.IsNullOrWhiteSpace(fileName))
            return;

        try
        {
            var path = Path.Combine(packagesDir, fileName);
            if (File.Exists(path))
                File.Delete(path);
        }
        catch (Exception)
        {
        }
    }
}

/// <summary>
/// Verificação criptográfica do pacote staged: o app baixa o manifesto <c>&lt;nupkg&gt;.sig.json</c>
/// do feed e confere a assinatura Ed25519 (chave pública embutida) e o SHA-256 do nupkg staged
/// contra o que foi assinado. Qualquer divergência — ou falha ao baixar/ler o manifesto — falha
/// fechada com um motivo.
/// </summary>
internal static class UpdateSignatureVerifier
{
    /// <summary>Chave pública Ed25519 que valida os manifestos de atualização.</summary>
    private const string Ed25519PublicKeyBase64 = "A4aWWXle/lnpLGW2uKu4uoso4UQD05L0/iAXuUXxJ8o=";

    /// <summary>
    /// One shared HttpClient is used for all signature downloads, with a 30-second timeout for each
    /// request.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };

    /// <summary>
    /// Devolve <c>null</c> se o manifesto de assinatura do alvo é válido e confere com o nupkg staged;
    /// caso contrário, uma frase curta com o motivo.
    /// </summary>
    public static async Task<string?> VerifyAsync(string? packagesDir, string? fileName, string? expectedVersion, string baseUrl, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(packagesDir))
            return "PackagesDir indisponível";
        if (string.IsNullOrWhiteSpace(fileName))
            return "Nome do pacote alvo vazio";

        var localPath = Path.Combine(packagesDir, fileName);
        if (!File.Exists(localPath))
            return $"Pacote staged não encontrado: {localPath}";

        var sigUrl = baseUrl.TrimEnd('/') + "/" + fileName + ".sig.json";
        string json;
        try
        {
            json = await Http.GetStringAsync(sigUrl, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            return $"Falha ao baixar a assinatura ({sigUrl}): {ex.Message}";
        }

        Brivirel.Updates.Signing.SignatureManifest manifest;
        try
        {
            manifest = Brivirel.Updates.Signing.SignatureManifest.Parse(json);
        }
        catch (Exception ex)
        {
            return $"Manifesto de assinatura inválido: {ex.Message}";
        }

        // The signature and hash check happens in UpdateSigning.Verify; a null result there means
        // the package passed.
        var publicKey = Convert.FromBase64String(Ed25519PublicKeyBase64);
        return Brivirel.Updates.Signing.UpdateSigning.Verify(publicKey, localPath, fileName, expectedVersion, manifest);
    }
}

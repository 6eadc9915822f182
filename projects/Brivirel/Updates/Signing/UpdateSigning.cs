using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Brivirel.Updates.Signing;

/// <summary>
/// Assinatura de pacotes de atualização.
/// <para>
/// Esquema:
/// <code>
/// hash    = SHA256(arquivo)            -- hex minúsculo
/// payload = "{nomeArquivo}\n{versao}\n{hash}"
/// sig     = Ed25519.Sign(seedPrivada, payload.UTF8)
/// </code>
/// O cliente recalcula SHA-256 e valida a assinatura com a chave pública embutida ANTES
/// de substituir sua pasta. Assim um CDN comprometido (ou arquivo trocado) é detectado e
/// recusado, e a pasta antiga é preservada.
/// </para>
/// <para>
/// O payload amarra arquivo + versão + hash; assim uma assinatura válida não pode ser
/// reaproveitada para outro arquivo ou versão.
/// </para>
/// </summary>
public static class UpdateSigning
{
    /// <summary>Algoritmo registrado no manifesto.</summary>
    public const string Algorithm = "Ed25519";

    /// <summary>Payload que será assinado/verificado.</summary>
    public static string BuildPayload(string fileName, string version, string sha256Hex)
        => fileName + "\n" + version + "\n" + sha256Hex.ToLowerInvariant();

    /// <summary>SHA-256 do arquivo, em hex minúsculo (como o gerador/cliente calculam).</summary>
    public static string ComputeSha256HexLower(string filePath)
    {
        // The file is streamed rather than loaded whole, so large packages are hashed without
        // holding them in memory.
        using var stream = File.OpenRead(filePath);
        var hash = SHA256.HashData(stream);
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    /// <summary>SHA-256 sobre bytes já carregados.</summary>
    public static string ComputeSha256HexLower(byte[] data)
        => Convert.ToHexString(SHA256.HashData(data)).ToLowerInvariant();

    /// <summary>
    /// Assina um arquivo. O hash é calculado do disco em <paramref name="filePath"/> no
    /// momento da assinatura — rode isto depois que o zip final foi montado, na release.
    /// </summary>
    public static SignatureManifest SignFile(byte[] privateSeed32, string filePath, string version)
    {
        // Only the file name goes into the payload, not the folder. The same manifest stays valid
        // wherever the file is placed.
        var fileName = Path.GetFileName(filePath);
        var sha = ComputeSha256HexLower(filePath);
        var sig = SignPayload(privateSeed32, BuildPayload(fileName, version, sha));
        return new SignatureManifest(fileName, version, sha, Algorithm, Convert.ToBase64String(sig));
    }

    /// <summary>Assina o payload preset. Seed privada Ed25519 = 32 bytes.</summary>
    public static byte[] SignPayload(byte[] privateSeed32, string payload)
    {
        if (privateSeed32 == null || privateSeed32.Length != 32)
            throw new ArgumentException("A seed privada Ed25519 deve ter 32 bytes.", nameof(privateSeed32));

        var signer = new Ed25519Signer();
        // The key is read from offset 0 of the seed array, so the array must hold exactly the 32
        // seed bytes checked above.
        signer.Init(true, new Ed25519PrivateKeyParameters(privateSeed32, 0));
        var bytes = Encoding.UTF8.GetBytes(payload);
        signer.BlockUpdate(bytes, 0, bytes.Length);
        return signer.GenerateSignature();
    }

    /// <summary>
    /// Verifica (arquivo local + manifesto) com a chave pública. Retorna <c>null</c> se for
    /// válido; caso contrário, a mensagem de erro (falhas de verificação não lançam exceção).
    /// </summary>
    public static string? Verify(
        byte[] publicKey32,
        string localFilePath,
        string expectedFileName,
        string expectedVersion,
        SignatureManifest? manifest)
    {
        if (!File.Exists(localFilePath))
            return "Arquivo não encontrado: " + localFilePath;
        if (manifest == null)
            return "Manifesto de assinatura ausente";
        if (!string.Equals(manifest.FileName, expectedFileName, StringComparison.Ordinal))
            return $"Assinatura é para outro arquivo ('{manifest.FileName}' != '{expectedFileName}')";
        // Versions compare as text first, then as System.Version. For example, "1.2.0" and
        // "1.02.0" are equal, but "1.2" and "1.2.0" are not, because Build is -1 in one and 0 in
        // the other. The signature still covers the manifest's exact string.
        if (!VersionsEqual(manifest.Version, expectedVersion))
            return $"Assinatura é para outra versão ('{manifest.Version}' != '{expectedVersion}')";

        // The file is hashed only after the cheap name and version checks pass. A hash mismatch is
        // reported separately from a bad signature, but the file is accepted only when both pass.
        var actualSha = ComputeSha256HexLower(localFilePath);
        if (!actualSha.Equals(manifest.Sha256, StringComparison.OrdinalIgnoreCase))
            return $"SHA-256 não confere (assinado {manifest.Sha256}, local {actualSha})";

        byte[] sig;
        // A malformed base64 signature becomes an error message, so Verify keeps its rule that
        // verification failures do not throw.
        try { sig = Convert.FromBase64String(manifest.Signature); }
        catch (FormatException) { return "Assinatura não é base64 válido"; }

        // The payload is rebuilt from the manifest's own fields, which the checks above already
        // matched to the expected name and version. BuildPayload lowercases the hash, so a
        // manifest with uppercase hex still yields the same bytes the signer used.
        var payload = BuildPayload(manifest.FileName, manifest.Version, manifest.Sha256);
        if (!VerifyPayload(publicKey32, payload, sig))
            return "Assinatura Ed25519 inválida — pacote não é de origem confiável";

        return null;
    }

    /// <summary>Verifica um payload já montado contra <paramref name="signature"/> cru.</summary>
    public static bool VerifyPayload(byte[] publicKey32, string payload, byte[] signature)
    {
        // A key of the wrong length is a caller error and throws, unlike a bad signature, which
        // returns false.
        if (publicKey32 == null || publicKey32.Length != 32)
            throw new ArgumentException("A chave pública Ed25519 deve ter 32 bytes.", nameof(publicKey32));

        var verifier = new Ed25519Signer();
        verifier.Init(false, new Ed25519PublicKeyParameters(publicKey32, 0));
        var bytes = Encoding.UTF8.GetBytes(payload);
        verifier.BlockUpdate(bytes, 0, bytes.Length);
        return verifier.VerifySignature(signature);
    }

    /// <summary>Gera um par seed/pública novo (uso único ao criar a chave).</summary>
    public static (byte[] privateSeed32, byte[] publicKey32) GenerateKeyPair()
    {
        var gen = new Ed25519KeyPairGenerator();
        gen.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var kp = gen.GenerateKeyPair();
        // The encoded private key is the 32-byte seed, which is the format SignPayload expects.
        var priv = ((Ed25519PrivateKeyParameters)kp.Private).GetEncoded();
        var pub = ((Ed25519PublicKeyParameters)kp.Public).GetEncoded();
        return (priv, pub);
    }

    /// <summary>Versões equivalem se forem iguais como string ou como <see cref="Version"/>.</summary>
    private static bool VersionsEqual(string a, string b)
    {
        // The text comparison ignores case.
        if (string.Equals(a, b, StringComparison.OrdinalIgnoreCase)) return true;
        if (System.Version.TryParse(a, out var va) && System.Version.TryParse(b, out var vb))
            return va == vb;
        return false;
    }
}

/// <summary>Manifesto de assinatura anexado ao release (JSON).</summary>
public sealed record SignatureManifest(
    string FileName,
    string Version,
    string Sha256,
    string Alg,
    string Signature)
{
    /// <summary>Serializa para JSON (indentado).</summary>
    public string ToJson()
    {
        using var stream = new MemoryStream();
        using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
        {
            w.WriteStartObject();
            w.WriteString("file", FileName);
            w.WriteString("version", Version);
            w.WriteString("sha256", Sha256);
            w.WriteString("alg", Alg);
            w.WriteString("signature", Signature);
            w.WriteEndObject();
        }
        // The writer is disposed before ToArray so its buffered output is flushed into the stream.
        // Reading earlier would give empty or truncated JSON.
        return Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>Lê o JSON. Campos ausentes viram string vazia; "alg" ausente vira o algoritmo padrão.</summary>
    public static SignatureManifest Parse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var r = doc.RootElement;
        return new SignatureManifest(
            GetString(r, "file"),
            GetString(r, "version"),
            GetString(r, "sha256"),
            GetStringOrDefault(r, "alg", UpdateSigning.Algorithm),
            GetString(r, "signature"));
    }

    /// <summary>
    /// Both a missing property and a JSON null become an empty string, which then fails the checks
    /// in Verify. A non-string value makes GetString throw InvalidOperationException.
    /// </summary>
    private static string GetString(JsonElement e, string name)
        => e.TryGetProperty(name, out var p) ? p.GetString() ?? string.Empty : string.Empty;

    /// <summary>
    /// A JSON null "alg" also falls back to the default algorithm, the same as a missing one.
    /// </summary>
    private static string GetStringOrDefault(JsonElement e, string name, string fallback)
        => e.TryGetProperty(name, out var p) ? p.GetString() ?? fallback : fallback;
}

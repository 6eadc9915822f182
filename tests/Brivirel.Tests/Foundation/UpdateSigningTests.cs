/*
 * Signs a temporary package with a new key pair, then checks that Verify accepts only the matching
 * file, version and public key.
 */
using Brivirel.Updates.Signing;

namespace Brivirel.Tests.Foundation;

public class UpdateSigningTests
{
    [Fact]
    public void SignedFileVerifiesAndTamperedFileIsRefused()
    {
        var (seed, publicKey) = UpdateSigning.GenerateKeyPair();
        string file = Path.Combine(Path.GetTempPath(), $"Brivirel-{Guid.NewGuid():N}.nupkg");
        File.WriteAllBytes(file, [1, 2, 3, 4, 5]);
        try
        {
            // The manifest goes through ToJson and Parse, so verification runs on the parsed form.
            var manifest = SignatureManifest.Parse(UpdateSigning.SignFile(seed, file, "1.2.0").ToJson());
            string name = Path.GetFileName(file);

            // Verify returns null on success and a non-null value for any failure.
            Assert.Null(UpdateSigning.Verify(publicKey, file, name, "1.2.0", manifest));
            // Same file and key but a different version must fail.
            Assert.NotNull(UpdateSigning.Verify(publicKey, file, name, "1.3.0", manifest));
            // A freshly generated public key must fail.
            Assert.NotNull(UpdateSigning.Verify(UpdateSigning.GenerateKeyPair().publicKey32, file, name, "1.2.0", manifest));

            // Changing one byte must fail against the old manifest.
            File.WriteAllBytes(file, [1, 2, 3, 4, 6]);
            Assert.NotNull(UpdateSigning.Verify(publicKey, file, name, "1.2.0", manifest));
        }
        finally { File.Delete(file); }
    }
}

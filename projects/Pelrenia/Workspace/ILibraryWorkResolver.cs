using System.Security.Cryptography;

namespace Pelrenia.Workspace;

public interface ILibraryWorkResolver
{
    /// <summary>
    /// Gives Found, NotFound or Ambiguous, so the caller has to cope with a reference matching
    /// several works.
    /// </summary>
    LibraryWorkResolveResult Resolve(string reference);

    /// <summary>The Windows-path form a reference to this work would take (decision D3, C6).</summary>
    string ReadablePathOf(string folder);
}

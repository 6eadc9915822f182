using System;
using System.Collections.Generic;
using BaseLibrary.Numbers;

namespace Pelrenia.Workspace;

/// <inheritdoc cref="ILibraryCodeGenerator"/>
public sealed class LibraryCodeGenerator(INumberServices? numbers = null) : ILibraryCodeGenerator
{
    /// <summary>
    /// How many times a generator tries before concluding the format is full rather than unlucky
    /// (10^10 values per kind; a session never approaches this).
    /// </summary>
    public const int MaxAttempts = 100;

    private readonly INumberServices numbers = numbers ?? new NumberServices();

    /// <inheritdoc/>
    public string NewCode(LibraryEntryKind kind, IReadOnlySet<string> taken)
    {
        // An empty set accepts the first candidate drawn.
        ArgumentNullException.ThrowIfNull(taken);

        char prefix = LibraryCodes.Prefix(kind);
        for (int attempt = 0; attempt < MaxAttempts; attempt++)
        {
            // Only taken is checked and the result isn't added to it, so a caller minting several
            // must add each before the next call.
            string candidate = prefix + numbers.GenerateCodeID(10, false);
            if (!taken.Contains(candidate))
                return candidate;
        }

        // Reaching here means all 100 draws collided.
        throw new InvalidOperationException($"Could not generate a free {kind} code after {MaxAttempts} attempts.");
    }
}

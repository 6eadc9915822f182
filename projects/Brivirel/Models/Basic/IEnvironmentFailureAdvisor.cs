using System;
using System.Diagnostics.CodeAnalysis;
using Brivirel.Models.Basic;

namespace Brivirel.Models.Basic;

/// <summary>
/// Maps a low-level exception to a user-facing explanation, or null if this advisor
/// recognises nothing about it.
/// </summary>
/// <remarks>
/// Lives in the models layer so that the domain never names an OS or a framework:
/// platform knowledge belongs to the host application, which supplies the instances.
/// </remarks>
public interface IEnvironmentFailureAdvisor
{
    /// <summary>
    /// Returns false when the exception is not recognised; on true the message is never null.
    /// </summary>
    bool TryGetUserMessage(Exception exception, [NotNullWhen(true)] out string? userMessage);
}

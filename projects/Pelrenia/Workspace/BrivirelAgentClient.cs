namespace Pelrenia.Workspace;

/// <summary>
/// Declaration of Brivirel as the caller, so that a defect report can be signed with an agent
/// identifier of our own rather than one guessed from the process tree (ADR-PROC-2026-0008).
/// </summary>
/// <remarks>
/// The value lands verbatim in the <c>agent_client</c> field of a sealed defect, which is what makes
/// defects reported through Brivirel separable in <c>defect-report get</c> without scraping
/// descriptions. The catalogue of names is <c>Work/documents/enum.agent-client.yaml</c>, inherited
/// from <c>ai-docs</c>; <c>brivirel-assistant</c> is the addition Brivirel made there. The catalogue is
/// the read contract and this constant repeats one of its names for call sites that must not parse a
/// document at run time: <c>BrivirelAgentClient_Const_Matches_AgentClientCatalogue</c> holds the two
/// together.
/// </remarks>
public static class BrivirelAgentClient
{
    /// <summary>
    /// The override the descendant resolver honours first, ahead of scripted detection and a walk of
    /// the process tree.
    /// </summary>
    public const string EnvironmentVariable = "PELRENIA_AGENT_CLIENT";

    /// <summary>
    /// The Brivirel assistant's own catalogue identity: "an agent working through a Brivirel chat
    /// session", distinct from the standalone <c>codex</c> and <c>claude-code</c>.
    /// </summary>
    public const string Assistant = "brivirel-assistant";

    /// <summary>
    /// The scheme of the Brivirel work link. Registered by the workspace runner, so a link carrying it
    /// reaches the runner and it may therefore be the GUI's alone to emit (ADR-DISP-2026-0007).
    /// </summary>
    public const string WorkLinkScheme = "brivirel://work/";

    /// <summary>
    /// Whether <paramref name="value"/> names the Brivirel assistant when it reads itself back out of
    /// the environment, compared without regard to case. An unset, empty or foreign value is not it.
    /// </summary>
    public static bool IsAssistant(string? value)
    {
        // A padded value such as " Brivirel-Assistant " still matches, since the value is trimmed
        // before an ordinal case-blind compare; null stays null and compares unequal.
        return string.Equals(value?.Trim(), Assistant, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The clickable reference the Brivirel assistant ends a reply with to hand the user a work: a
    /// Markdown link from the work folder's readable path to its work code, at the one work type
    /// Brivirel is entitled to name (ADR-DISP-2026-0007). Shared by the assistant capability that tells
    /// it these links exist and by the renderer that gives them effect, so the two cannot drift.
    /// </summary>
    /// <param name="readablePath">The readable path of the work, relative to the owner's library.</param>
    /// <param name="code">The full lowercase work code the runner acts on.</param>
    public static string WorkLink(string readablePath, string code)
    {
        // An empty readable path is allowed and yields an empty label, but a blank code is refused
        // because the link would then point at no work.
        ArgumentNullException.ThrowIfNull(readablePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(code);

        // A backslash or an unbalanced bracket written raw would close the link label early, which
        // is why a readable path carries them as a doubled backslash and a backslash-escaped bracket.
        string label = readablePath.Replace("\\", "\\\\").Replace("[", "\\[").Replace("]", "\\]");
        return $"[{label}]({WorkLinkScheme}{code.Trim()})";
    }
}

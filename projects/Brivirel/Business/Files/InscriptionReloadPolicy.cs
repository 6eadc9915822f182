using System;

namespace Brivirel.Business.Files;

/// <summary>
/// Reine Regeln zur Synchronisation der offenen Editor-Inschrift mit
/// dem Stand der Inschriftendatei auf dem Datenträger.
/// </summary>
public static class InscriptionReloadPolicy
{
    /// <summary>
    /// Bestimmt die Reaktion auf eine gemeldete externe Abweichung des
    /// Inschriftentextes gegenüber dem Editorstand (SUP-224): fehlender oder
    /// gleicher Text wird ignoriert (<see cref="InscriptionReloadDecision.Ignore"/>),
    /// während eines laufenden Auftrags ebenso
    /// (<see cref="InscriptionReloadDecision.IgnoreRunActive"/>); mit ungespeicherten
    /// Änderungen bleibt der Editorstand erhalten
    /// (<see cref="InscriptionReloadDecision.ConflictKeepEditor"/>), sonst wird neu geladen.
    /// </summary>
    public static InscriptionReloadDecision Decide(bool editorDirty, bool runActive, string? diskText, string? editorText)
    {
        // Null disk text means nothing was read, so the editor is left unchanged.
        if (diskText is null || SameText(diskText, editorText))
        {
            return InscriptionReloadDecision.Ignore;
        }

        // Run check precedes the dirty check, so during a run even a dirty editor reports no
        // conflict.
        if (runActive)
        {
            return InscriptionReloadDecision.IgnoreRunActive;
        }

        if (editorDirty)
        {
            return InscriptionReloadDecision.ConflictKeepEditor;
        }

        return InscriptionReloadDecision.Reload;
    }

    /// <summary>
    /// Darf auf die Inschriftendatei geschrieben werden, ohne eine
    /// fremde Änderung zu überschreiben (SUP-224)? Erlaubt ist ein fehlendes
    /// <paramref name="diskText"/> (Datei gelöscht), ein fehlender
    /// <paramref name="lastKnownText"/> oder ein Datenträgerstand, der dem zuletzt
    /// bekannten Text entspricht. Andernfalls wird <c>false</c> geliefert.
    /// </summary>
    public static bool CanWrite(string? diskText, string? lastKnownText) =>
        diskText is null || lastKnownText is null || SameText(diskText, lastKnownText);

    /// <summary>Zeilenenden-unabhängiger Textvergleich (CRLF/LF sind für
    /// »gleicher Text« gleich).</summary>
    public static bool SameText(string? a, string? b) =>
        string.Equals(NormalizeLineEndings(a), NormalizeLineEndings(b), StringComparison.Ordinal);

    /// <summary>CRLF/CR → LF für den Abgleich.</summary>
    public static string? NormalizeLineEndings(string? text) =>
        text?.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');
}

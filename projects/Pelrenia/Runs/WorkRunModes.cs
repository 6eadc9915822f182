/*
 * Gives each work-run mode a one-character code, says which modes produce an inscription, results
 * or a refinement, and converts codes to and from lowercase names.
 */
namespace Pelrenia.Runs;

public static class WorkRunModes
{
    public const char Interpret = 'I';
    public const char Step = 'S';
    public const char Walk = 'W';
    public const char Marathon = 'M';
    public const char Impact = 'D';
    public const char Reload = 'r';
    public const char Telchar = 'T';

    /// <summary>
    /// Impact and reload give no inscription; every other code, including an unknown one, gives
    /// one.
    /// </summary>
    public static bool ProducesInscription(char mode) => mode != Impact && mode != Reload;

    public static bool ProducesResults(char mode) => mode != Reload;

    public static bool IsRefinement(char mode) =>
        mode is Step or Walk or Marathon or Telchar;

    /// <summary>
    /// An unknown code falls back to its own character, so 'x' yields "x", which TryParse then
    /// rejects.
    /// </summary>
    public static string Name(char mode) => mode switch
    {
        Interpret => "interpret",
        Step => "step",
        Walk => "walk",
        Marathon => "marathon",
        Impact => "impact",
        Reload => "reload",
        Telchar => "telchar",
        _ => mode.ToString()
    };

    public static bool TryParse(string name, out char mode)
    {
        // Matching ignores case and surrounding whitespace, and null is treated as empty, so it
        // fails.
        mode = (name ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "interpret" => Interpret,
            "step" => Step,
            "walk" => Walk,
            "marathon" => Marathon,
            "impact" => Impact,
            "reload" => Reload,
            "telchar" => Telchar,
            _ => '\0'
        };
        // The null character marks failure, so it can never be a valid mode.
        return mode != '\0';
    }
}

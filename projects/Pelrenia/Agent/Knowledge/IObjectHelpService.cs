namespace Pelrenia.Agent.Knowledge;

/// <summary>
/// The agent's Object Help query (spec 5.6): always the compiler-derived surface; the
/// approved object-type manual page appended when there is one. The large-result shaping lives in the
/// consuming assistant's execution path, not here.
/// </summary>
public interface IObjectHelpService
{
    /// <summary>
    /// Combined help for <paramref name="objectClass"/> or null when the engine has no object
    /// type with that name (<c>sbi_type_exists == 0</c>). Never null for a type that exists.
    /// </summary>
    string? GetObjectHelp(string objectClass);
}

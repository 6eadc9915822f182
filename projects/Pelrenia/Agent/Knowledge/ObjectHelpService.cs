namespace Pelrenia.Agent.Knowledge;

/// <summary>
/// Two-layer Object Help (spec 5.6): the compiler-derived entry (message set, constructors, state,
/// liveness) in prose, then the verbatim manual entry when one exists. The
/// liveness table lives only in the engine-derived part; that is why this class takes no
/// reference table.
/// </summary>
public sealed class ObjectHelpService : IObjectHelpService
{
    private readonly IManualLibrary manual;

    /// <summary>Layer 2's absence line, exactly (spec 5.6; the golden test checks the text).</summary>
    public const string NoManualEntry =
        "No manual entry for this object; the forms above come from the engine.";

    public ObjectHelpService(IManualLibrary? manual = null)
    {
        // With no library passed in, the embedded one is used, so lookups never run against a null
        // library.
        this.manual = manual ?? ManualLibrary.Embedded();
    }

    public string? GetObjectHelp(string objectClass)
    {
        // An element symbol names an atom line, so it finds the AtomSymbol entry, as the editor's completion treats it.
        if (Pelrenia.Basic.ClassList.GetClassInfos(objectClass).Count == 0
            && Pelrenia.Objects.Atoms.XrayScattering.Infos.Any(i => string.Equals(i.atom, objectClass?.Trim(), StringComparison.OrdinalIgnoreCase)))
            objectClass = "AtomSymbol";
        string? derived = LanguageReferenceGenerator.BuildEntry(objectClass);
        // A null entry means the engine has no such type; returning null here keeps the interface
        // rule that only unknown types yield null, so no manual lookup is attempted for them.
        if (derived is not { } overview)
            return null;
        return overview + "\n\n" + ManualSuffix(objectClass);
    }

    private string ManualSuffix(string objectClass)
    {
        ManualEntry? entry = manual.FindEntry(objectClass);
        return entry is not null
            ? "## From the manual\n\n" + ManualLibrary.FormatEntry(entry)
            : NoManualEntry;
    }
}

namespace Pelrenia.Objects.Atoms;

/// <summary>
/// The displacement models an atom's Uiso may be written with: <c>UisoDebye(θ)</c> (the Debye U of the atom's mass
/// at the measurement temperature) and the markers <c>UStatic(u)</c>, <c>UStaticCorrelated(u)</c> of its static
/// parts. A Cell read alone carries no measurement temperature and no results for the static parts, so the
/// reader turns such an atom away with an error on its line instead of computing it as a plain Uiso.
/// </summary>
public static class AtomUBinding
{
    public static void BindUisoDebye(List<AtomBase> atoms, Pools pools) => Refuse(atoms, pools, "UisoDebye",
        "UisoDebye needs the measurement temperature of an Experimental; a Cell alone cannot bind it.");

    public static void BindAdpMarkers(List<AtomBase> atoms, Pools pools)
    {
        Refuse(atoms, pools, "UStaticCorrelated", "UStaticCorrelated marks a part of U for the run's results; a Cell alone has none.");
        Refuse(atoms, pools, "UStatic", "UStatic marks a part of U for the run's results; a Cell alone has none.");
    }

    private static void Refuse(List<AtomBase> atoms, Pools pools, string model, string message)
    {
        foreach (AtomBase atom in atoms)
        {
            string text = atom.Line >= 1 && atom.Line <= pools.Lines.Count ? pools.Lines[atom.Line - 1] : string.Empty;
            if (System.Text.RegularExpressions.Regex.IsMatch(text, $@"\b{model}\s*\(", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                pools.ErrorsWrite(atom.Line, 0, atom.Type, message);
        }
    }
}

namespace Brivirel.ViewModels.Results.Structure;

internal static partial class ResultsStructureAdapter
{
    /// <summary>The element symbol that leads an atom type: "Fe3+" and "Fe" give Fe, "O2-" gives O; empty for none.</summary>
    internal static string ElementOf(string? type)
    {
        string name = (type ?? string.Empty).Trim();
        int length = name.Length > 0 && char.IsUpper(name[0]) ? 1 : 0;
        if (length == 1 && name.Length > 1 && char.IsLower(name[1]))
            length = 2;
        return name[..length];
    }

    /// <summary>The charge an atom type carries: "Fe3+" gives 3, "O2-" gives -2, "Na+" gives 1; null when it carries none.</summary>
    internal static int? ChargeOf(string? type)
    {
        string name = (type ?? string.Empty).Trim();
        if (name.Length == 0 || name[^1] is not ('+' or '-'))
            return null;
        string digits = new(name[..^1].Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
        int size = digits.Length == 0 ? 1 : int.Parse(digits, System.Globalization.CultureInfo.InvariantCulture);
        return name[^1] == '+' ? size : -size;
    }
}

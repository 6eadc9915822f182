using System.Text;

namespace Pelrenia.Results.Text;

/// <summary>
/// The text of an inscription object's results. Its parameters are the refined numbers and the
/// values written without a name; its properties are the other values, each under its name.
/// </summary>
public sealed class ResultsObjectsGeneralText : IResultsText<ResultsObjectsGeneral>
{
    /// <summary>(identifier, value) of the parameters, in the order the object declares them.</summary>
    public List<(string, string)> GetParametersStringList(ResultsObjectsGeneral results)
    {
        if (results is null) return [];
        IEnumerable<(int Index, string Name, string Value)> numbers = (results.ParametersNumber ?? [])
            .Select(p => (p.Index, p.Name ?? string.Empty, p.Value.HasValue ? p.Value.NumberText ?? string.Empty : string.Empty));
        IEnumerable<(int Index, string Name, string Value)> unnamed = (results.ParametersOthers ?? [])
            .Where(p => string.IsNullOrEmpty(p.Name));
        return [.. numbers.Concat(unnamed).OrderBy(p => p.Index).Select(p => (p.Name, p.Value ?? string.Empty))];
    }

    /// <summary>(identifier, value) of the named values that are not refined numbers.</summary>
    public List<(string, string)> GetPropertiesStringList(ResultsObjectsGeneral results)
        => results is null ? [] : [.. (results.ParametersOthers ?? [])
            .Where(p => !string.IsNullOrEmpty(p.Name))
            .OrderBy(p => p.Index)
            .Select(p => (p.Name, p.Value ?? string.Empty))];

    /// <summary>The object's name and class, then one line per parameter and property, then its children indented.</summary>
    public string GetResultText(ResultsObjectsGeneral results)
    {
        StringBuilder text = new();
        Write(text, results, string.Empty);
        return text.ToString();
    }

    private void Write(StringBuilder text, ResultsObjectsGeneral results, string indent)
    {
        if (results is null) return;
        text.Append(indent).Append(results.Name);
        if (!string.IsNullOrWhiteSpace(results.ObjectClass) && results.ObjectClass != results.Name)
            text.Append(" (").Append(results.ObjectClass).Append(')');
        text.Append("\r\n");
        foreach ((string name, string value) in GetParametersStringList(results).Concat(GetPropertiesStringList(results)))
            text.Append(indent).Append("  ").Append(string.IsNullOrEmpty(name) ? value : name + ": " + value).Append("\r\n");
        foreach (ResultsObjectsGeneral child in results.Children ?? [])
            Write(text, child, indent + "  ");
    }
}

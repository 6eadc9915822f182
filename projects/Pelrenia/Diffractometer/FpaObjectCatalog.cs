using Pelrenia.Basic;

namespace Pelrenia.Diffractometer;

/// <summary>The parameter list of the Pelrenia object an export writes, under the names its catalog declares.</summary>
internal static class FpaObjectCatalog
{
    /// <summary>The parameter names of the form of the class that carries the given number of parameters.</summary>
    public static IReadOnlyList<string> Identifiers(string objectClass, int parameterCount)
    {
        // Both lookups throw InvalidOperationException; Values in the importer relies on this to
        // report a form it does not know.
        var info = Class(objectClass);
        var declaration = Declaration(info, parameterCount);

        var identifiers = new List<string>();
        // Item2 of each declared parameter is its label; the order of the declaration is the order
        // of the parameters in an export.
        identifiers.AddRange(declaration.Parameters.Select(parameter => parameter.Item2));
        return identifiers.AsReadOnly();
    }

    /// <summary>
    /// An entry whose parameters are written in the order the catalog declares them, under the
    /// labels it gives them, and each of the given values takes its place by its label.
    /// </summary>
    public static FpaExportEntry Entry(string objectClass, string comment, params ReadOnlySpan<FpaParameter> values)
    {
        var info = Class(objectClass);
        var declaration = Declaration(info, values.Length);

        var parameters = new FpaParameter[values.Length];
        for (var i = 0; i < parameters.Length; i++)
        {
            var label = declaration.Parameters[i].Item2;
            // Values are matched by label ignoring case, and the catalog's spelling replaces the
            // given one. With duplicate labels, the first given value is used.
            parameters[i] = Find(values, label) with { Identifier = label };
        }

        return new FpaExportEntry { ObjectClass = info.ObjectClass, Parameters = parameters, Comment = comment, Placement = Placement(info) };
    }

    /// <summary>An entry whose values are written in the order they are given, once the class has a form with as many parameters.</summary>
    public static FpaExportEntry EntryByPosition(string objectClass, string comment, params ReadOnlySpan<FpaParameter> values)
    {
        var info = Class(objectClass);
        // This is called only to check that a form with this many parameters exists; the values
        // keep the order they were given in.
        Declaration(info, values.Length);
        return new FpaExportEntry { ObjectClass = info.ObjectClass, Parameters = values.ToArray(), Comment = comment, Placement = Placement(info) };
    }

    /// <summary>Where the object goes: under a Phase or under an Experimental.</summary>
    public static FpaPlacement Placement(string objectClass) => Placement(Class(objectClass));

    private static FpaPlacement Placement(ClassInfo info)
    {
        // Phase is checked first, so a class that can go under both is placed under a Phase.
        if (HasParent(info, "Phase")) return FpaPlacement.Phase;
        if (HasParent(info, "Experimental")) return FpaPlacement.Experimental;
        throw new InvalidOperationException($"The Pelrenia object '{info.ObjectClass}' goes under neither a Phase nor an Experimental.");
    }

    private static bool HasParent(ClassInfo info, string parent) =>
        info.Parents.Contains(parent, StringComparer.OrdinalIgnoreCase);

    private static ClassInfo Class(string objectClass) =>
        ClassList.GetClassInfo(objectClass)
        ?? throw new InvalidOperationException($"The Pelrenia catalog has no object '{objectClass}'.");

    private static DeclarationInfo Declaration(ClassInfo info, int parameterCount) =>
        info.Declaration.FirstOrDefault(declaration => declaration.Parameters.Length == parameterCount)
        ?? throw new InvalidOperationException($"The Pelrenia object '{info.ObjectClass}' has no form with {parameterCount} parameters.");

    private static FpaParameter Find(ReadOnlySpan<FpaParameter> values, string label)
    {
        foreach (var value in values)
            if (string.Equals(value.Identifier, label, StringComparison.OrdinalIgnoreCase))
                return value;

        throw new InvalidOperationException($"No value was given for the parameter '{label}'.");
    }
}

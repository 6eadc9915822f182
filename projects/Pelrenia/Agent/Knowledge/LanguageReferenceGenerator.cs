using System.Text;
using Pelrenia.Basic;

namespace Pelrenia.Agent.Knowledge;

/// <summary>
/// Builds the two language references from Pelrenia.Basic's ClassList.Classes, so there is no
/// hand-maintained copy to drift out of date.
///
/// Two views of the same data: the index is one line per object for the agent's context; the
/// entries are everything the index drops, the parameter types, defaults, every accepted form,
/// keyed by object class so one entry can be looked up on its own.
/// </summary>
public static class LanguageReferenceGenerator
{
    /// <summary>
    /// Builds the compact index: one line per object, sorted by ordinal comparison so the order
    /// does not depend on culture.
    /// </summary>
    public static string BuildIndex()
    {
        StringBuilder sb = new();

        sb.AppendLine("# Pelrenia language, object index");
        sb.AppendLine();
        sb.AppendLine("One line per object: name, accepted parameter types, and which objects it can sit under.");
        sb.AppendLine("Call get_guide with topic=language and objectClass=<name> for the full entry.");
        sb.AppendLine();

        // Ordinal sort keeps the output byte-for-byte stable across machines, so the same
        // ClassList always yields the same text.
        foreach (ClassInfo info in ClassList.Classes.OrderBy(c => c.ObjectClass, StringComparer.Ordinal))
        {
            sb.Append("- `").Append(info.ObjectClass).Append('`');

            // Only the first form goes into the index line; the form count added below points the
            // reader to BuildEntry for the others.
            DeclarationInfo? first = info.Declaration.Length > 0 ? info.Declaration[0] : null;
            if (first != null && first.Parameters.Length > 0)
            {
                sb.Append(' ').Append(Signature(first));
            }

            if (info.Parents.Length > 0)
            {
                sb.Append("  under: ").Append(string.Join(", ", info.Parents));
            }

            if (info.Declaration.Length > 1)
            {
                sb.Append("  (").Append(info.Declaration.Length).Append(" forms)");
            }

            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns null when the class is unknown, so the caller can tell a missing object apart from
    /// one that has no parameters.
    /// </summary>
    public static string? BuildEntry(string objectClass)
    {
        IReadOnlyList<ClassInfo> infos = ClassList.GetClassInfos(objectClass);
        if (infos.Count == 0)
        {
            return null;
        }

        // An object class can be declared under more than one parent, so its entry may be built
        // from more than one ClassInfo. Each one is rendered in full, so nothing is silently dropped.
        return string.Join("\n", infos.Select(BuildSingleEntry));
    }

    private static string BuildSingleEntry(ClassInfo info)
    {
        StringBuilder sb = new();

        sb.Append("# ").AppendLine(info.ObjectClass);
        sb.AppendLine();

        sb.Append("- Can appear under: ").AppendLine(info.Parents.Length == 0 ? "(top level)" : string.Join(", ", info.Parents));
        sb.Append("- Is a property of its parent: ").AppendLine(info.IsProperty ? "yes" : "no");
        sb.Append("- Can be declared more than once under the same parent: ").AppendLine(info.CanMultipleDeclaration ? "yes" : "no");
        sb.AppendLine();

        // With no declarations there are no forms to list, so the entry stops after the flags.
        if (info.Declaration.Length == 0)
        {
            sb.AppendLine("Takes no parameters.");
            return sb.ToString();
        }

        sb.AppendLine("## Accepted forms");
        sb.AppendLine();

        for (int i = 0; i < info.Declaration.Length; i++)
        {
            DeclarationInfo decl = info.Declaration[i];

            sb.Append(i + 1).Append(". `").Append(info.ObjectClass).Append(' ').Append(Signature(decl)).AppendLine("`");

            foreach ((Pelrenia.Enumerators.ParameterType type, string name, string defaultValue) in decl.Parameters)
            {
                sb.Append("   - ").Append(string.IsNullOrWhiteSpace(name) ? "(unnamed)" : name).Append(": ").Append(type.ToString().ToLowerInvariant());
                if (!string.IsNullOrWhiteSpace(defaultValue))
                {
                    sb.Append(", default ").Append(defaultValue);
                }
                sb.AppendLine();
            }

            // A zero minimum and zero maximum both mean the last parameter does not repeat; a
            // negative maximum means no upper limit.
            if (decl.RepeatLastMax != 0 || decl.RepeatLastMin != 0)
            {
                sb.Append("   - the last parameter repeats: ").Append(decl.RepeatLastMin).Append(" to ").AppendLine(
                    decl.RepeatLastMax < 0 ? "unlimited" : decl.RepeatLastMax.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            sb.AppendLine();
        }

        return sb.ToString();
    }

    public static int ObjectCount => ClassList.Classes.Length;

    /// <summary>
    /// Renders each parameter as "(type)label", falling back to the type when the name is blank,
    /// e.g. "(int)x (string)string...". The trailing "..." is added only when the last parameter
    /// repeats without limit.
    /// </summary>
    private static string Signature(DeclarationInfo declaration)
    {
        List<string> parts = new(declaration.Parameters.Length);
        foreach ((Pelrenia.Enumerators.ParameterType type, string name, _) in declaration.Parameters)
        {
            string label = string.IsNullOrWhiteSpace(name) ? type.ToString().ToLowerInvariant() : name;
            parts.Add($"({type.ToString().ToLowerInvariant()}){label}");
        }

        string signature = string.Join(' ', parts);
        return declaration.RepeatLastMax < 0 ? signature + "..." : signature;
    }
}

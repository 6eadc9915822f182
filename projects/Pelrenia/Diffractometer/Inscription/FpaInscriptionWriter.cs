using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Diffractometer.Inscription;

/// <summary>
/// Writes an <see cref="FpaExport"/>'s logical lines as inscription text.
/// </summary>
/// <remarks>
/// Each line becomes an object: its class name followed by its parameters, each
/// as it is given. A parameter that begins with a parenthesis is written as a
/// list, anything else as an expression. A comment entry is written as a line of
/// its own behind <c>//</c>, and an entry's own comment goes with its object the
/// same way.
/// </remarks>
public sealed class FpaInscriptionWriter : IFpaInscriptionWriter
{
    /// <summary>
    /// The comment written ahead of the lines that go under the
    /// <c>Experimental</c> object.
    /// </summary>
    public const string ExperimentalGroupLabel = "The entries below go under the Experimental object, not under the Phase.";

    private const string CommentMarker = "// ";

    private readonly IPelreniaTextServices textServices;
    private readonly IPools pools;

    public FpaInscriptionWriter(IPelreniaTextServices textServices, IPools pools)
    {
        // Throws if an argument is null.
        this.textServices = textServices ?? throw new ArgumentNullException(nameof(textServices));
        this.pools = pools ?? throw new ArgumentNullException(nameof(pools));
    }

    /// <summary>
    /// The objects of <paramref name="export"/>'s lines that go under a
    /// <c>Phase</c>.
    /// </summary>
    public List<ObjectFields> BuildObjects(FpaExport export)
    {
        return BuildObjects(export, FpaPlacement.Phase);
    }

    /// <summary>
    /// The objects of <paramref name="export"/>'s lines written for
    /// <paramref name="placement"/>.
    /// </summary>
    public List<ObjectFields> BuildObjects(FpaExport export, FpaPlacement placement)
    {
        // Throws if an argument is null.
        ArgumentNullException.ThrowIfNull(export);

        List<ObjectFields> objects = new List<ObjectFields>();
        Append(objects, export.EntriesAt(placement));

        return objects;
    }

    public string Write(FpaExport export)
    {
        List<ObjectFields> objects = BuildObjects(export);

        // The lines that go under the Experimental object follow, after a
        // comment that says so.
        List<FpaExportEntry> experimental = export.EntriesAt(FpaPlacement.Experimental).ToList();
        if (experimental.Count > 0)
        {
            // The line numbers given here only order the objects: each is one past the count so
            // far, starting at 1.
            objects.Add(ObjectFields.CreateTrivia(pools, CommentMarker + ExperimentalGroupLabel, objects.Count + 1));
            Append(objects, experimental);
        }

        return textServices.GetPelreniaText(objects);
    }

    private void Append(List<ObjectFields> objects, IEnumerable<FpaExportEntry> entries)
    {
        foreach (FpaExportEntry entry in entries)
        {
            // Numbering counts from the list as it stands, so it carries on after anything the
            // caller already put in.
            int line = objects.Count + 1;
            if (entry.IsComment)
            {
                objects.Add(ObjectFields.CreateTrivia(pools, CommentMarker + entry.Comment, line));
                continue;
            }

            List<(NodeType NodeType, string Value, int Position)> parameters =
                new List<(NodeType, string, int)>(entry.Parameters.Count);
            foreach (FpaParameter parameter in entry.Parameters)
            {
                // Positions start at 0 and follow the order of the entry's parameters, which keeps
                // that order when the objects are written.
                parameters.Add((TypeOf(parameter.Text), parameter.Text, parameters.Count));
            }

            objects.Add(new ObjectFields(pools, entry.ObjectClass, parameters,
                new List<ObjectFields>(), line, 0)
            {
                Comment = entry.Comment.Length > 0 ? CommentMarker + entry.Comment : null
            });
        }
    }

    /// <summary>
    /// A parameter that begins with a parenthesis is a list; anything else is an
    /// expression.
    /// </summary>
    private static NodeType TypeOf(string text)
    {
        // Only the first character counts. "(1)+2" is marked as a list, and " (1)" with a leading
        // blank is marked as an expression.
        return text.StartsWith('(') ? NodeType.List : NodeType.Expression;
    }

}

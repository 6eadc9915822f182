/*
 * Turns a parsed instrument export into a list of ObjectFields, one per entry, and renders that
 * list to text through the injected text services at Level. Comment entries become trivia objects,
 * and other entries become objects whose parameters are typed by their first character. The
 * analytic path first builds the export objects and then appends a six-value psVoigt object.
 * Depending on the correction, it either nests a Split child under psVoigt or adds a Circle object
 * after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Pelrenia.Objects;
using Pelrenia.ProcessCodeBasic.ProcessTextServices;

namespace Pelrenia.Diffractometer.Inscription;

/// <summary>Renders FPA exports and analytic profiles through Inscription.</summary>
public sealed class InscriptionWriter : IInscriptionWriter
{
    public const int Level = 1;
    private const string CommentMarker = "// ";

    private readonly IPelreniaTextServices textServices;
    private readonly IPools pools;

    public InscriptionWriter(IPelreniaTextServices textServices, IPools pools)
    {
        this.textServices = textServices ?? throw new ArgumentNullException(nameof(textServices));
        this.pools = pools ?? throw new ArgumentNullException(nameof(pools));
    }

    /// <summary>Converts a parsed FPA while retaining objects and comments.</summary>
    public List<ObjectFields> BuildObjects(FpaExport export)
    {
        ArgumentNullException.ThrowIfNull(export);
        var objects = new List<ObjectFields>(export.Entries.Count);
        foreach (FpaExportEntry entry in export.Entries)
        {
            int line = objects.Count + 1;
            if (entry.IsComment)
            {
                objects.Add(ObjectFields.CreateTrivia(pools,
                    CommentMarker + entry.Comment, line, 0));
                continue;
            }

            var parameters = new List<(NodeType, string, int)>(entry.Parameters.Count);
            foreach (FpaParameter parameter in entry.Parameters)
                parameters.Add((TypeOf(parameter.Text), parameter.Text, parameters.Count));
            objects.Add(new ObjectFields(pools, entry.ObjectClass, parameters,
                new List<ObjectFields>(), line, 0)
            {
                Comment = entry.Comment.Length > 0 ? CommentMarker + entry.Comment : null
            });
        }
        return objects;
    }

    /// <summary>Renders a parsed instrument file.</summary>
    public string Write(FpaExport export) => textServices.GetPelreniaText(BuildObjects(export), Level);

    /// <summary>Creates objects from values by appending an analytic function and any optional asymmetry object.</summary>
    public List<ObjectFields> BuildAnalyticObjects(FpaExport instrument, AnalyticProfileValues values)
    {
        ArgumentNullException.ThrowIfNull(values);
        // PsVoigt must have exactly six values. Any correction other than None needs exactly three
        // values, and a null AsymmetryValues array also fails, because null never equals 3.
        if (values.PsVoigt.Length != 6)
            throw new ArgumentException(
                $"The analytic psVoigt has {6} parameters.", nameof(values));
        if (values.Asymmetry != AsymmetryCorrection.None &&
            values.AsymmetryValues?.Length != 3)
            throw new ArgumentException(
                $"The {values.Asymmetry} correction has {3} parameters.", nameof(values));

        List<ObjectFields> objects = BuildObjects(instrument);
        // This list goes to psVoigt while still empty and is only filled afterwards, in the Split
        // case.
        var children = new List<ObjectFields>();
        ObjectFields psVoigt = Numbers("psVoigt", values.PsVoigt, children, objects.Count + 1);
        objects.Add(psVoigt);

        switch (values.Asymmetry)
        {
            case AsymmetryCorrection.Split:
                children.Add(Numbers("Split", values.AsymmetryValues!,
                    new List<ObjectFields>(), objects.Count + 1));
                break;
            case AsymmetryCorrection.Circle:
                objects.Add(Numbers("Circle", values.AsymmetryValues!,
                    new List<ObjectFields>(), objects.Count + 1));
                break;
        }
        return objects;
    }

    /// <summary>Renders the analytic function and optional correction.</summary>
    public string WriteAnalytic(FpaExport instrument, AnalyticProfileValues values) =>
        textServices.GetPelreniaText(BuildAnalyticObjects(instrument, values), Level);

    private ObjectFields Numbers(string objectClass, double[] values,
        List<ObjectFields> children, int line)
    {
        var parameters = new List<(NodeType, string, int)>(values.Length);
        foreach (double value in values)
            parameters.Add((NodeType.Number, Number(value), parameters.Count));
        return new ObjectFields(pools, objectClass, parameters, children, line, 0);
    }

    /// <summary>
    /// Uses seven significant digits with a '.' separator, so 0.1234567891 becomes "0.1234568"
    /// under any culture.
    /// </summary>
    internal static string Number(double value) => value.ToString("G7", CultureInfo.InvariantCulture);

    /// <summary>
    /// Null or empty text counts as a number, a leading quote marks a string, a leading '(' marks a
    /// tuple, and anything else is treated as a number.
    /// </summary>
    private static NodeType TypeOf(string text) => text switch
    {
        null or "" => NodeType.Number,
        _ when text[0] == '"' => NodeType.String,
        _ when text[0] == '(' => NodeType.Tuple,
        _ => NodeType.Number,
    };
}

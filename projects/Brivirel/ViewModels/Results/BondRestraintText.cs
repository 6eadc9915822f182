using System.Text;
using Brivirel.Models.Results;

namespace Brivirel.ViewModels.Results;

/// <summary>
/// Builds, from the selected rows of the customized table in Results, the text the user pastes into the input model.
/// Bond distances become DistanceFromCell definitions and their confidence restraints; angles become AngleFromCell
/// and Angle. Free of WPF and kept out of the view model so it can be unit-tested directly.
/// </summary>
internal static class BondRestraintText
{
  /// <summary>
  /// Buttons shown under the note that atoms have no label, in that order, so the caller can tell which one the user chose.
  /// </summary>
  internal static readonly string[] UnlabeledAtomsButtons=["Copy anyway","Cancel"];

  /// <summary>
  /// A ready-to-paste snippet: the value definitions, then the matching restraints, each labelled with its definition's name.
  /// </summary>
  public static string Build(IEnumerable<BondDistanceResultsToShow> distances,IEnumerable<BondAngleResultsToShow> angles)
  {
    (string values,string restraints)=BuildParts(distances,angles);
    // With no distances and no angles there are no restraints either, so nothing is returned
    // rather than bare paste headings.
    if(values.Length==0)
    {
      return string.Empty;
    }

    // The cell shapes come first, since the restraints below refer to the distances and angles defined on them.
    StringBuilder builder=new StringBuilder().AppendLine("// Paste inside the Cell paragraph of the phase:").Append(values)
        .AppendLine("// Paste inside the Calculation paragraph (at the root of the model, add one if there is none):");
    // AppendLine writes the platform's newline, so the restraints are split on that to indent each line.
    foreach(string line in restraints.Split(Environment.NewLine,StringSplitOptions.RemoveEmptyEntries))
    {
      builder.Append('\t').AppendLine(line);
    }
    return builder.ToString();
  }

  /// <summary>
  /// The same text as two pieces, the cell shapes and the restraints, so a caller can place each in its own paragraph
  /// of an existing model.
  /// </summary>
  public static (string Values,string Restraints) BuildParts(IEnumerable<BondDistanceResultsToShow> distances,IEnumerable<BondAngleResultsToShow> angles)
  {
    StringBuilder values=new StringBuilder();
    StringBuilder restraints=new StringBuilder();
    // A FromCell value keeps its name in the cell object it is defined on, so two definitions of one name would clash.
    // The names are made unique over both kinds, because a distance and an angle can be made of the same atoms,
    // D(A1;A2) and A(A2,A1,A3), and would otherwise take the same name.
    HashSet<string> used=new HashSet<string>(StringComparer.Ordinal);

    foreach(BondDistanceResultsToShow distance in distances)
    {
      // The name comes from the sanitized labels, so for example Zn1 and O(2) give d_Zn1_O_2_, and
      // a second identical pair becomes d_Zn1_O_2__2.
      string name=Unique(used,"d_"+Identifier(distance.Central)+"_"+Identifier(distance.Neighbor));
      values.Append(name).Append(" = DistanceFromCell(").Append(Quoted(distance.Central)).Append(' ').Append(Quoted(distance.Neighbor));
      // The symmetry argument is optional; it is written only when the row records one.
      if(!string.IsNullOrWhiteSpace(distance.Symmetry))
      {
        values.Append(' ').Append(Quoted(distance.Symmetry));
      }
      values.AppendLine(")");
      // Distances get an esd of 0.01 and angles 0.5, each in the units of the quoted value text,
      // which is pasted as shown in the table.
      restraints.Append("Restraint (").Append(name).Append(") ").Append(distance.DistanceText).Append(' ').Append("0.01").Append(' ').AppendLine(Quoted(name));
    }
    foreach(BondAngleResultsToShow angle in angles)
    {
      string name=Unique(used,"a_"+Identifier(angle.Neighbor1)+"_"+Identifier(angle.Central)+"_"+Identifier(angle.Neighbor2));
      values.Append(name).Append(" = AngleFromCell(").Append(Quoted(angle.Neighbor1)).Append(' ').Append(Quoted(angle.Central)).Append(' ').Append(Quoted(angle.Neighbor2));
      // Both symmetries are written as a pair, so if only one is set the other is filled with the
      // identity code.
      if(!string.IsNullOrWhiteSpace(angle.Symmetry1)||!string.IsNullOrWhiteSpace(angle.Symmetry2))
      {
        values.Append(' ').Append(Quoted(OrIdentity(angle.Symmetry1))).Append(' ').Append(Quoted(OrIdentity(angle.Symmetry2)));
      }
      values.AppendLine(")");
      restraints.Append("Restraint (").Append(name).Append(") ").Append(angle.AngleText).Append(' ').Append("0.5").Append(' ').AppendLine(Quoted(name));
    }
    return (values.ToString(),restraints.ToString());
  }

  /// <summary>
  /// Makes an atom label usable as part of the definition name by replacing every character that is not a letter, a
  /// digit or an underscore with an underscore.
  /// </summary>
  private static string Identifier(string label)
  {
    // Changes in length never happen, since each character maps to exactly one character; a null
    // label would throw here.
    StringBuilder characters=new StringBuilder(label.Length);
    foreach(char character in label)
    {
      characters.Append(char.IsLetterOrDigit(character)||character=='_'?character:'_');
    }
    return characters.ToString();
  }

  /// <summary>
  /// Returns name as-is while it is free, otherwise name with the first free _2, _3, ... appended, and reserves it.
  /// </summary>
  private static string Unique(HashSet<string> used,string name)
  {
    if(used.Add(name))
    {
      return name;
    }
    // The loop ends at the first free suffix; the set is finite, so one is always found.
    for(int suffix=2;;suffix++)
    {
      string candidate=name+"_"+suffix.ToString(System.Globalization.CultureInfo.InvariantCulture);
      if(used.Add(candidate))
      {
        return candidate;
      }
    }
  }

  /// <summary>
  /// The question shown before copying atoms that a DistanceFromCell or AngleFromCell call cannot find again because
  /// they have no label. Says what breaks and how to label an atom.
  /// </summary>
  internal static string UnlabeledAtomsWarning(IReadOnlyList<string> atoms)
  {
    return "These atoms have no label: "+string.Join(", ",atoms)+
        ". DistanceFromCell and AngleFromCell find an atom only by its label, so the copied text will give an error when "+
        "interpreted until each of them has one. In the Cell paragraph of the phase, add the label in quotes right after "+
        "the atom symbol (for example: Zn \"Zn1\" x y z occupancy Uiso), or right after the word Site for a Site entry. "+
        "Copy anyway?";
  }

  // An angle without a recorded cell symmetry involves no offset by default.
  private static string OrIdentity(string symmetry)
  {
    return string.IsNullOrWhiteSpace(symmetry)? "1_555":symmetry;
  }

  private static string Quoted(string text)
  {
    return "\""+(text??string.Empty)+"\"";
  }
}

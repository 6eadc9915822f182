using Pelrenia.CIF;

namespace Brivirel.ViewModels.Tools.DiffractionSimulator;

/// <summary>
/// One vector of an Argand diagram: from (StartRe,StartIm) to (EndRe,EndIm) in the same units as PositionContribution.
/// </summary>
public sealed record ArgandSegment(string Label,string Element,double StartRe,double StartIm,double EndRe,double EndIm,uint Argb);

/// <summary>
/// A complete chained Argand diagram: its vectors and the final resultant (Re,Im).
/// </summary>
public sealed record ArgandDiagram(IReadOnlyList<ArgandSegment> Segments,double Re,double Im)
{
    /// <summary>
    /// Length of the resultant.
    /// </summary>
    public double Magnitude => Math.Sqrt(Re*Re+Im*Im);
}

/// <summary>
/// Pure construction of an Argand diagram from the contribution vectors of one position (PositionContribution in
/// Pelrenia). Free of the UI so it can be unit-tested on synthetic vectors.
/// </summary>
public static class ArgandGeometry
{
  /// <summary>
  /// Chains the contributions tip-to-tail from the origin, preserving their order (atom[i] draws before atom[i+1]).
  /// </summary>
  /// <param name="contributions">The vectors, in the atom order of the phase.</param>
  /// <param name="color">Colour of each element, as 0xAARRGGBB.</param>
  public static ArgandDiagram Chain(IReadOnlyList<PositionContribution> contributions,Func<string,uint> color)
  {
    // Both arguments are required; an empty list is allowed and gives a diagram with no segments
    // and a zero resultant.
    ArgumentNullException.ThrowIfNull(contributions);
    ArgumentNullException.ThrowIfNull(color);

    ArgandSegment[] segments=new ArgandSegment[contributions.Count];
    // Each vector starts where the previous one ended, so the last tip is the sum of all
    // contributions. For example, (1,0) then (0,2) gives segments (0,0)-(1,0) and (1,0)-(1,2),
    // with resultant (1,2).
    double tipRe=0,tipIm=0;
    for(int i=0;i<segments.Length;i++)
    {
      PositionContribution contribution=contributions[i];
      double endRe=tipRe+contribution.Re;
      double endIm=tipIm+contribution.Im;
      // The colour is looked up once per segment, so atoms of the same element share a colour.
      segments[i]=new ArgandSegment(contribution.Label,contribution.Element,tipRe,tipIm,endRe,endIm,color(contribution.Element));
      tipRe=endRe;
      tipIm=endIm;
    }
    // The resultant equals the final tip, so it always matches the end of the last segment.
    return new ArgandDiagram(segments,tipRe,tipIm);
  }

  /// <summary>
  /// Chains the contributions tip-to-tail, colouring each vector by its atom index in the phase rather than by its
  /// element.
  /// </summary>
  /// <param name="contributions">The vectors, in the atom order of the phase.</param>
  /// <param name="color">Colour of each atom, as 0xAARRGGBB, by atom index.</param>
  public static ArgandDiagram ChainByIndex(IReadOnlyList<PositionContribution> contributions,Func<int,uint> color)
  {
    ArgumentNullException.ThrowIfNull(contributions);
    ArgumentNullException.ThrowIfNull(color);

    ArgandSegment[] segments=new ArgandSegment[contributions.Count];
    double tipRe=0,tipIm=0;
    for(int i=0;i<segments.Length;i++)
    {
      PositionContribution contribution=contributions[i];
      double endRe=tipRe+contribution.Re;
      double endIm=tipIm+contribution.Im;
      // Colour follows the position i in the list, so the list must keep the phase's atom order
      // for the colours to line up with atoms.
      segments[i]=new ArgandSegment(contribution.Label,contribution.Element,tipRe,tipIm,endRe,endIm,color(i));
      tipRe=endRe;
      tipIm=endIm;
    }
    return new ArgandDiagram(segments,tipRe,tipIm);
  }
}

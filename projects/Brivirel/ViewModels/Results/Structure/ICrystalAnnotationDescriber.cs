namespace Brivirel.ViewModels.Results.Structure;

/// <summary>
/// Writes out an annotation (S009 §4.4; S008 §5.3) — the enable state, the label, the style,
/// the plane, the wide measure. §4.4 lists what asks are answered before an annotation can
/// be placed: one to one with the measures of §5.3.
/// </summary>
public interface ICrystalAnnotationDescriber
{
    /// <summary>
    /// The index selects one annotation, and the text covers its enable state, label, style, plane
    /// and measure.
    /// </summary>
    string DescribeAnnotation(int annotationIndex);
}

namespace Viewer3D;

/// <summary>
/// The <see cref="AxesFrameLayout"/> projected to screen space: contiguous line
/// arrays for the direct line pipeline and screen positions for backend text/HUD.
/// </summary>
public sealed record PreparedAxesFrame(
    AxesFrameLayout Layout,
    IReadOnlyList<AxesFrameLine> Back,
    IReadOnlyList<AxesFrameLine> Front,
    IReadOnlyList<AxesFrameText> Texts,
    string Title)
{
    /// <summary>
    /// Projects <paramref name="layout"/> through <paramref name="projector"/>.
    /// Labels, and segments with an endpoint behind the perspective near limit,
    /// are dropped.
    /// </summary>
    public static PreparedAxesFrame Project(AxesFrameLayout layout, in Projector projector)
    {
        ArgumentNullException.ThrowIfNull(layout);
        List<AxesFrameLine> back = new(layout.Back.Count);
        List<AxesFrameLine> front = new(layout.Front.Count);
        List<AxesFrameText> texts = new(layout.Labels.Count);

        // Back and front lists are projected independently and keep their input order; a segment
        // is dropped whole rather than clipped at the near limit.
        foreach (AxesFrameSegment line in layout.Back)
            if (TryLine(projector, line, out AxesFrameLine projected)) back.Add(projected);
        foreach (AxesFrameSegment line in layout.Front)
            if (TryLine(projector, line, out AxesFrameLine projected)) front.Add(projected);
        foreach (AxesFrameLabel label in layout.Labels)
            if (projector.Project(label.Position, out float x, out float y, out _))
                texts.Add(new AxesFrameText(new(x, y), label.Text, label.Axis, label.IsTitle));

        return new(layout, back, front, texts, layout.Title);
    }

    private static bool TryLine(in Projector projector, in AxesFrameSegment s, out AxesFrameLine line)
    {
        line = default;
        // Both endpoints must project; one failure leaves the output unset and the segment is
        // skipped.
        if (!projector.Project(s.Start, out float ax, out float ay, out _) ||
            !projector.Project(s.End, out float bx, out float by, out _))
            return false;
        line = new(new(ax, ay), new(bx, by), s.Kind, s.Axis);
        return true;
    }
}

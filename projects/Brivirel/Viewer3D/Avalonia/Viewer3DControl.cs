using System;
using System.Collections.Generic;
using System.Numerics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using SkiaSharp;
using Viewer3D;

namespace Viewer3D.Avalonia;

/// <summary>Renders the frames of a scene or a scene sequence for export, using the camera and paint settings
/// captured when the renderer was created.</summary>
public sealed class SceneFrameRenderer
{
    /// <summary>
    /// Null means a single scene export; then FrameCount is one and only frame zero passes the
    /// check in Render.
    /// </summary>
    private readonly SceneSequence? sequence;
    private readonly Scene scene;
    private readonly Camera camera;
    private readonly PaintOptions options;
    private readonly bool labels;
    private readonly AxesFrameOptions axesFrame;

    /// <summary>
    /// Width, Height and Scale are stored as given; nothing here checks them for zero or negative
    /// values.
    /// </summary>
    internal SceneFrameRenderer(SceneSequence? sequence, Scene scene, Camera camera,
        PaintOptions options, bool labels, AxesFrameOptions axesFrame,
        int width, int height, double scale)
    {
        this.sequence = sequence;
        this.scene = scene;
        this.camera = camera;
        this.options = options;
        this.labels = labels;
        this.axesFrame = axesFrame;
        Width = width;
        Height = height;
        Scale = scale;
    }

    /// <summary>Number of frames available to render. One when there is no sequence.</summary>
    public int FrameCount => sequence?.Frames.Count ?? 1;

    /// <summary>Rendered frame width in pixels.</summary>
    public int Width { get; }

    /// <summary>Rendered frame height in pixels.</summary>
    public int Height { get; }

    /// <summary>Device scale used by this particular export renderer.</summary>
    public double Scale { get; }

    /// <summary>Renders one frame. A sequence uses the fixed camera and settings captured when the renderer was created.
    /// Asking for a frame outside <see cref="FrameCount"/> raises <see cref="ArgumentOutOfRangeException"/>.</summary>
    public byte[] Render(int frame)
    {
        // The uint cast folds a negative index into a huge value, so one comparison rejects both
        // below zero and at or past FrameCount.
        if ((uint)frame >= FrameCount)
            throw new ArgumentOutOfRangeException(nameof(frame));
        // The camera is cloned for every frame so that whatever Paint does to it cannot carry into
        // the next frame; each frame starts from the camera captured at creation.
        return Viewer3DControl.Paint(sequence is null ? scene : sequence.Frames[frame], camera.Clone(),
            options, labels, axesFrame, Width, Height, Scale);
    }
}

/// <summary>Colors, axes, the orientation indicator, labels and selection, captured for one export.</summary>
internal sealed record PaintOptions(SKColor Background, SKColor Label, SKColor[] AxisColors,
    IReadOnlyList<AxisDirection> Axes, Quaternion Orientation, bool ShowAxisIndicator,
    bool ShowLabels, IReadOnlySet<int> Selected, SKColor Selection, float? OutlineWidth);

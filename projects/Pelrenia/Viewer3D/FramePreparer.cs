using System.Collections.Generic;
using System.Numerics;

namespace Viewer3D;

/// <summary>
/// Tessellates a scene into a renderer-independent <see cref="DrawList"/> for one view and screen
/// size: triangle lighting and depth, screen projection, and the axes frame when one is set.
/// </summary>
/// <remarks>
/// Reuse one instance across frames: the per-preparation scratch is kept, so once warm a
/// preparation allocates little beyond what the returned list itself needs — and that too once
/// the list is reused via <see cref="Prepare(Scene, Camera, float, float, DrawList)"/>.
///
/// The depth key uses centroid depth with no BSP: overlapping geometry resolves by that key, so
/// coplanar or interpenetrating surfaces can flicker, and translucent surfaces blend in that
/// order rather than consistently back to front.
/// </remarks>
public sealed class FramePreparer
{
    /// <summary>
    /// Ambient term of the default shading: a face seen edge-on keeps this share of its color,
    /// a face turned straight at the viewer keeps all of it.
    /// </summary>
    public const float Ambient = 0.35f;

    /// <summary>
    /// Ambient of the <see cref="MeshLighting.KeyLight"/> shading model.
    /// </summary>
    public const float KeyLightAmbient = 0.5f;

    /// <summary>
    /// Key-light strength of the <see cref="MeshLighting.KeyLight"/> shading model: a directional
    /// key light from the upper left, with a Phong highlight of exponent <see cref="Shininess"/>,
    /// and a weaker fill light from the opposite side.
    /// </summary>
    public const float KeyLightStrength = 0.4f;

    /// <summary>
    /// Fill-light strength of the <see cref="MeshLighting.KeyLight"/> shading model; see
    /// <see cref="KeyLightStrength"/>.
    /// </summary>
    public const float FillLightStrength = 0.15f;

    /// <summary>
    /// Strength of the key light's specular term — a white highlight, not the diffuse lighting's
    /// colored blend.
    /// </summary>
    public const float Highlight = 0.3f;

    /// <summary>Sharpness of the key light's specular hot spot (Phong exponent).</summary>
    private const float Shininess = 24f;

    /// <summary>
    /// Piece count of a line when no sphere or ellipsoid in the scene can hide part of it.
    /// </summary>
    private const int LinePieces = 16;

    /// <summary>Most pieces a line is cut into when spheres or ellipsoids can hide parts of it.</summary>
    private const int MaxLinePieces = 256;

    /// <summary>
    /// Most pieces one mesh edge is cut into.
    /// </summary>
    public const int MaxEdgePieces = 8;

    /// <summary>
    /// Shade of the mesh color that its edges take when the mesh sets no edge color.
    /// </summary>
    private const float EdgeShade = 0.55f;

    /// <summary>
    /// Padding added to a projected ellipsoid's outline, so that even a flat one keeps a visible
    /// width on screen.
    /// </summary>
    private const float MinOutline = 0.25f;

    /// <summary>
    /// The axes frame to add to each prepared list, or <see langword="null"/> for none.
    /// </summary>
    public AxesFrameOptions? AxesFrameOptions { get; set; }

    /// <summary>
    /// Whether <see cref="LabelItem"/>s are tessellated and included in the prepared list.
    /// </summary>
    public bool IncludeLabels { get; set; } = true;

    /// <inheritdoc cref="Prepare(Scene, Camera, float, float, DrawList)"/>
    public DrawList Prepare(Scene scene, Camera camera, float width, float height)
    {
        // Allocates a fresh list on every call; frames that repeat should pass a kept list to the
        // overload so its buffers are reused.
        DrawList list = new();
        Prepare(scene, camera, width, height, list);
        return list;
    }

    /// <summary>
    /// Prepares the scene into <paramref name="list"/>, resetting it and reusing its buffers.
    /// </summary>
    /// <exception cref="System.ArgumentNullException">
    /// <paramref name="scene"/>, <paramref name="camera"/> or <paramref name="list"/> is <see langword="null"/>.
    /// </exception>
    public void Prepare(Scene scene, Camera camera, float width, float height, DrawList list)
    {
        ArgumentNullException.ThrowIfNull(scene);
        ArgumentNullException.ThrowIfNull(camera);
        ArgumentNullException.ThrowIfNull(list);

        // Resetting first drops the previous frame's counts, so every Add below appends from zero
        // into buffers that keep their capacity.
        list.Reset(scene, width, height);
        Projector projector = camera.CreateProjector(width, height);

        // A small depth offset, relative to the size of the view.
        float depthBias = 1e-4f * camera.ViewRadius;

        IReadOnlyList<SceneItem> items = scene.Items;
        // The occluder lists are rebuilt before any line is added, because AddSegments reads them
        // while clipping; a sphere later in the scene still hides a line earlier in it.
        spheres.Clear();
        ellipsoids.Clear();
        for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
        {
            // Spheres and valid ellipsoids hide the parts of lines that pass through them.
            if (items[itemIndex] is SphereItem sphere && sphere.Radius > 0f)
            {
                spheres.Add(sphere);
            }
            else if (items[itemIndex] is EllipsoidItem ellipsoid && IsValid(ellipsoid))
            {
                ellipsoids.Add(ellipsoid);
            }
        }

        // Items are added in scene order, and that index is stored with each piece so a renderer
        // can map it back to its item; draw order comes only from the depth sort below.
        for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
        {
            switch (items[itemIndex])
            {
                case MeshItem mesh:
                    AddMesh(list, projector, mesh, itemIndex, depthBias);
                    break;

                case SphereItem sphere:
                    AddSphere(list, projector, sphere, itemIndex);
                    break;

                // Ellipsoids that fail IsValid are skipped here as they were skipped as occluders,
                // so AddEllipsoid can index three nonzero axes without checking.
                case EllipsoidItem ellipsoid when IsValid(ellipsoid):
                    AddEllipsoid(list, projector, ellipsoid, itemIndex);
                    break;

                case RodItem rod:
                    AddRod(list, projector, rod, itemIndex, depthBias);
                    break;

                case LineItem line:
                    AddLine(list, projector, line, itemIndex);
                    break;

                // A label adds no command, so labels never take part in the depth sort.
                case LabelItem label when IncludeLabels:
                    AddLabel(list, projector, label);
                    break;

                default:
                    break;
            }
        }

        // Farthest to nearest: opaque pieces hide what they cover and translucent ones blend
        // over what's behind.
        Array.Sort(list.OrderDepth, list.Order, 0, list.CommandCount);

        // Limits with no usable step or span, or with too many ticks, skip the frame rather
        // than fail the render.
        AxesFrameOptions? options = AxesFrameOptions;
        if (options is not null)
        {
            // Explicit limits win over auto limits; either kind passes through the same step and
            // span check below.
            AxesFrameLimits limits = options.Limits ?? AxesFrame.AutoLimits(scene, options.MaxTicks);
            double autoSpan = limits.Max - limits.Min;
            // The ratio check caps the frame at about 200 steps per axis, so a tiny step against a
            // wide span cannot yield an unbounded tick count.
            if (limits.Step > 0d && autoSpan > 0d && autoSpan / limits.Step <= 200d)
            {
                AxesFrameLayout frame = AxesFrame.Layout(options, limits, AxesFrameView.FromCamera(camera));
                list.AxesFrame = PreparedAxesFrame.Project(frame, projector);
            }
        }
    }

    /// <summary>
    /// Per-vertex scratch for the current mesh: view coordinates, screen coordinates, and whether
    /// the vertex projected. These arrays only grow and are sized to the largest mesh seen so far.
    /// </summary>
    private float[] vx = [];
    private float[] vy = [];
    private float[] vz = [];
    private float[] sx = [];
    private float[] sy = [];
    private bool[] ok = [];

    // Per-preparation scratch, kept in fields so that warm frames reuse it.
    private readonly List<SphereItem> spheres = [];
    private readonly List<EllipsoidItem> ellipsoids = [];

    // The parts of the current line that no sphere or ellipsoid hides, as ranges of its parameter.
    private List<(float From, float To)> spans = [];
    /// <summary>
    /// Kept alongside spans so that CutOut can swap the two lists instead of allocating a new one
    /// on each cut.
    /// </summary>
    private List<(float From, float To)> spansScratch = [];

    // The nearest face depth at each mesh edge, by EdgeKey.
    private readonly Dictionary<long, float> faceDepthAtEdge = [];

    /// <summary>Direction of the <see cref="MeshLighting.KeyLight"/> model's key light, in view space.</summary>
    public static readonly Vector3 KeyLightDirection = Vector3.Normalize(new Vector3(-0.45f, 0.55f, 0.7f));

    /// <summary>Direction of the <see cref="MeshLighting.KeyLight"/> model's fill light, in view space.</summary>
    public static readonly Vector3 FillLightDirection = Vector3.Normalize(new Vector3(0.5f, -0.4f, 0.75f));

    /// <summary>
    /// Blinn half vector between the key light and a viewer looking along +Z in view space; it
    /// stays fixed because both directions are constant.
    /// </summary>
    private static readonly Vector3 HalfVector = Vector3.Normalize(KeyLightDirection + Vector3.UnitZ);

    private void AddMesh(DrawList list, in Projector p, MeshItem mesh, int itemIndex, float bias)
    {
        Vector3[] positions = mesh.Positions;
        int vertexCount = positions.Length;
        // All six arrays are replaced together, so the check on vx covers the rest; their old
        // contents are never read, because each vertex is written before use.
        if (vx.Length < vertexCount)
        {
            vx = new float[vertexCount];
            vy = new float[vertexCount];
            vz = new float[vertexCount];
            sx = new float[vertexCount];
            sy = new float[vertexCount];
            ok = new bool[vertexCount];
        }

        for (int v = 0; v < vertexCount; v++)
        {
            Vector3 view = p.ToView(positions[v]);
            vx[v] = view.X;
            vy[v] = view.Y;
            vz[v] = view.Z;
            ok[v] = p.ProjectView(view, out sx[v], out sy[v], out _);
        }

        int[] indices = mesh.Indices;
        int triangleCount = indices.Length / 3;
        // Capacity is reserved for every triangle up front; culled triangles leave only unused
        // room, because the counts advance only for triangles that are kept.
        list.EnsureTriangles(list.TriangleCount + triangleCount);
        list.EnsureCommands(list.CommandCount + triangleCount);

        Rgba[]? vertexColors = mesh.VertexColors;
        Rgba[]? faceColors = mesh.FaceColors;
        Rgba color = mesh.Color;
        bool keyLight = mesh.Lighting == MeshLighting.KeyLight;

        int triangle = list.TriangleCount;
        int command = list.CommandCount;

        // An edge is drawn over the nearest face that borders it.
        int[]? edges = mesh.Edges;
        // A single index cannot form an edge, so an edge array shorter than two is treated as
        // having no edges.
        bool hasEdges = edges is not null && edges.Length >= 2;
        // Keys are vertex indices local to this mesh, so the map has to be cleared per mesh before
        // another mesh's entries collide with them.
        faceDepthAtEdge.Clear();

        float[] segments = list.TriXY;
        uint[] colors = list.TriColor;
        for (int t = 0; t < triangleCount; t++)
        {
            int a = indices[3 * t];
            int b = indices[3 * t + 1];
            int c = indices[3 * t + 2];
            // A triangle with any corner that fails to project is dropped whole rather than
            // clipped.
            if (!ok[a] || !ok[b] || !ok[c])
            {
                continue;
            }

            // Twice the signed screen area. Screen y points down, so a front face that runs
            // counterclockwise in world space comes out negative here.
            float cross = (sx[b] - sx[a]) * (sy[c] - sy[a]) - (sy[b] - sy[a]) * (sx[c] - sx[a]);

            // Degenerate on screen, or back-facing on a single-sided mesh: skipped. A negative
            // cross is front-facing.
            if (cross == 0f)
            {
                continue;
            }

            if (!mesh.DoubleSided && cross > 0f)
            {
                continue;
            }

            // Flat normal of this triangle in view space.
            float
                e1x = vx[b] - vx[a],
                e1y = vy[b] - vy[a],
                e1z = vz[b] - vz[a],
                e2x = vx[c] - vx[a],
                e2y = vy[c] - vy[a],
                e2z = vz[c] - vz[a],
                nx = e1y * e2z - e1z * e2y,
                ny = e1z * e2x - e1x * e2z,
                nz = e1x * e2y - e1y * e2x,
                len = MathF.Sqrt(nx * nx + ny * ny + nz * nz);
            float
                shade,
                specular = 0f;
            // A zero view-space normal has no direction to light by, so the triangle keeps its
            // full color.
            if (len <= 0f)
            {
                shade = 1f;
            }
            else if (keyLight)
            {
                (shade, specular) = KeyLight(nx, ny, nz, len);
            }
            else
            {
                // Facing is measured by |nz|, so both sides are lit alike. For example, a face
                // turned 60° from the viewer gives 0.35 + 0.65 × 0.5 = 0.675.
                shade = Ambient + (1f - Ambient) * MathF.Abs(nz) / len;
            }

            int c6 = 6 * triangle;
            segments[c6] = sx[a];
            segments[c6 + 1] = sy[a];
            segments[c6 + 2] = sx[b];
            segments[c6 + 3] = sy[b];
            segments[c6 + 4] = sx[c];
            segments[c6 + 5] = sy[c];

            int c3 = 3 * triangle;
            if (vertexColors is not null)
            {
                colors[c3] = Lit(vertexColors[a], shade, specular);
                colors[c3 + 1] = Lit(vertexColors[b], shade, specular);
                colors[c3 + 2] = Lit(vertexColors[c], shade, specular);
            }
            else
            {
                // Face colors are indexed by triangle number t, not by the count of kept
                // triangles, so they stay aligned even when triangles are culled.
                uint lit = Lit(faceColors is not null ? faceColors[t] : color, shade, specular);
                colors[c3] = colors[c3 + 1] = colors[c3 + 2] = lit;
            }

            list.TriItem[triangle] = itemIndex;
            list.TriSource[triangle] = t;
            list.Order[command] = DrawList.Encode(DrawKind.Triangle, triangle);
            // The sort key is the centroid's view depth. Larger values sort later, that is nearer,
            // because the sort is ascending and runs farthest to nearest.
            float depth = (vz[a] + vz[b] + vz[c]) / 3f;
            list.OrderDepth[command] = depth;
            if (hasEdges)
            {
                // Each of the three undirected edges records the nearest face depth seen so far
                // among the triangles bordering it.
                RaiseEdgeDepth(a, b, depth);
                RaiseEdgeDepth(b, c, depth);
                RaiseEdgeDepth(c, a, depth);
            }

            triangle++;
            command++;
        }

        list.TriangleCount = triangle;
        list.CommandCount = command;

        if (!hasEdges)
        {
            return;
        }

        Rgba shadedColor = color.Shade(EdgeShade);
        // The default edge color is forced opaque, even when the mesh color is translucent.
        uint edgeColor = (mesh.EdgeColor ?? new Rgba(shadedColor.R, shadedColor.G, shadedColor.B, 255)).ToArgb();
        for (int i = 0; i + 1 < edges!.Length; i += 2)
        {
            int a = edges[i];
            int b = edges[i + 1];
            // The unsigned compare rejects negative and too-large indices with one test each.
            if ((uint)a >= (uint)vertexCount || (uint)b >= (uint)vertexCount)
            {
                continue;
            }

            // An edge with a kept bordering face sorts at least a bias nearer than that face, so
            // it draws over it. An edge with no kept face keeps its own depth.
            float minDepth = faceDepthAtEdge.TryGetValue(EdgeKey(a, b), out float faceDepth)
                ? faceDepth + bias
                : float.NegativeInfinity;
            AddSegments(list, p, positions[a], positions[b], edgeColor, mesh.EdgeWidth, itemIndex, MaxEdgePieces, minDepth);
        }
    }

    /// <summary>One key per undirected edge: the smaller vertex index in the high half.</summary>
    private static long EdgeKey(int a, int b)
    {
        // The smaller index sits in the high half and the larger in the low half, so (a, b) and
        // (b, a) give one key. The cast to uint keeps the low half from sign-extending.
        return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
    }

    private void RaiseEdgeDepth(int a, int b, float depth)
    {
        long key = EdgeKey(a, b);
        if (!faceDepthAtEdge.TryGetValue(key, out float current) || depth > current)
        {
            faceDepthAtEdge[key] = depth;
        }
    }

    private static (float Shade, float Specular) KeyLight(float nx, float ny, float nz, float len)
    {
        // Either side of a face is lit as the side turned toward the viewer.
        float scale = nz < 0f ? -1f / len : 1f / len;
        Vector3 normal = new(nx * scale, ny * scale, nz * scale);
        float key = MathF.Max(0f, Vector3.Dot(normal, KeyLightDirection));
        float fill = MathF.Max(0f, Vector3.Dot(normal, FillLightDirection));
        // The highlight is dropped wherever the key light does not reach the face, so a face that
        // is unlit cannot still show a hot spot.
        float specular = key > 0f
            ? Highlight * MathF.Pow(MathF.Max(0f, Vector3.Dot(normal, HalfVector)), Shininess)
            : 0f;
        // The shade can go above 1: a face facing both lights fully gets 0.5 + 0.4 + 0.15 = 1.05.
        return (KeyLightAmbient + KeyLightStrength * key + FillLightStrength * fill, specular);
    }

    private static uint Lit(Rgba color, float light, float shine)
    {
        Rgba shaded = color.Shade(light);
        // Blending toward white by the specular weight keeps the shaded alpha, so a translucent
        // face stays translucent at its highlight.
        return (shine > 0f ? Rgba.Lerp(shaded, new Rgba(255, 255, 255, shaded.A), shine) : shaded).ToArgb();
    }

    private static void AddSphere(DrawList list, in Projector p, SphereItem sphere, int itemIndex)
    {
        Vector3 center = p.ToView(sphere.Center);
        if (!p.ProjectView(center, out float x, out float y, out float perspective))
        {
            return;
        }

        int circle = list.CircleCount;
        list.EnsureCircles(circle + 1);
        list.CircleData[3 * circle] = x;
        list.CircleData[3 * circle + 1] = y;
        // The radius is scaled the way the center is, so the circle shrinks with distance under
        // perspective.
        list.CircleData[3 * circle + 2] = sphere.Radius * p.Scale * perspective;
        list.CircleColor[circle] = sphere.Color.ToArgb();
        list.CircleItem[circle] = itemIndex;
        list.CircleCount = circle + 1;
        list.AddCommand(DrawKind.Circle, circle, center.Z);
    }

    private static bool IsValid(EllipsoidItem ellipsoid)
    {
        Vector3[]? axes = ellipsoid.Axes;
        return axes is not null
            && axes.Length == 3
            && axes[0].LengthSquared() > 0f
            && axes[1].LengthSquared() > 0f
            && axes[2].LengthSquared() > 0f;
    }

    private static void AddEllipsoid(DrawList list, in Projector p, EllipsoidItem ellipsoid, int itemIndex)
    {
        Vector3 center = p.ToView(ellipsoid.Center);
        if (!p.ProjectView(center, out float x, out float y, out float perspective))
        {
            return;
        }

        float scale = p.Scale * perspective;
        Vector3[] axes = ellipsoid.Axes;
        // The axes are taken as view-space differences from the center, so any offset in ToView
        // cancels out and only rotation and scale remain.
        Vector3 axis0 = p.ToView(ellipsoid.Center + axes[0]) - center;
        Vector3 axis1 = p.ToView(ellipsoid.Center + axes[1]) - center;
        Vector3 axis2 = p.ToView(ellipsoid.Center + axes[2]) - center;
        (float xx, float xy, float yy) = EllipseProjection.OutlineShape(axis0, axis1, axis2);
        (float m00, float m01, float m11) = EllipseProjection.SquareRoot(
            xx * scale * scale + MinOutline,
            -xy * scale * scale,
            yy * scale * scale + MinOutline);

        int ellipse = list.EllipseCount;
        list.EnsureEllipses(ellipse + 1);

        // Per ellipse: center, outline matrix, then three principal arcs of five values each.
        int offset = 21 * ellipse;
        float[] data = list.EllipseData;
        data[offset] = x;
        data[offset + 1] = y;
        data[offset + 2] = m00;
        data[offset + 3] = m01;
        data[offset + 4] = m01;
        data[offset + 5] = m11;
        WriteArc(data, offset + 6, axis0, axis1, scale);
        WriteArc(data, offset + 11, axis0, axis2, scale);
        WriteArc(data, offset + 16, axis1, axis2, scale);
        list.EllipseColor[ellipse] = ellipsoid.Color.ToArgb();
        list.EllipseItem[ellipse] = itemIndex;
        list.EllipseArcs[ellipse] = ellipsoid.PrincipalEllipses;
        list.EllipseCount = ellipse + 1;
        list.AddCommand(DrawKind.Ellipse, ellipse, center.Z);
    }

    private static void WriteArc(float[] data, int offset, Vector3 u, Vector3 v, float scale)
    {
        data[offset] = u.X * scale;
        // Y is negated because screen y grows downward while view y grows upward.
        data[offset + 1] = -u.Y * scale;
        data[offset + 2] = v.X * scale;
        data[offset + 3] = -v.Y * scale;
        data[offset + 4] = EllipseProjection.VisibleHalfStart(u, v);
    }

    private static void AddRod(DrawList list, in Projector p, RodItem rod, int itemIndex, float bias)
    {
        Vector3 axis = rod.End - rod.Start;
        float length = axis.Length();
        // A rod whose trims meet or overlap has nothing left to draw. The zero check also guards
        // the division that follows.
        if (length <= rod.StartTrim + rod.EndTrim || length == 0f)
        {
            return;
        }

        axis /= length;
        Vector3 start = rod.Start + axis * rod.StartTrim;
        Vector3 end = rod.End - axis * rod.EndTrim;

        // The two colors meet at the untrimmed middle, held within the trimmed rod.
        Vector3 middle = (rod.Start + rod.End) / 2f;
        // The signed distance of the middle along the trimmed rod clamps it to the rod's ends when
        // the trims are uneven.
        float along = Vector3.Dot(middle - start, axis);
        if (along < 0f)
        {
            middle = start;
        }
        else if (along > Vector3.Distance(start, end))
        {
            middle = end;
        }

        Vector3 viewStart = p.ToView(start);
        Vector3 viewEnd = p.ToView(end);
        Vector3 viewMiddle = p.ToView(middle);
        if (!p.ProjectView(viewStart, out float x1, out float y1, out float startPerspective)
            || !p.ProjectView(viewEnd, out float x2, out float y2, out float endPerspective)
            || !p.ProjectView(viewMiddle, out float xm, out float ym, out _))
        {
            return;
        }

        // The diameter scaled by the mean perspective of the two ends, so the width stays constant
        // along the rod.
        float width = 2f * rod.Radius * p.Scale * (startPerspective + endPerspective) / 2f;
        // Rod halves sort a bias nearer than their end depth, so at a ball they join they draw
        // over the ball's circle.
        AddSegment(list, x1, y1, xm, ym, width, rod.StartColor.ToArgb(), itemIndex, true, viewStart.Z + bias);
        AddSegment(list, xm, ym, x2, y2, width, rod.EndColor.ToArgb(), itemIndex, true, viewEnd.Z + bias);
    }

    private void AddLine(DrawList list, in Projector p, LineItem line, int itemIndex)
    {
        AddSegments(list, p, line.Start, line.End, line.Color.ToArgb(), line.Width, itemIndex, MaxLinePieces,
            float.NegativeInfinity, MathF.Max(line.Dash, 0f));
    }

    /// <summary>
    /// Adds the line from <paramref name="start"/> to <paramref name="end"/> as screen segments,
    /// leaving out what lies inside a sphere or ellipsoid and cutting the rest into pieces short
    /// enough to sort against them.
    /// </summary>
    private void AddSegments(DrawList list, in Projector p, Vector3 start, Vector3 end, uint color, float width, int itemIndex,
        int maxPieces, float minDepth = float.NegativeInfinity, float dash = 0f)
    {
        Vector3 direction = end - start;
        float lengthSquared = direction.LengthSquared();
        if (lengthSquared == 0f)
        {
            return;
        }

        float length = MathF.Sqrt(lengthSquared);

        // Dashes are measured on screen from the line's start.
        float dashX = 0f;
        float dashY = 0f;
        // When the start does not project, dashing is turned off and the line is drawn solid
        // rather than dashed from an unknown origin.
        bool dashed = dash > 0f && p.ProjectView(p.ToView(start), out dashX, out dashY, out _);

        spans.Clear();
        spans.Add((0f, 1f));
        float smallest = float.MaxValue;
        foreach (SphereItem sphere in spheres)
        {
            smallest = MathF.Min(smallest, sphere.Radius);
            Vector3 offset = start - sphere.Center;
            // The terms solve |start + t·direction − center|² = r² in t as t² + 2·half·t +
            // constant = 0, so t runs 0 to 1 along the line.
            float half = Vector3.Dot(offset, direction) / lengthSquared;
            float constant = (offset.LengthSquared() - sphere.Radius * sphere.Radius) / lengthSquared;
            float discriminant = half * half - constant;
            // A line that misses the sphere or just touches it leaves the spans unchanged.
            if (discriminant <= 0f)
            {
                continue;
            }

            float root = MathF.Sqrt(discriminant);
            float enter = -half - root;
            float leave = -half + root;
            // The hit lies wholly outside the line's range: it is behind the start or beyond the
            // end.
            if (leave <= 0f || enter >= 1f)
            {
                continue;
            }

            CutOut(enter, leave);
            if (spans.Count == 0)
            {
                // Once every part of the line lies inside a sphere, nothing is left to draw.
                return;
            }
        }

        foreach (EllipsoidItem ellipsoid in ellipsoids)
        {
            Vector3[] axes = ellipsoid.Axes;
            smallest = MathF.Min(smallest, MathF.Sqrt(MathF.Min(axes[0].LengthSquared(),
                MathF.Min(axes[1].LengthSquared(), axes[2].LengthSquared()))));
            if (EllipseProjection.LineCrossing(axes, ellipsoid.Center, start, direction, out float enter, out float leave)
                && !(leave <= 0f)
                && !(enter >= 1f))
            {
                CutOut(enter, leave);
                if (spans.Count == 0)
                {
                    return;
                }
            }
        }

        // Pieces no longer than the smallest occluder let each piece sort against a ball on its
        // own. For example, a line of length 10 past balls of radius 0.5 is cut into 20 pieces.
        int pieces = spheres.Count + ellipsoids.Count > 0 ? (int)MathF.Ceiling(length / smallest) : LinePieces;
        pieces = Math.Clamp(pieces, 1, maxPieces);
        foreach ((float from, float to) in spans)
        {
            // Each span gets a share of the pieces in proportion to its length, and always at
            // least one piece.
            int count = Math.Max(1, (int)MathF.Ceiling(pieces * (to - from)));
            for (int i = 0; i < count; i++)
            {
                float t0 = from + (to - from) * i / count;
                float t1 = from + (to - from) * (i + 1) / count;
                Vector3 view0 = p.ToView(start + direction * t0);
                Vector3 view1 = p.ToView(start + direction * t1);
                if (!p.ProjectView(view0, out float x1, out float y1, out _)
                    || !p.ProjectView(view1, out float x2, out float y2, out _))
                {
                    // A piece with an end that fails to project is dropped on its own, so the rest
                    // of the line still draws.
                    continue;
                }

                float dx = x2 - x1;
                float dy = y2 - y1;
                float screenLength = MathF.Sqrt(dx * dx + dy * dy);
                if (screenLength > 0f)
                {
                    // Inner joins overlap by half a pixel on each side so the pieces leave no gaps.
                    float ex = 0.5f * dx / screenLength;
                    float ey = 0.5f * dy / screenLength;
                    if (i > 0)
                    {
                        x1 -= ex;
                        y1 -= ey;
                    }

                    if (i < count - 1)
                    {
                        x2 += ex;
                        y2 += ey;
                    }
                }

                float dashOffset = dashed
                    ? MathF.Sqrt((x1 - dashX) * (x1 - dashX) + (y1 - dashY) * (y1 - dashY))
                    : 0f;
                AddSegment(list, x1, y1, x2, y2, width, color, itemIndex, false,
                    MathF.Max((view0.Z + view1.Z) / 2f, minDepth), dash, dashOffset);
            }
        }
    }

    /// <summary>Removes the parameter range from <paramref name="t0"/> to <paramref name="t1"/> from the current spans.</summary>
    private void CutOut(float t0, float t1)
    {
        spansScratch.Clear();
        foreach ((float from, float to) in spans)
        {
            // Spans that do not overlap the cut pass through unchanged; a span that does is split
            // into whatever lies outside the cut on either side.
            if (t1 <= from || t0 >= to)
            {
                spansScratch.Add((from, to));
                continue;
            }

            if (t0 > from)
            {
                spansScratch.Add((from, t0));
            }

            if (t1 < to)
            {
                spansScratch.Add((t1, to));
            }
        }

        (spans, spansScratch) = (spansScratch, spans);
    }

    private static void AddSegment(DrawList list, float x1, float y1, float x2, float y2, float width, uint color, int item,
        bool rod, float depth, float dash = 0f, float dashOffset = 0f)
    {
        int segment = list.SegmentCount;
        list.EnsureSegments(segment + 1);
        int offset = 5 * segment;
        list.SegData[offset] = x1;
        list.SegData[offset + 1] = y1;
        list.SegData[offset + 2] = x2;
        list.SegData[offset + 3] = y2;
        list.SegData[offset + 4] = width;
        list.SegColor[segment] = color;
        list.SegItem[segment] = item;
        list.SegRound[segment] = rod;
        list.SegDash[segment] = dash;
        list.SegDashOffset[segment] = dashOffset;
        list.SegmentCount = segment + 1;
        list.AddCommand(DrawKind.Segment, segment, depth);
    }

    private static void AddLabel(DrawList list, in Projector p, LabelItem label)
    {
        if (!p.Project(label.Position, out float x, out float y, out _))
        {
            return;
        }

        int index = list.LabelCount;
        list.EnsureLabels(index + 1);
        list.LabelData[3 * index] = x + label.Offset.X;
        list.LabelData[3 * index + 1] = y + label.Offset.Y;
        list.LabelData[3 * index + 2] = label.Size;
        list.LabelText[index] = label.Text;
        list.LabelHasColor[index] = label.Color.HasValue;
        list.LabelColor[index] = label.Color is Rgba labelColor ? labelColor.ToArgb() : 0u;
        list.LabelCount = index + 1;
    }
}

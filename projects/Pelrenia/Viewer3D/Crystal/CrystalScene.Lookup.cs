using System;
using System.Collections.Generic;

namespace Viewer3D.Crystal;

/// <summary>
/// 결정학 씬 산출물 = Core Scene + 역조회표 + 누적 박스축 + 메타.
/// 렌더러/피커는 어댑터의 Scene만 소비하며, hit 결과로 item.Id를 주면
/// 이 객체의 Lookup으로 의미를 얻는다.
/// </summary>
public sealed class CrystalScene
{
    /// <summary>
    /// Kept private so callers resolve ids only through Lookup; the dictionary is stored as given,
    /// not copied.
    /// </summary>
    private readonly IReadOnlyDictionary<int, CrystalItemInfo> lookup;

    /// <summary>
    /// Internal so only this assembly can pair a Scene with the id table built for it;
    /// polyhedronCount defaults to 0 for scenes without polyhedra.
    /// </summary>
    internal CrystalScene(
        Scene scene,
        CrystalCell cell,
        IReadOnlyList<AxisDirection> axes,
        double sphereScale,
        IReadOnlyList<ElementLegendEntry> legend,
        int atomCount,
        string warning,
        IReadOnlyDictionary<int, CrystalItemInfo> lookup,
        int polyhedronCount = 0)
    {
        Scene = scene;
        Cell = cell;
        Axes = axes;
        SphereScale = sphereScale;
        Legend = legend;
        AtomCount = atomCount;
        PolyhedronCount = polyhedronCount;
        Warning = warning;
        this.lookup = lookup;
    }

    /// <summary>Core 씬 — 뷰포트에 올리거나 PickRay에 넘긴다(1급 산출물).</summary>
    public Scene Scene { get; }

    /// <summary>단위포 geometry.</summary>
    public CrystalCell Cell { get; }

    /// <summary>선택 행의 누적 축벡터.</summary>
    public IReadOnlyList<AxisDirection> Axes { get; }

    /// <summary>적용한 구 배율.</summary>
    public double SphereScale { get; }

    /// <summary>사용 원소의 표시 이름/색상 — 원소 표시 범례용.</summary>
    public IReadOnlyList<ElementLegendEntry> Legend { get; }

    /// <summary>색상 범례 항목. 기본값은 빈 목록.</summary>
    public IReadOnlyList<ColorLegendEntry> ColorLegend { get; init; } = Array.Empty<ColorLegendEntry>();

    /// <summary>표시된 atom 수.</summary>
    public int AtomCount { get; }

    /// <summary>Number of polyhedron items.</summary>
    public int PolyhedronCount { get; }

    /// <summary>계산 결과 경고.</summary>
    public string Warning { get; }

    /// <summary>씬에서 제외한 atom 수.</summary>
    public int HiddenAtomCount { get; init; }

    /// <summary>
    /// Core 아이템 Id → 의미의 역조회. 없는 Id는 null.
    /// </summary>
    public CrystalItemInfo? Lookup(int itemId)
    {
        // An id missing from the table yields null rather than throwing, so pick hits with no
        // recorded meaning must be null-checked.
        return lookup.TryGetValue(itemId, out var info) ? info : null;
    }
}

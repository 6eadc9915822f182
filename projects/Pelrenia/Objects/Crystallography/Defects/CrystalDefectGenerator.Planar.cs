using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Objects.Crystallography.Defects;

public sealed partial class CrystalDefectGenerator
{
    /// <summary>
    /// The close-packed (densest) layers of a block, numbered along y from the layer through the
    /// origin, and their stacking letters: A where a layer lies over the layer at the origin, B
    /// shifted by the stacking vector S, C by 2S.
    /// </summary>
    private sealed class Stacking
    {
        private readonly List<DefectVector> layer0;
        private readonly double nearest;
        public double Spacing { get; }
        public DefectVector S { get; }

        public Stacking(DefectScene scene)
        {
            nearest = scene.Nearest;
            Spacing = scene.Lattice.PlaneSpacing(scene.Frame[1]);
            layer0 = scene.Atoms.Where(a => LayerOf(a.Reference) == 0).Select(a => InPlane(a.Reference)).ToList();
            // S: the in-plane part of the shortest bond from the layer at the origin to the layer above.
            S = scene.ToLocalAll(scene.Lattice.NeighbourVectors(0)).Where(v => System.Math.Abs(v.Y - Spacing) < 1e-6)
                .Select(InPlane).DefaultIfEmpty(DefectVector.Zero).MinBy(p => p.Length);
        }

        public int LayerOf(DefectVector p) => (int)System.Math.Round(p.Y / Spacing);

        private static DefectVector InPlane(DefectVector p) => new(p.X, 0, p.Z);

        /// <summary>The letter (0 for A, 1 for B, 2 for C) of a position, or -1 off the stacking sites.</summary>
        public int Letter(DefectVector p)
        {
            DefectVector q = InPlane(p);
            for (int k = 0; k < 3; k++)
                if (layer0.Any(o => (q - k * S - o).Length < 0.1 * nearest))
                    return k;
            return -1;
        }

        /// <summary>The stacking letters of the layers the atoms end up in, bottom to top.</summary>
        public List<string> Sequence(IEnumerable<DefectScene.Work> atoms) =>
            Letters(atoms).Select(l => l.Letter is >= 0 and var k ? ((char)('A' + k)).ToString() : "?").ToList();

        /// <summary>The layers the atoms end up in, bottom to top, with each layer's letter.</summary>
        public List<(int Layer, int Letter, List<DefectScene.Work> Atoms)> Letters(IEnumerable<DefectScene.Work> atoms) =>
            atoms.GroupBy(a => LayerOf(a.Position)).OrderBy(g => g.Key)
                .Select(g => (g.Key, Letter(g.MinBy(a => InPlane(a.Position).Length)!.Position), g.ToList())).ToList();

        /// <summary>The shortest in-plane vector equivalent to <paramref name="v"/> by a translation of the layer.</summary>
        public DefectVector Reduce(DefectVector v) => v - layer0.MinBy(o => (InPlane(v) - o).Length);
    }

    /// <summary>Builds a twin boundary, a stacking fault or an antiphase boundary on the densest plane.</summary>
    private static DefectBlock Planar(DefectLattice lattice, DefectRequest request)
    {
        DefectVector n = lattice.DensestPlaneNormal();
        DefectVector x = lattice.InPlaneTranslation(n).Normalized();
        var scene = new DefectScene(lattice, [x, n, x.Cross(n)], CellsOf(request), request.Poisson) { Displaced = false };
        var stacking = new Stacking(scene);
        double d = stacking.Spacing;
        var layer = scene.Atoms.ToDictionary(a => a, a => stacking.LayerOf(a.Reference));
        scene.Core = new DefectVector(0, request.Kind == DefectKind.TwinBoundary ? 0 : d / 2, 0);
        switch (request.Kind)
        {
            case DefectKind.TwinBoundary:
                // Each layer m above the mirror plane is shifted by m S: ABCABC turns into CBACBA.
                foreach (var a in scene.Atoms.Where(a => layer[a] > 0))
                    a.Plastic = stacking.Reduce(layer[a] * stacking.S);
                scene.NotePlane(0, "twin-plane");
                break;
            case DefectKind.IntrinsicStackingFault:
                foreach (var a in scene.Atoms)
                    (a.Removed, a.Plastic) = (layer[a] == 1, layer[a] >= 2 ? new DefectVector(0, -d, 0) : a.Plastic);
                scene.NotePlane(d / 2, "fault-plane");
                break;
            case DefectKind.ExtrinsicStackingFault:
                foreach (var a in scene.Atoms.Where(a => layer[a] >= 1))
                    a.Plastic = new DefectVector(0, d, 0);
                scene.Atoms.AddRange(scene.Atoms.Where(a => layer[a] == -1).ToList()
                    .Select(a => new DefectScene.Work(a.Element, a.Reference + new DefectVector(0, 2 * d, 0))));
                scene.NotePlane(d, "fault-plane", "Extrinsic stacking fault: one extra close-packed layer");
                break;
            case DefectKind.I1StackingFault:
                foreach (var a in scene.Atoms)
                    (a.Removed, a.Plastic) = (layer[a] == 1, layer[a] >= 2 ? new DefectVector(0, -d, 0) + stacking.S : a.Plastic);
                scene.NotePlane(d / 2, "fault-plane", "I1 stacking fault on the basal plane");
                break;
            case DefectKind.AntiphaseBoundary:
                Antiphase(scene, layer);
                scene.NotePlane(d / 2, "antiphase-plane");
                break;
        }

        if (request.Kind == DefectKind.AntiphaseBoundary)
        {
            scene.Members.Add((request.Kind, scene.Core, scene.Wrong.SelectMany(w => new[] { w.Item1, w.Item2 }).Distinct().ToList()));
            return scene.Finish();
        }

        // The letters of the layers as they end up, and each atom's class by them.
        var byLayer = stacking.Letters(scene.Present);
        var letters = byLayer.ToDictionary(g => g.Layer, g => g.Letter);
        // Three letters (ABC) where the perfect crystal has an atom two layers up at 2S, two (AB) otherwise.
        int period = lattice.ElementAt(scene.ToCartesian(2 * stacking.S + new DefectVector(0, 2 * d, 0))) is null ? 2 : 3;
        scene.Layers = stacking.Sequence(scene.Present);
        var faulted = new List<DefectScene.Work>();
        foreach (var group in byLayer)
        {
            bool inside = letters.TryGetValue(group.Layer - 1, out int below) & letters.TryGetValue(group.Layer + 1, out int above);
            bool odd = inside && (period == 3 ? below == above : below != above);
            foreach (var a in group.Atoms)
            {
                a.Class = odd ? (period == 3 ? DefectAtomClass.FaultedLayer : DefectAtomClass.FcChannelSite)
                    : request.Kind == DefectKind.TwinBoundary ? (group.Layer < 0 ? DefectAtomClass.GrainBoundary : DefectAtomClass.GrainBoundary2)
                    : group.Letter switch { 0 => DefectAtomClass.LayerA, 1 => DefectAtomClass.LayerB, _ => DefectAtomClass.LayerC };
                if (odd)
                    faulted.Add(a);
            }
        }
        scene.Members.Add((request.Kind, scene.Core, faulted));
        return scene.Finish();
    }

    /// <summary>
    /// Above the boundary every site takes the element of the site a fault vector R away: the
    /// shortest vector to an unlike neighbour, in the plane where one is. Bonds across the
    /// boundary between elements that are never neighbours in the ordered crystal are wrong bonds.
    /// </summary>
    private static void Antiphase(DefectScene scene, Dictionary<DefectScene.Work, int> layer)
    {
        var (unlike, pairs) = scene.Lattice.NeighbourSpecies();
        if (unlike.Count == 0)
            throw new InvalidOperationException("An antiphase boundary needs an ordered crystal of two or more elements.");
        DefectVector n = scene.Frame[1];
        DefectVector r = unlike.OrderBy(v => System.Math.Abs(v.Dot(n)) > 1e-6).ThenBy(v => v.Length).First();
        foreach (var a in scene.Atoms.Where(a => layer[a] >= 1))
        {
            a.Element = scene.Lattice.ElementAt(scene.ToCartesian(a.Reference) + r) ?? a.Element;
            a.Class = DefectAtomClass.AntiphaseDomain;
        }
        var atoms = scene.Atoms;
        foreach ((int i, int j) in DefectGrid.Pairs(atoms.Select(a => a.Reference).ToList(), 1.1 * scene.Nearest))
            if ((layer[atoms[i]] >= 1) != (layer[atoms[j]] >= 1) && !pairs.Contains((atoms[i].Element, atoms[j].Element)))
                scene.Wrong.Add((atoms[i], atoms[j]));
        scene.FaultText = scene.Lattice.LatticeText(r);
    }
}

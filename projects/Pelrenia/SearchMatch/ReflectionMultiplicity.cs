namespace Pelrenia.SearchMatch
{
    using System.Collections.Concurrent;
    using Pelrenia.Crystallography;
    using Pelrenia.Objects.Crystallography;
    using static Pelrenia.Crystallography.Symbols;

    /// <summary>
    /// (h k l) reflection multiplicity from the Laue group's list of equivalent
    /// reflections, doubled for the Friedel mates. The lattice and Laue group are
    /// built once per space-group index and cached.
    /// </summary>
    public static class ReflectionMultiplicity
    {
        /// <summary>
        /// A null value is cached as well, so an index that fails to resolve is never rebuilt on
        /// later calls.
        /// </summary>
        private static readonly ConcurrentDictionary<int, (LatticeBase Lattice, Laue Laue)?> Cache = new();

        /// <summary>
        /// Number of equivalent HKL reflections, including Friedel mates (2× orbit size).
        /// Returns null for (0 0 0) or when the Laue point group or lattice cannot be resolved.
        /// </summary>
        public static int? Compute(int spaceGroupIndex, int h, int k, int l)
        {
            // (0 0 0) has no equivalent set, so it is rejected before any lattice work.
            if (h == 0 && k == 0 && l == 0)
            {
                return null;
            }

            // GetOrAdd can run Build more than once under contention, but only one result is
            // stored per index.
            var data = Cache.GetOrAdd(spaceGroupIndex, Build);
            if (data is not { } value)
            {
                return null;
            }

            var (lattice, laue) = value;
            var reflections = lattice.GetListHKL([h, k, l], laue).Item1;
            // The Laue orbit is doubled for the Friedel mates. An orbit of 3 gives a multiplicity
            // of 6. An empty or null orbit gives null, never 0.
            return reflections == null || reflections.Length <= 0 ? null : 2 * reflections.Length;
        }

        private static (LatticeBase Lattice, Laue Laue)? Build(int spaceGroupIndex)
        {
            // An out-of-range index is mapped to null and cached, rather than throwing.
            if (spaceGroupIndex < 0 || spaceGroupIndex >= Symbols.SpaceGroups.Length)
            {
                return null;
            }

            var info = Symbols.SpaceGroups[spaceGroupIndex];
            Laue laue;
            // An ITC number of 0 is treated as unresolved, along with a failed Laue lookup.
            if (info.ITCNumber == 0 || SGMethods.GetLaue(ref info.ITCNumber) is not { } resolved)
            {
                return null;
            }

            laue = resolved;
            var lattice = LatticeBase.LatticeConstruct(info.Lattice, null, 0, SGMethods.AxisChoice(info));
            // A lattice that fails to construct makes the whole entry null, so Compute returns
            // null for every reflection of that group.
            return lattice == null ? null : ((LatticeBase, Laue)?)(lattice, laue);
        }
    }
}

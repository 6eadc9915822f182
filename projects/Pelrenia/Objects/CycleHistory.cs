namespace Pelrenia.Objects;

/// <summary>
/// Helpers around the per-iteration variable/chi-square history used by the
/// optimisation loop.
/// </summary>
public static class CycleHistory
{
    /// <summary>
    /// Removes the entries recorded (as keys) in the goofs key queue from every
    /// saved iteration's variable dictionary, then empties the queue.
    /// </summary>
    public static void RemoveGoof(
        Queue<int> varGoofKey,
        Dictionary<int, (double Chi2, Dictionary<int, double> Variables)> eachCycles)
    {
        // Cycle entries are read as keys 0 to Count-1, so the history must hold exactly those
        // keys; any other layout throws KeyNotFoundException.
        while (varGoofKey.Count > 0)
        {
            int key = varGoofKey.Dequeue();
            for (int i = 0; i < eachCycles.Count; i++)
                eachCycles[i].Variables.Remove(key);
        }
    }

    /// <summary>
    /// Best-cycle search: the lowest chi-square cycle not yet verified; once every
    /// cycle is verified, the first cycle.
    /// </summary>
    public static int SelectBestUnverified(
        int[] cycleKeys,
        List<int> cyclesVerified,
        Dictionary<int, (double Chi2, Dictionary<int, double> Variables)> eachCycles,
        int bestCycle)
    {
        // Strict less-than keeps the earliest key in cycleKeys on equal chi-square.
        double bestForCurrent = double.MaxValue;
        int i = 0;
        for (; i < cycleKeys.Length; i++)
        {
            if (eachCycles[cycleKeys[i]].Chi2 < bestForCurrent && !cyclesVerified.Contains(cycleKeys[i]))
            {
                bestCycle = cycleKeys[i];
                bestForCurrent = eachCycles[cycleKeys[i]].Chi2;
            }
        }
        // Once every key is verified the first key is returned and nothing is added, so repeated
        // calls keep returning cycleKeys[0].
        if (cyclesVerified.Count == cycleKeys.Length)
        {
            i = 0;
            bestCycle = cycleKeys[i];
            bestForCurrent = eachCycles[cycleKeys[i]].Chi2;
        }
        else
        {
            // If no unverified cycle beat double.MaxValue, this records the passed-in bestCycle as
            // verified.
            cyclesVerified.Add(bestCycle);
        }
        return bestCycle;
    }

    /// <summary>
    /// Selects which parameter checkpoint the final iteration should evaluate
    /// against. The best checkpoint that has already been restored stays the
    /// target unless a checkpoint that was not restored has a lower chi-square;
    /// <paramref name="alreadyRestored"/> tells whether the returned checkpoint
    /// has already been restored.
    /// </summary>
    public static int SelectRestoreTarget(
        int[] cycleKeys,
        Dictionary<int, (double Chi2, Dictionary<int, double> Variables)> eachCycles,
        Dictionary<int, double> restoredChi2,
        out bool alreadyRestored)
    {
        int restoredKey = -1;
        double restoredValue = double.PositiveInfinity;
        int verifiedKey = -1;
        double verifiedValue = double.PositiveInfinity;
        foreach (int key in cycleKeys)
        {
            // Restored cycles are ranked by their chi-square after restore, not by the value saved
            // in eachCycles.
            if (restoredChi2.TryGetValue(key, out double chi2))
            {
                if (chi2 < restoredValue)
                {
                    restoredKey = key;
                    restoredValue = chi2;
                }
            }
            else if (eachCycles[key].Chi2 < verifiedValue)
            {
                verifiedKey = key;
                verifiedValue = eachCycles[key].Chi2;
            }
        }
        // An unrestored cycle must be strictly lower to win. Example: restored {3: 10.0};
        // unrestored 5 at 9.5 returns 5 with alreadyRestored false, at 10.0 returns 3 with true.
        if (verifiedKey >= 0 && verifiedValue < restoredValue)
        {
            alreadyRestored = false;
            return verifiedKey;
        }
        // With nothing better found, cycleKeys[0] is the fallback, and the flag reports whether it
        // was restored.
        int returnedKey = restoredKey >= 0 ? restoredKey : cycleKeys[0];
        alreadyRestored = restoredChi2.ContainsKey(returnedKey);
        return returnedKey;
    }

    /// <summary>Lowest chi-square cycle overall.</summary>
    public static int SelectBestOverall(
        Dictionary<int, (double Chi2, Dictionary<int, double> Variables)> eachCycles)
    {
        // Returns 0 for an empty history; ties keep the first entry in enumeration order.
        int best = 0;
        double min = double.MaxValue;
        foreach (var kv in eachCycles)
        {
            if (kv.Value.Chi2 < min)
            {
                min = kv.Value.Chi2;
                best = kv.Key;
            }
        }
        return best;
    }

    /// <summary>Saves (or overwrites) a cycle's chi-square and variables.</summary>
    public static void Save(
        int countCycle,
        double chi2,
        Dictionary<int, double> variables,
        Dictionary<int, (double Chi2, Dictionary<int, double> Variables)> eachCycles,
        ref double bestChi2,
        ref int bestCycle)
    {
        // The variables dictionary is stored as given, so later changes made through the caller's
        // reference also appear in the history.
        if (!eachCycles.TryAdd(countCycle, (chi2, variables)))
            eachCycles[countCycle] = (chi2, variables);

        // Strict less-than leaves the earlier cycle as best on equal chi-square.
        if (chi2 < bestChi2)
        {
            bestChi2 = chi2;
            bestCycle = countCycle;
        }
    }
}

/*
 * Lists the wavelet families and the orders each one permits, and snaps a requested order onto
 * that list. Every lookup goes through GetAllowedOrders, whose arrays are sorted ascending, so the
 * first entry is the minimum and the last is the maximum. Any unlisted family value falls back to
 * the Daubechies list.
 */
using System.Collections.Generic;

namespace Brivirel.Models.DiffractogramProcessing;

/// <summary>Discrete wavelet family used by the adaptive threshold denoiser.</summary>
public enum WaveletDenoiseFamily
{
    Haar,
    Daubechies,
    Symlet,
    Coiflet,
}

public static class WaveletDenoiseOrders
{
    private static readonly int[] HaarOrders = { 1 };
    private static readonly int[] DaubechiesOrders = { 1, 2, 3, 4, 5, 6, 7, 8, 10 };
    private static readonly int[] SymletOrders = { 4, 5, 6, 8 };
    private static readonly int[] CoifletOrders = { 1, 2, 3, 4, 5 };

    public static IReadOnlyList<int> GetAllowedOrders(WaveletDenoiseFamily family) => family switch
    {
        WaveletDenoiseFamily.Haar => HaarOrders,
        WaveletDenoiseFamily.Symlet => SymletOrders,
        WaveletDenoiseFamily.Coiflet => CoifletOrders,
        _ => DaubechiesOrders,
    };

    public static int MinOrder(WaveletDenoiseFamily family) => GetAllowedOrders(family)[0];

    public static int MaxOrder(WaveletDenoiseFamily family)
    {
        var orders = GetAllowedOrders(family);
        return orders[orders.Count - 1];
    }

    public static int Clamp(WaveletDenoiseFamily family, int order)
    {
        var orders = GetAllowedOrders(family);
        int min = orders[0];
        int max = orders[orders.Count - 1];

        if (order >= max)
            return max;

        if (order <= min)
            return min;

        // Walks the sorted list and keeps the last order not above the request, so the request
        // rounds down to the nearest allowed value. For example, Daubechies with 9 gives 8, and
        // Symlet with 7 gives 6.
        int result = min;
        for (int i = 0; i < orders.Count && orders[i] <= order; i++)
            result = orders[i];

        return result;
    }
}

using System.Collections.Generic;

namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Single source of truth for the allowed discrete differentiation order of each
/// wavelet family.
/// </summary>
public static class WaveletDenoiseOrders
{
    /// <summary>
    /// Each array must stay ascending and non-empty, since MinOrder, MaxOrder and Clamp read the
    /// first and last elements as bounds.
    /// </summary>
    private static readonly int[] HaarOrders = [ 1 ];
    private static readonly int[] DaubechiesOrders = [ 1, 2, 3, 4, 5, 6, 7, 8, 10 ];
    private static readonly int[] SymletOrders = [ 4, 5, 6, 8 ];
    private static readonly int[] CoifletOrders = [ 1, 2, 3, 4, 5 ];

    /// <summary>Allowed differentiation orders (ascending) for a family.</summary>
    public static IReadOnlyList<int> GetAllowedOrders(WaveletDenoiseFamily family)
    => family switch
    {
        WaveletDenoiseFamily.Haar => HaarOrders,
        WaveletDenoiseFamily.Symlet => SymletOrders,
        WaveletDenoiseFamily.Coiflet => CoifletOrders,
        _ => DaubechiesOrders
    };

    public static int MinOrder(WaveletDenoiseFamily family) => GetAllowedOrders(family)[0];

    public static int MaxOrder(WaveletDenoiseFamily family)
    {
        var o = GetAllowedOrders(family);
        return o[^1];
    }

    /// <summary>
    /// Largest allowed order not exceeding <paramref name="order"/>; clamped to the family
    /// bounds. An order that is not in the family's set resolves to the nearest allowed
    /// order below it.
    /// </summary>
    public static int Clamp(WaveletDenoiseFamily family, int order)
    {
        var orders = GetAllowedOrders(family);
        int min = orders[0];
        int max = orders[^1];
        // Out-of-range input is bounded, so for Symlet 2 gives 4 and 12 gives 8.
        if (order >= max) return max;
        if (order <= min) return min;

        int result = min;
        // Stops at the first order above the input, so for Daubechies an order of 9 gives 8, and
        // for Symlet an order of 7 gives 6.
        for (int i = 0; i < orders.Count && orders[i] <= order; i++)
            result = orders[i];
        return result;
    }
}

namespace Brivirel.ViewModels.Results;
using BaseLibrary;
using Brivirel.ViewModels.Base;
using ReactiveUI.SourceGenerators;
using global::Pelrenia.Results;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One optional series of a result chart, as presented to the user. The colour is derived from the
/// option's <see cref="Slot"/> and the theme.
/// </summary>
public sealed partial class ResultsChartSeriesOptionViewModel : ViewModelBase {

    /// <summary>
    /// This stays mid-grey until ApplyColor runs; ColorHex starts at the matching value.
    /// </summary>
    internal (byte Red, byte Green, byte Blue) Rgb { get; private set; } = (0x80, 0x80, 0x80);

    public ResultsChartSeriesOptionViewModel(ResultsChartSeriesOption option) {
        ArgumentNullException.ThrowIfNull(option);
        this.Key = option.Key;
        this.ShortLabel = option.ShortLabel;
        this.LongLabel = option.LongLabel;
    }

    /// <summary>The provider's key for this member.</summary>
    public string Key { get; }

    /// <summary>The short label of the member.</summary>
    public string ShortLabel { get; }

    /// <summary>The long label of the member.</summary>
    public string LongLabel { get; }

    [Reactive]
    public partial bool IsSelected { get; set; } = false;

    [Reactive]
    public partial bool IsEnabled { get; set; } = true;

    [Reactive]
    public partial string ColorHex { get; private set; } = "#808080";

    /// <summary>The member's slot in the chart's hue cycle.</summary>
    internal int Slot { get; set; }

    /// <summary>
    /// This must be called again after Slot or the theme changes, since the colour is not
    /// recomputed by itself.
    /// </summary>
    internal void ApplyColor(IColorServices colorServices, bool isDarkTheme) {
        this.Rgb = ColorFor(this.Slot, isDarkTheme, colorServices);
        this.ColorHex = colorServices.RGBToHex(this.Rgb.Red, this.Rgb.Green, this.Rgb.Blue);
    }

    /// <summary>
    /// The member's colour, derived from the theme and its slot. Each theme has its own pair of
    /// lightnesses, so the lines stay visible on a dark and on a light background.
    /// </summary>
    internal static (byte Red, byte Green, byte Blue) ColorFor(int slot, bool isDarkTheme, IColorServices colorServices) {
        // The first 24 slots step the hue by 15 degrees; the second 24 lie halfway between them and
        // use a different lightness, so 48 slots stay apart.
        bool offset = slot >= 24;
        // For example, slot 5 gives a hue of 75 degrees and slot 29 gives 82.5 degrees. Slots of
        // 48 or more would reach hues past 360.
        double hue = ((slot % 24) + (offset ? 0.5 : 0.0)) * 15.0;
        // Saturation is fixed at 0.7; only the lightness depends on the theme and the half.
        double lightness = isDarkTheme ? (offset ? 0.76 : 0.62) : (offset ? 0.28 : 0.42);
        return colorServices.HSLToRGB(hue, 0.7, lightness);
    }

    /// <summary>
    /// Assigns each member a slot that is unique among the given members, as long as there are free
    /// slots; beyond that, members keep the slot derived from their key and share a colour.
    /// </summary>
    internal static int[] AssignSlots(IReadOnlyList<string> keys) {
        // The result depends on the order of the keys: earlier keys claim their home slots first.
        bool[] taken = new bool[48];
        int[] slots = new int[keys.Count];
        for (int i = 0; i < keys.Count; i++) {
            // A member starts at the slot its key hashes to; if that is taken, the next free slot among
            // the first 24 is used, then among the second 24.
            int home = (int)(Mix(KeyHash(keys[i])) % 24);
            // If all 48 slots are taken, this home slot is kept, so the member shares a colour.
            slots[i] = home;
            for (int step = 0; step < 48; step++) {
                // Steps 0 to 23 cycle through the first half starting at home; steps 24 to 47
                // cycle through the second half starting at home plus 24.
                int candidate = (home + step) % 24 + step / 24 * 24;
                if (!taken[candidate]) {
                    taken[candidate] = true;
                    slots[i] = candidate;
                    break;
                }
            }
        }
        return slots;
    }

    internal static uint Mix(uint hash) {
        // An avalanche step, so keys that differ only in their last character do not land in
        // neighbouring slots.
        hash ^= hash >> 16;
        // These multiplications wrap around in unchecked uint arithmetic, which the mixing depends
        // on.
        hash *= 0x85ebca6b;
        hash ^= hash >> 13;
        hash *= 0xc2b2ae35;
        hash ^= hash >> 16;
        return hash;
    }

    internal static uint KeyHash(string key) {
        // Not string.GetHashCode: the same key must map to the same slot in every session.
        uint hash = 2166136261u;
        foreach (char character in key) {
            hash ^= character;
            hash *= 16777619u;
        }
        return hash;
    }
}

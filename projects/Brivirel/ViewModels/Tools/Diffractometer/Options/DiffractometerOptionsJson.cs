/*
 * Turns a stored JSON element into an options state. It serializes a default state to a mutable
 * node, overlays the stored properties onto it and deserializes the result, so stored values
 * override the defaults and absent ones keep them. A scan geometry outside the reflection modes is
 * then reset to the goniometer default.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Reads the stored diffractometer options and keeps their scan geometry to a reflection mode.
/// </summary>
internal static class DiffractometerOptionsJson
{
    /// <summary>Metadata of the state form.</summary>
    internal static JsonTypeInfo<DiffractometerOptionsState> StateInfo =>
        DiffractometerOptionsStateJsonContext.Default.DiffractometerOptionsState;

    /// <summary>Converts a stored state, overlaid on the defaults.</summary> <param name="stored">Stored value.</param>
    internal static DiffractometerOptionsState? FromElement(JsonElement stored)
    {
        // Arrays, strings and other non-object values give null, not the defaults.
        if (stored.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        JsonObject? merged = JsonSerializer
            .SerializeToNode(new DiffractometerOptionsState(), StateInfo)!
            .AsObject();
        // One explicit JSON null anywhere, even nested, rejects the whole stored state.
        if (!Overlay(merged, stored))
        {
            return null;
        }

        DiffractometerOptionsState? state = JsonSerializer.Deserialize(merged, StateInfo);
        return state is null ? null : WithReflectionMode(state);
    }

    private static bool Overlay(JsonObject target, JsonElement source)
    {
        foreach (JsonProperty property in source.EnumerateObject())
        {
            // Keys the default form lacks are skipped, so unknown keys never reach
            // deserialization.
            if (!target.TryGetPropertyValue(property.Name, out JsonNode? existing))
            {
                continue;
            }

            switch (property.Value.ValueKind)
            {
                // Nested objects merge recursively, so a partial sub-object keeps its other
                // defaults.
                case JsonValueKind.Object when existing is JsonObject existingObject:
                    if (!Overlay(existingObject, property.Value))
                    {
                        return false;
                    }

                    break;
                case JsonValueKind.Null:
                    return false;
                default:
                    // Any other value replaces the default wholesale:
                    // {"Goniometer":{"TwoThetaDeg":50}} changes only 2θ.
                    target[property.Name] = JsonNode.Parse(property.Value.GetRawText());
                    break;
            }
        }

        return true;
    }

    private static DiffractometerOptionsState WithReflectionMode(DiffractometerOptionsState state)
    {
        // Only the mode is reset; the other goniometer values are kept.
        return DiffractometerOptionLists.IsReflectionMode(state.Goniometer.Mode)
            ? state
            : state with { Goniometer = state.Goniometer with { Mode = new GoniometerOptions().Mode } };
    }
}

/*
 * Supplies System.Text.Json with ready-made property metadata for StructureAppearanceEntry, inside
 * a serializer context for crystallography view state. StructureAppearanceEntryPropInit takes the
 * serializer options and returns eighteen property descriptors. Each descriptor pairs a JSON name
 * with static getter and setter delegates that cast the boxed object to StructureAppearanceEntry,
 * so ordinary reads and writes go through those delegates rather than member reflection. The order
 * of the array sets the order in which properties are written. Converters, ignore rules and number
 * handling are left unset, so each property takes them from the options passed in.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Brivirel.Models.Results;

namespace Brivirel.ViewModels.Tools.Crystallography;

internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Receives the options the context works with and returns the property list for
    /// StructureAppearanceEntry's type info. Renaming a model property breaks the matching getter
    /// lambda at compile time. Changing a property's type breaks the generic argument or the setter
    /// assignment. The reflection lookup in AttributeProviderFactory only fails at run time, when
    /// it returns null.
    /// </summary>
    private static JsonPropertyInfo[] StructureAppearanceEntryPropInit(JsonSerializerOptions options)
    {
        // Sized for exactly eighteen entries, and slots 0 through 17 are each filled below. A
        // property added to the model needs a larger count and a new slot here, or it is neither
        // written nor read.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[18];
        // PhaseLabel, a non-nullable string, fills slot 0 and is written first. Because
        // JsonPropertyName is null, the JSON key comes from PropertyName after any naming policy
        // in the options. For example, a camelCase policy writes it as phaseLabel.
        JsonPropertyInfoValues<string> values_0 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).PhaseLabel,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).PhaseLabel = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "PhaseLabel",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("PhaseLabel", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Converter is null here, so the string converter is resolved from the options when this
        // call binds the descriptor to them.
        properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, values_0);
        // The two non-nullable flags only act when the options turn on RespectNullableAnnotations.
        // In that case, writing a null PhaseLabel throws a JsonException. Without that option,
        // null is written as a JSON null with no check.
        properties[0].IsGetNullable = false;
        // The null-forgiving operator in the setter only quiets the compiler. This flag is what
        // makes a JSON null for PhaseLabel fail on read, and again only under
        // RespectNullableAnnotations.
        properties[0].IsSetNullable = false;
        // ShowAtoms is a bool, a value type, so no nullability flags follow its slot. A JSON null
        // for it fails deserialization whatever the options say. A missing key leaves the value
        // the constructor gave it.
        JsonPropertyInfoValues<bool> values_1 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowAtoms,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowAtoms = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ShowAtoms",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("ShowAtoms", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 1 places ShowAtoms directly after PhaseLabel in the written object.
        properties[1] = JsonMetadataServices.CreatePropertyInfo<bool>(options, values_1);
        // ShowBonds follows the same value-type pattern as ShowAtoms, with the key taken from the
        // property name and no per-property converter or ignore rule.
        JsonPropertyInfoValues<bool> values_2 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowBonds,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowBonds = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ShowBonds",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("ShowBonds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 2 holds ShowBonds.
        properties[2] = JsonMetadataServices.CreatePropertyInfo<bool>(options, values_2);
        // ShowCell is another plain bool, so null in JSON is rejected on read and false is written
        // as an explicit false rather than skipped, unless the options ignore default values.
        JsonPropertyInfoValues<bool> values_3 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowCell,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowCell = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ShowCell",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("ShowCell", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 3 holds ShowCell.
        properties[3] = JsonMetadataServices.CreatePropertyInfo<bool>(options, values_3);
        // ShowPolyhedronCenters is the last of the four bool flags and is handled exactly like
        // them.
        JsonPropertyInfoValues<bool> values_4 = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowPolyhedronCenters,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ShowPolyhedronCenters = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ShowPolyhedronCenters",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("ShowPolyhedronCenters", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 4 holds ShowPolyhedronCenters, which ends the run of bool properties.
        properties[4] = JsonMetadataServices.CreatePropertyInfo<bool>(options, values_4);
        // ColorScheme is a non-nullable string like PhaseLabel, so it gets the same pair of
        // nullability flags right after creation.
        JsonPropertyInfoValues<string> values_5 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ColorScheme,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).ColorScheme = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ColorScheme",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("ColorScheme", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 5 holds ColorScheme.
        properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, values_5);
        // Under RespectNullableAnnotations, a null ColorScheme cannot be written.
        properties[5].IsGetNullable = false;
        // Under the same option, a JSON null for ColorScheme is rejected on read instead of being
        // stored.
        properties[5].IsSetNullable = false;
        // LabelSize is a double?, written as a JSON number or as null. NumberHandling left at
        // default defers to the options. So a quoted value such as "1.5" is rejected on read
        // unless the options allow reading numbers from strings.
        JsonPropertyInfoValues<double?> values_6 = new JsonPropertyInfoValues<double?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).LabelSize,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).LabelSize = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "LabelSize",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("LabelSize", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // With IgnoreCondition left at default, a null LabelSize is written as "LabelSize": null
        // unless the options skip nulls when writing.
        properties[6] = JsonMetadataServices.CreatePropertyInfo<double?>(options, values_6);
        // Background is handled like ColorScheme: a non-nullable string whose key is its property
        // name.
        JsonPropertyInfoValues<string> values_7 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Background,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Background = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Background",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("Background", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 7 holds Background.
        properties[7] = JsonMetadataServices.CreatePropertyInfo<string>(options, values_7);
        // Writing a null Background throws only when RespectNullableAnnotations is on.
        properties[7].IsGetNullable = false;
        // Reading a JSON null into Background throws only when RespectNullableAnnotations is on.
        properties[7].IsSetNullable = false;
        // Outline is the last non-nullable string property and repeats the Background pattern.
        JsonPropertyInfoValues<string> values_8 = new JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Outline,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Outline = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Outline",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("Outline", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 8 holds Outline.
        properties[8] = JsonMetadataServices.CreatePropertyInfo<string>(options, values_8);
        // Marks the Outline getter as non-nullable for nullable-annotation checks on write.
        properties[8].IsGetNullable = false;
        // Marks the Outline setter as non-nullable for nullable-annotation checks on read.
        properties[8].IsSetNullable = false;
        // Rules is a non-nullable List of StructureAppearanceRule. Its elements are read and
        // written through whatever type info the options resolve for StructureAppearanceRule.
        JsonPropertyInfoValues<List<global::Brivirel.Models.Results.StructureAppearanceRule>> values_9 = new JsonPropertyInfoValues<List<global::Brivirel.Models.Results.StructureAppearanceRule>>
        {
            // On read, the setter stores the list the reader built and replaces any list the
            // constructor created. An empty JSON array therefore yields an empty list, not the
            // constructor's contents, unless the options ask to populate existing objects.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Rules,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Rules = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Rules",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("Rules", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::Brivirel.Models.Results.StructureAppearanceRule>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 9 holds Rules, the only list whose nullability flags are set false.
        properties[9] = JsonMetadataServices.CreatePropertyInfo<List<global::Brivirel.Models.Results.StructureAppearanceRule>>(options, values_9);
        // Under RespectNullableAnnotations, writing an entry whose Rules is null throws instead of
        // emitting null.
        properties[9].IsGetNullable = false;
        // Under RespectNullableAnnotations, a JSON null for Rules is rejected, so a successful
        // read leaves Rules non-null.
        properties[9].IsSetNullable = false;
        // PolyhedronSites is a nullable List of string, so it gets no nullability flags and null
        // passes through in both directions. The reflection lookup uses plain List of string
        // because the nullable annotation is not a separate runtime type.
        JsonPropertyInfoValues<List<string>?> values_10 = new JsonPropertyInfoValues<List<string>?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).PolyhedronSites,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).PolyhedronSites = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "PolyhedronSites",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("PolyhedronSites", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<string>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 10 holds PolyhedronSites. A missing key leaves the constructor's value, and a JSON
        // null stores null.
        properties[10] = JsonMetadataServices.CreatePropertyInfo<List<string>?>(options, values_10);
        // Clip is a nullable string. As with PolyhedronSites, its reflection lookup uses
        // typeof(string), since the annotation has no runtime type of its own.
        JsonPropertyInfoValues<string?> values_11 = new JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Clip,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).Clip = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Clip",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("Clip", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 11 holds Clip, and its null values follow the options' ignore rule when written.
        properties[11] = JsonMetadataServices.CreatePropertyInfo<string?>(options, values_11);
        // SphereRadius is a nullable double. A null radius is written as null, not omitted, unless
        // the options say otherwise.
        JsonPropertyInfoValues<double?> values_12 = new JsonPropertyInfoValues<double?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereRadius,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereRadius = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SphereRadius",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("SphereRadius", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 12 holds SphereRadius.
        properties[12] = JsonMetadataServices.CreatePropertyInfo<double?>(options, values_12);
        // The sphere center is three separate nullable doubles, each under its own key. JSON that
        // holds only SphereCenterX and SphereCenterY leaves SphereCenterZ at the constructor's
        // value.
        JsonPropertyInfoValues<double?> values_13 = new JsonPropertyInfoValues<double?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereCenterX,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereCenterX = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SphereCenterX",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("SphereCenterX", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 13 holds SphereCenterX.
        properties[13] = JsonMetadataServices.CreatePropertyInfo<double?>(options, values_13);
        // SphereCenterY uses the same number handling as the other nullable doubles, so quoted
        // numbers depend on the options.
        JsonPropertyInfoValues<double?> values_14 = new JsonPropertyInfoValues<double?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereCenterY,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereCenterY = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SphereCenterY",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("SphereCenterY", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 14 holds SphereCenterY.
        properties[14] = JsonMetadataServices.CreatePropertyInfo<double?>(options, values_14);
        // SphereCenterZ completes the center coordinates. Nothing here requires all three to be
        // present together or all to be null.
        JsonPropertyInfoValues<double?> values_15 = new JsonPropertyInfoValues<double?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereCenterZ,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).SphereCenterZ = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SphereCenterZ",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("SphereCenterZ", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 15 holds SphereCenterZ.
        properties[15] = JsonMetadataServices.CreatePropertyInfo<double?>(options, values_15);
        // MaxBondLength is a nullable double handled like SphereRadius. No range or sign is
        // checked here, so negative or zero values are stored as read.
        JsonPropertyInfoValues<double?> values_16 = new JsonPropertyInfoValues<double?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).MaxBondLength,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).MaxBondLength = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "MaxBondLength",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("MaxBondLength", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double?), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 16 holds MaxBondLength.
        properties[16] = JsonMetadataServices.CreatePropertyInfo<double?>(options, values_16);
        // RemovedBonds is a nullable List of StructureRemovedBond. It gets no nullability flags,
        // so both null and an empty array are accepted and kept as given.
        JsonPropertyInfoValues<List<global::Brivirel.Models.Results.StructureRemovedBond>?> values_17 = new JsonPropertyInfoValues<List<global::Brivirel.Models.Results.StructureRemovedBond>?>
        {
            // AttributeProviderFactory runs only when attribute data is requested. It looks the
            // property up by name and exact type across public and non-public instance members. It
            // returns null if either the name or the type no longer matches the model.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Converter = null,
            Getter = static obj => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).RemovedBonds,
            Setter = static (obj, value) => ((global::Brivirel.Models.Results.StructureAppearanceEntry)obj).RemovedBonds = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "RemovedBonds",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.Models.Results.StructureAppearanceEntry).GetProperty("RemovedBonds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.Collections.Generic.List<global::Brivirel.Models.Results.StructureRemovedBond>), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Slot 17 holds RemovedBonds, which makes it the last property written for each entry.
        properties[17] = JsonMetadataServices.CreatePropertyInfo<List<global::Brivirel.Models.Results.StructureRemovedBond>?>(options, values_17);
        return properties;
    }
}

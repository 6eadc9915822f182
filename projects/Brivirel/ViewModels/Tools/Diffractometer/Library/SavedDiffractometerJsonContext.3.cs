/*
 * Supplies System.Text.Json metadata and fast-path writers for the detector options and the
 * diffracted-optics options inside the saved diffractometer graph. Each public JsonTypeInfo
 * property caches the contract that Options.GetTypeInfo resolves the first time the property is
 * read. Create_DiffractedOpticsOptions builds that contract unless a runtime converter is
 * registered for the type, wiring together the property table, the constructor-parameter table and
 * the serialize handler. Reading collects values into an args array by parameter position and then
 * builds the object with an initializer, because the property setters refuse writes. Writing goes
 * through nested handlers: the optics handler calls one handler per sub-option.
 */
#nullable enable
#pragma warning disable CS0162

using global::System;
using global::System.Collections;
using global::System.Collections.Generic;
using global::System.Runtime.CompilerServices;
using global::System.Text.Json;
using global::System.Text.Json.Serialization;
using global::System.Text.Json.Serialization.Metadata;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    /// <summary>
    /// Source-generation context for <see cref="SavedDiffractometer"/> and its serialized object graph.
    /// </summary>
    internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Writes a DetectorOptions as one JSON object with thirteen members, and this call
        /// sequence fixes their output order. Numbers and booleans go straight to the writer, so no
        /// number-handling option applies to them, such as quoted numbers or named floating-point
        /// literals. Utf8JsonWriter throws if one of the double values is NaN or infinite. The two
        /// enum members instead go through JsonSerializer with their own type info.
        /// </summary>
        private void DetectorOptionsSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.DetectorOptions? value)
        {
            // A null reference becomes the JSON null literal, not an object of default values, so
            // null reads back as null.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // The name and the value are written in separate calls because
            // JsonSerializer.Serialize writes only a value. Whether Kind comes out as text or as a
            // number depends on the DetectorKind type info and its converter, not on this method.
            writer.WritePropertyName(PropName_Kind);
            JsonSerializer.Serialize(writer, value.Kind, DetectorKind);
            // Every member from here on is written unconditionally, and no value is skipped
            // because it equals its default or because of a flag. For example, UsedWindowMm is
            // still saved when HasUsedWindow is false, so a round trip keeps every field.
            writer.WriteNumber(PropName_ActiveLengthMm, value.ActiveLengthMm);
            writer.WriteBoolean(PropName_ByChannelPitch, value.ByChannelPitch);
            // ChannelCount is an int, so it is written without a decimal point; for example, 1280
            // stays 1280. The double members are written in their shortest round-trip form; for
            // example, 0.075 stays 0.075.
            writer.WriteNumber(PropName_ChannelCount, value.ChannelCount);
            writer.WriteNumber(PropName_ChannelPitchMm, value.ChannelPitchMm);
            writer.WriteBoolean(PropName_IsCurved, value.IsCurved);
            writer.WriteNumber(PropName_SensorThicknessMm, value.SensorThicknessMm);
            writer.WriteNumber(PropName_SensorMuPerMm, value.SensorMuPerMm);
            writer.WriteBoolean(PropName_HasUsedWindow, value.HasUsedWindow);
            writer.WriteNumber(PropName_UsedWindowMm, value.UsedWindowMm);
            writer.WriteNumber(PropName_MaskedInnerAngleDeg, value.MaskedInnerAngleDeg);
            writer.WriteNumber(PropName_AxialHeightMm, value.AxialHeightMm);
            writer.WritePropertyName(PropName_ScanMode);
            // ScanMode belongs to the Pelrenia.Diffractometer namespace, not the view-model
            // options. It still goes through its own type info so it gets the same enum naming as
            // Kind.
            JsonSerializer.Serialize(writer, value.ScanMode, LinearDetectorScanMode);
            // This must pair with the WriteStartObject above. If an exception is thrown part-way
            // through, for instance by a non-finite double or by an enum converter, the writer is
            // left inside an unfinished object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Lists the thirteen values a reader gathers before it can build a DetectorOptions.
        /// Position is the index into the args array passed to the object creator, so it must agree
        /// with the cast order in that creator. IsMemberInitializer marks each entry as an init
        /// property set in an object initializer, not a true constructor parameter. Every entry is
        /// a value type, so IsNullable false only records that none of them accepts null.
        /// </summary>
        private static JsonParameterInfoValues[] DetectorOptionsCtorParamInit() => [
            new()
            {
                // The table follows the same order as the writer above, from Kind at position 0 to
                // ScanMode at position 12, so reading and writing share one field list. Incoming
                // JSON property names are matched to these Name strings to decide which args slot
                // receives a value.
                Name = "Kind",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DetectorKind),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ActiveLengthMm",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ByChannelPitch",
                ParameterType = typeof(bool),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ChannelCount",
                ParameterType = typeof(int),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ChannelPitchMm",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "IsCurved",
                ParameterType = typeof(bool),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "SensorThicknessMm",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "SensorMuPerMm",
                ParameterType = typeof(double),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HasUsedWindow",
                ParameterType = typeof(bool),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "UsedWindowMm",
                ParameterType = typeof(double),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "MaskedInnerAngleDeg",
                ParameterType = typeof(double),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "AxialHeightMm",
                ParameterType = typeof(double),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ScanMode",
                ParameterType = typeof(global::Pelrenia.Diffractometer.LinearDetectorScanMode),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true
            }];
        /// <summary>
        /// Defines the source generated JSON serialization contract for the <see cref="global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions" /> type.
        /// </summary>
        public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions> DiffractedOpticsOptions => _DiffractedOpticsOptions ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions));

        /// <summary>
        /// Builds the DiffractedOpticsOptions contract when Options.GetTypeInfo first asks for it,
        /// so it runs on first use rather than when the context is constructed.
        /// </summary>
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions> Create_DiffractedOpticsOptions(JsonSerializerOptions options)
        {
            // If the options carry a converter registered at runtime for DiffractedOpticsOptions,
            // this call returns type info built around that converter. In that case nothing below
            // inside the block is built, so neither the property table nor the serialize handler
            // is used for the type.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless path. Deserialization first
                // gathers the six sub-options into args by position, AntiScatterSlit at 0 through
                // Analyzer at 5, and only then creates the object with all six set in one
                // initializer. That initializer is the only way these properties get values, since
                // their setters throw. PropertyMetadataInitializer ignores its argument and uses
                // the captured options. ConstructorAttributeProviderFactory looks up the
                // parameterless instance constructor by reflection, and only when attribute
                // providers are requested.
                JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions() { AntiScatterSlit = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.AntiScatterSlitOptions)args[0], Soller = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions)args[1], Filter = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions)args[2], ReceivingSlit = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.ReceivingSlitOptions)args[3], Monochromator = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions)args[4], Analyzer = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions)args[5] },
                    PropertyMetadataInitializer = _ => DiffractedOpticsOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = DiffractedOpticsOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = DiffractedOpticsOptionsSerializeHandler
                };

                // CreateObjectInfo joins the options with the creator, the initializers and the
                // handler into one typed contract.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling leaves number handling to whatever the options specify,
                // since the type declares none of its own.
                jsonTypeInfo.NumberHandling = null;
            }

            // This is set on both paths, including the runtime-converter one, so the returned info
            // always records this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds the six property descriptors in this order: AntiScatterSlit, Soller, Filter,
        /// ReceivingSlit, Monochromator, Analyzer. Each getter casts the boxed owner and reads one
        /// property. Each setter throws, because values for these init properties arrive through
        /// the args array in Create_DiffractedOpticsOptions. Converter is null, so the converter
        /// for each sub-option type is taken from the options when the contract is resolved.
        /// </summary>
        private static JsonPropertyInfo[] DiffractedOpticsOptionsPropInit(JsonSerializerOptions options)
        {
            // The array length of six must grow with any member added below, or the later index
            // stores go out of range.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[6];

            // AttributeProviderFactory looks the property up by its name string and type, and only
            // when attributes are requested. If the property is renamed but this string is not,
            // GetProperty returns null instead of the property.
            JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AntiScatterSlitOptions> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions)obj).AntiScatterSlit,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AntiScatterSlit",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetProperty("AntiScatterSlit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.AntiScatterSlitOptions), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The index places the member in the metadata-driven output order; it is not how
            // constructor parameters are matched, since those are matched by name.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AntiScatterSlitOptions>(options, info0);
            // These two flags declare AntiScatterSlit non-nullable. When the options enable
            // RespectNullableAnnotations, a null from the getter or a JSON null for this member
            // causes a JsonException instead of passing through. With that option off, the flags
            // have no effect. Each of the six members gets the same pair.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions)obj).Soller,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Soller",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetProperty("Soller", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions>(options, info1);
            // Soller is treated the same way as AntiScatterSlit: it is non-nullable in both
            // directions, and that is enforced only when the options respect nullable annotations.
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions)obj).Filter,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Filter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetProperty("Filter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.ReceivingSlitOptions> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions)obj).ReceivingSlit,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ReceivingSlit",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetProperty("ReceivingSlit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.ReceivingSlitOptions), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.ReceivingSlitOptions>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions)obj).Monochromator,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Monochromator",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetProperty("Monochromator", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions), global::System.Array.Empty<global::System.Type>(), null),
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions> info5 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions)obj).Analyzer,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Analyzer",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions).GetProperty("Analyzer", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Analyzer fills the last slot, index 5, matching its constructor position and its
            // place at the end of the serialize handler.
            properties[5] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions>(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            // The returned array is what PropertyMetadataInitializer supplies for the
            // DiffractedOpticsOptions contract.
            return properties;
        }

        /// <summary>
        /// Writes the optics object by calling each sub-option's handler directly rather than
        /// through JsonSerializer. On this path, therefore, no type info or converter is looked up
        /// for the six members. By contrast, the DetectorOptions writer routes its two enums
        /// through JsonSerializer.
        /// </summary>
        private void DiffractedOpticsOptionsSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions? value)
        {
            // Null optics writes JSON null. A null sub-option is passed to its own handler
            // unchanged, so how it appears in the output depends on that handler.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Each member is written as a name followed by one nested value, in the same order as
            // the property table: AntiScatterSlit first and Analyzer last.
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_AntiScatterSlit);
            // The same writer is passed down, so the nested object lands directly after the
            // property name written on the previous line.
            AntiScatterSlitOptionsSerializeHandler(writer, value.AntiScatterSlit);
            writer.WritePropertyName(PropName_Soller);
            SollerOptionsSerializeHandler(writer, value.Soller);
            writer.WritePropertyName(PropName_Filter);
            FilterOptionsSerializeHandler(writer, value.Filter);
            writer.WritePropertyName(PropName_ReceivingSlit);
            ReceivingSlitOptionsSerializeHandler(writer, value.ReceivingSlit);
            writer.WritePropertyName(PropName_Monochromator);
            MonochromatorOptionsSerializeHandler(writer, value.Monochromator);
            writer.WritePropertyName(PropName_Analyzer);
            AnalyzerOptionsSerializeHandler(writer, value.Analyzer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Six entries, one per sub-option, and every one is a member initializer. Positions 0 to 5
        /// index the args array cast in the creator lambda of Create_DiffractedOpticsOptions. If
        /// this list and that lambda fall out of step, a value is cast to the wrong sub-option type
        /// and the cast throws.
        /// </summary>
        private static JsonParameterInfoValues[] DiffractedOpticsOptionsCtorParamInit() => [
            new()
            {
                // IsNullable false marks AntiScatterSlit as not accepting null. When the options
                // respect nullable annotations, a JSON null for it is rejected during construction
                // rather than passed into the initializer.
                Name = "AntiScatterSlit",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.AntiScatterSlitOptions),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Soller",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Filter",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "ReceivingSlit",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.ReceivingSlitOptions),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Monochromator",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Analyzer",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            }];
        /// <summary>
        /// Defines the source generated JSON serialization contract for the <see cref="global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState" /> type.
        /// </summary>
        public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState> DiffractometerOptionsState => _DiffractometerOptionsState ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState));
    }
}

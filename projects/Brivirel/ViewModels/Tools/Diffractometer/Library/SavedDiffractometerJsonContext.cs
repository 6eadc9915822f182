//HintName: SavedDiffractometerJsonContext.g.cs
#pragma warning disable CS0162
#pragma warning disable CS1591
#pragma warning disable IDE0060
#pragma warning disable RS0016
#pragma warning disable RS0041
#pragma warning disable SA1129
#pragma warning disable SA1204
#nullable disable annotations // Single file instead of using project-wide 'true'
#nullable enable warnings

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    using global::Brivirel.ViewModels.Tools.Diffractometer.Options;
    using global::System;
    using global::System.Buffers;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.ComponentModel;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Auto-generated source-generated JSON context customizing serialization and deserialization of Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "10.0.14.37416")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(Converters = new global::System.Type[] {typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerModeNameConverter)}, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals, UseStringEnumConverter = true, WriteIndented = true)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer))]
    internal sealed partial class SavedDiffractometerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Each nullable field caches the contract for one type. Fields such as _Boolean, _Double,
        // _SavedDiffractometer and _AnalyzerOptions start null, are filled through ??= the first
        // time their public property is read, and are reused after that. Assigning a field
        // directly would bypass Options.GetTypeInfo, and with it the options-level caching and
        // converter lookup.
        private JsonTypeInfo<bool>? _Boolean;
        private JsonTypeInfo<double>? _Double;
        // Caches the root contract. The SavedDiffractometer property fills this field, and a
        // caller that serializes the saved-instrument record through this context gets its
        // contract from there.
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer>? _SavedDiffractometer;
        // Cached contract for AnalyzerOptions. It is filled lazily by the AnalyzerOptions property
        // in the same way as the root type.
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions>? _AnalyzerOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AntiScatterSlitOptions>? _AntiScatterSlitOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.CollimatorOptions>? _CollimatorOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DetectorKind>? _DetectorKind;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DetectorOptions>? _DetectorOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions>? _DiffractedOpticsOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState>? _DiffractometerOptionsState;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>? _DivergenceSlitKind;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>? _DivergenceSlitOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>? _FilterOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions>? _GoniometerOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions>? _IncidentAntiScatterSlitOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions>? _IncidentOpticsOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions>? _MaskOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions>? _MirrorOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>? _MonochromatorOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.ReceivingSlitOptions>? _ReceivingSlitOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SampleAttenuationKind>? _SampleAttenuationKind;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SampleOptions>? _SampleOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.ScanOptions>? _ScanOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SchematicLayout>? _SchematicLayout;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SchematicOptions>? _SchematicOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions>? _SollerOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceKind>? _SourceKind;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceOptions>? _SourceOptions;
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>? _FrontMapQuantity;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial>? _AnodeMaterial;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane>? _DiffractionPlane;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape>? _FlatSampleShape;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape>? _FocusShape;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode>? _GoniometerMode;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode>? _LinearDetectorScanMode;
        private JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind>? _TubeKind;
        private JsonTypeInfo<int>? _Int32;
        private JsonTypeInfo<string?>? _String;

        // Combines Instance, Public and NonPublic, so a reflection lookup with these flags finds
        // instance members of any accessibility but no static members. The attribute-provider
        // lambdas below spell out the same three flags inline.
        private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags = global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic;

        // The runtime options get the first say. If the options passed in carry a converter for
        // bool, the contract built around that converter is kept. Only when none applies does the
        // method build a plain value contract on the library's built-in BooleanConverter.
        private JsonTypeInfo<bool> Create_Boolean(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<bool>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }

            // Both branches reach this line. The contract therefore records this context as its
            // source whether it wraps a runtime converter or the built-in one.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<bool> Boolean => _Boolean ??= (JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        // Uses the same two-branch pattern as Create_Boolean, but falls back to the built-in
        // DoubleConverter. The context options set AllowNamedFloatingPointLiterals, so a double
        // such as double.PositiveInfinity is written as the string "Infinity" instead of raising
        // an error. The strings "NaN", "Infinity" and "-Infinity" are accepted again on read.
        private JsonTypeInfo<double> Create_Double(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out JsonTypeInfo<double> jsonTypeInfo))
            {
                jsonTypeInfo = JsonMetadataServices.CreateValueInfo<double>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DoubleConverter);
            }

            // Marks the double contract as coming from this context, regardless of which branch
            // produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<double> Double => _Double ??= (JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double));
        // Builds the contract for the saved-instrument record. All five of its properties are
        // init-only, so the library cannot set them one at a time after construction.
        // Deserialization therefore gathers the values into an args array and creates the object
        // once at the end. The cast indexes 0 to 4 here must match the Position values in
        // SavedDiffractometerCtorParamInit.
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer> Create_SavedDiffractometer(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer> jsonTypeInfo))
            {
                // ObjectCreator is null, so the only way to create the object is the parameterized
                // creator. That creator uses an object initializer: args[0] is unboxed to int, and
                // args[4] is cast to DiffractometerOptionsState. PropertyMetadataInitializer
                // captures the options and defers building the property list until the library
                // asks for it. ConstructorAttributeProviderFactory finds the parameterless
                // constructor by reflection only when attribute data is requested.
                JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer(){ SchemaVersion = (int)args[0], Brand = (string)args[1], Model = (string)args[2], Tag = (string)args[3], Options = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState)args[4] },
                    PropertyMetadataInitializer = _ => SavedDiffractometerPropInit(options),
                    ConstructorParameterMetadataInitializer = SavedDiffractometerCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = SavedDiffractometerSerializeHandler
                };

                // NumberHandling null leaves the type without its own number rule. Its double and
                // int members then follow the options-level setting, which in this context allows
                // named floating-point literals.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Ties the record contract to this context, also in the case where a runtime converter
            // supplied it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Returns the five property contracts in the order SchemaVersion, Brand, Model, Tag,
        // Options. Each getter casts the boxed object back to SavedDiffractometer and reads one
        // property. Each setter throws InvalidOperationException, because reading assigns these
        // members through the creator's args and never through a setter. JsonPropertyName is null
        // and no naming policy is set in the context options, so the JSON keys are the CLR names
        // exactly.
        private static JsonPropertyInfo[] SavedDiffractometerPropInit(JsonSerializerOptions options)
        {
            // The length 5 has to equal the number of info blocks below and the number of entries
            // in SavedDiffractometerCtorParamInit. An extra property needs a slot in all three
            // places and a matching creator argument.
            var properties = new JsonPropertyInfo[5];

            // SchemaVersion is a non-nullable int. Unlike the reference-typed properties that
            // follow, it needs no IsGetNullable or IsSetNullable flags afterwards.
            var info0 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer)obj).SchemaVersion,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SchemaVersion",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer).GetProperty("SchemaVersion", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(int), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Slot 0 of the property array lines up with Position 0 of the constructor parameters
            // and args[0] in the creator.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<int>(options, info0);

            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer)obj).Brand,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Brand",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer).GetProperty("Brand", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // The values are declared as string?, but the contract is created as string. The two
            // flags then mark Brand as non-nullable in both directions. The library enforces these
            // flags only when RespectNullableAnnotations is turned on, and the context options
            // attribute does not turn it on.
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer)obj).Model,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Model",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer).GetProperty("Model", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Model follows the same pattern as Brand: a string property contract at slot 2 with
            // both nullability flags cleared.
            properties[2] = JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer)obj).Tag,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Tag",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer).GetProperty("Tag", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };

            // Tag is built like Brand and Model. It occupies slot 3, which matches args[3] in the
            // record creator.
            properties[3] = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // Options holds the nested DiffractometerOptionsState object. Its own contract,
            // including every options sub-object such as AnalyzerOptions, is resolved through this
            // context when the property is serialized or read.
            var info4 = new JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer)obj).Options,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Options",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer).GetProperty("Options", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState), global::System.Array.Empty<global::System.Type>(), null),
            };

            // The nested options property takes slot 4, and its getter and setter nullability
            // flags are cleared like those of the string properties.
            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState>(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            return properties;
        }
        // Writes the record straight to the Utf8JsonWriter without walking the property contracts.
        // The library may take this path in place of the metadata-driven one. A null record
        // produces the JSON literal null and nothing else.
        private void SavedDiffractometerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // The order of the Write calls fixes the key order in the output. For example, a
            // record with SchemaVersion 2 starts as {"SchemaVersion":2,"Brand":... with
            // indentation added when the writer is indented.
            writer.WriteStartObject();
            writer.WriteNumber(PropName_SchemaVersion, value.SchemaVersion);
            writer.WriteString(PropName_Brand, value.Brand);
            writer.WriteString(PropName_Model, value.Model);
            writer.WriteString(PropName_Tag, value.Tag);
            // The key is written first, and then the nested handler writes the value directly. The
            // Options object is emitted inline by DiffractometerOptionsStateSerializeHandler
            // instead of by a converter lookup.
            writer.WritePropertyName(PropName_Options);
            DiffractometerOptionsStateSerializeHandler(writer, value.Options);
            writer.WriteEndObject();
        }

        // Describes the creator's five arguments. Name ties a JSON key to an args slot, and
        // Position is the index the creator casts from. IsMemberInitializer true marks each one as
        // an init-only property assigned in the object initializer, not as a real constructor
        // parameter. The creator assigns every slot unconditionally, so each of the five members
        // receives whatever value the reader left in its slot.
        private static JsonParameterInfoValues[] SavedDiffractometerCtorParamInit() => new JsonParameterInfoValues[]
        {
            new()
            {
                // Position 0 holds SchemaVersion as an int with IsNullable false. This matches the
                // (int)args[0] unboxing in the creator.
                Name = "SchemaVersion",
                ParameterType = typeof(int),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Brand",
                ParameterType = typeof(string),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Model",
                ParameterType = typeof(string),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Tag",
                ParameterType = typeof(string),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Options",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer> SavedDiffractometer => _SavedDiffractometer ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Library.SavedDiffractometer));

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions> AnalyzerOptions => _AnalyzerOptions ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions));
        // Follows the same pattern as the record contract, for a three-member type. The creator
        // reads args[0] as bool for IsOn, args[1] as string for Crystal and args[2] as double for
        // AcceptanceDeg. The parameter metadata for AnalyzerOptions has to list those members at
        // positions 0, 1 and 2. All three members are assigned through the object initializer, so
        // their setters are not used on read.
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions> Create_AnalyzerOptions(JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions> jsonTypeInfo))
            {
                // No parameterless creator is set, so reading AnalyzerOptions goes through the
                // parameterized creator. The property list is built lazily from the captured
                // options on first use.
                JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions(){ IsOn = (bool)args[0], Crystal = (string)args[1], AcceptanceDeg = (double)args[2] },
                    PropertyMetadataInitializer = _ => AnalyzerOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = AnalyzerOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.AnalyzerOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
                    SerializeHandler = AnalyzerOptionsSerializeHandler
                };

                // NumberHandling null makes AcceptanceDeg follow the options-level rule. A stored
                // value such as "NaN" is therefore read back as double.NaN.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Records this context as the source of the AnalyzerOptions contract, in both the
            // runtime-converter branch and the object-contract branch.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}

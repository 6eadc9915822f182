#pragma warning disable CS0618 // type or member is obsolete
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext
{
    /// <summary>
    /// Builds the type info for DivergenceSlitOptions against the given options. When
    /// TryGetTypeInfoForRuntimeCustomConverter reports that options supply a custom converter for
    /// this type, that type info is used as it stands and none of the object metadata below is
    /// built. Either path ends by tagging the result with this context.
    /// </summary>
    private JsonTypeInfo<DivergenceSlitOptions> Create_DivergenceSlitOptions(JsonSerializerOptions options)
    {
        // The out variable is assigned by the try call on both outcomes, so it is only replaced
        // inside the block when no runtime converter matched.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions> objectInfo = new JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>
            {
                // With ObjectCreator null, reading never calls a parameterless constructor and
                // then sets properties; the serializer gathers each JSON value into an argument
                // slot and calls the lambda once at the end. This is needed because every property
                // setter below throws, so the object initializer is the only place the init-only
                // properties receive values.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions()
                {
                    // Each slot is unboxed by the index that DivergenceSlitOptionsCtorParamInit
                    // gives the same name, for example ApertureDeg at Position 2 is read from
                    // args[2]. If the two orders drift apart, a bool slot cast to double throws
                    // InvalidCastException, while two swapped double slots would silently trade
                    // values, such as aperture and illuminated length.
                    IsOn = (bool)args[0],
                    Kind = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind)args[1],
                    ApertureDeg = (double)args[2],
                    IlluminatedLengthMm = (double)args[3],
                    MaxApertureDeg = (double)args[4],
                    ReferenceFixedApertureDeg = (double)args[5],
                    DistanceToAxisMm = (double)args[6],
                },
                PropertyMetadataInitializer = _ => DivergenceSlitOptionsPropInit(options),
                ConstructorParameterMetadataInitializer = DivergenceSlitOptionsCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = DivergenceSlitOptionsSerializeHandler,
            };
            // Combines the object description with options into the finished metadata for
            // DivergenceSlitOptions.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>(options, objectInfo);
            // A null NumberHandling leaves number reading and writing to whatever the options
            // specify.
            jsonTypeInfo.NumberHandling = null;
        }

        // Set after the if block so both the custom-converter path and the built path report this
        // context as their source.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Returns one metadata entry per serialized property, in the same order the handler below
    /// writes them.
    /// </summary>
    private static JsonPropertyInfo[] DivergenceSlitOptionsPropInit(JsonSerializerOptions options)
    {
        // The length 7 matches the seven CreatePropertyInfo assignments below; adding a property
        // means raising this count as well as adding an entry.
        JsonPropertyInfo[] props = new JsonPropertyInfo[7];
        // IsOn is described as a public, non-virtual bool property. Its getter casts the boxed
        // instance back to DivergenceSlitOptions, and its setter throws because the value is only
        // assigned through the creator lambda.
        JsonPropertyInfoValues<bool> propertyInfo = new JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).IsOn,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.IsOn),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.IsOn), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
        };
        // Binds this property description to options; props[0] lines up with Position 0 in the
        // constructor-parameter list.
        props[0] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo);
        // Kind has Converter null, so the converter for the DivergenceSlitKind enum is taken from
        // options, which decides whether it appears as a number or a string.
        JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind> propertyInfo2 = new JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).Kind,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.Kind),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.Kind), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind), global::System.Array.Empty<global::System.Type>(), null),
        };
        props[1] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo2);
        // ApertureDeg and the four double properties after it share one layout; only the getter
        // and name differ, and each ends up at the props index that matches its constructor
        // position.
        JsonPropertyInfoValues<double> propertyInfo3 = new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).ApertureDeg,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.ApertureDeg),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.ApertureDeg), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };
        // props[2] pairs with args[2] in the creator lambda.
        props[2] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo3);
        JsonPropertyInfoValues<double> propertyInfo4 = new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).IlluminatedLengthMm,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.IlluminatedLengthMm),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.IlluminatedLengthMm), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };
        // props[3] pairs with args[3], the illuminated length in millimetres.
        props[3] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo4);
        JsonPropertyInfoValues<double> propertyInfo5 = new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).MaxApertureDeg,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.MaxApertureDeg),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.MaxApertureDeg), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };
        // props[4] pairs with args[4], the maximum aperture.
        props[4] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo5);
        JsonPropertyInfoValues<double> propertyInfo6 = new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).ReferenceFixedApertureDeg,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.ReferenceFixedApertureDeg),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.ReferenceFixedApertureDeg), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };
        // props[5] pairs with args[5], the reference fixed aperture.
        props[5] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo6);
        JsonPropertyInfoValues<double> propertyInfo7 = new JsonPropertyInfoValues<double>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
            Converter = null,
            Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).DistanceToAxisMm,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.DistanceToAxisMm),
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty(nameof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions.DistanceToAxisMm), global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
        };
        // props[6] pairs with args[6]; this is the last of the seven slots, so the array is full.
        props[6] = JsonMetadataServices.CreatePropertyInfo(options, propertyInfo7);
        return props;
    }

    /// <summary>
    /// Writes a DivergenceSlitOptions as one JSON object with seven members in fixed order, using
    /// the PropName_ values as keys.
    /// </summary>
    private void DivergenceSlitOptionsSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions? value)
    {
        // A null instance becomes a JSON null literal rather than an empty object, and no other
        // member is written.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteBoolean(PropName_IsOn, value.IsOn);
        // Kind is written as a name followed by a nested serialize call instead of a WriteNumber
        // or WriteString, so its format follows the DivergenceSlitKind type info, including any
        // enum converter configured there.
        writer.WritePropertyName(PropName_Kind);
        JsonSerializer.Serialize(writer, value.Kind, DivergenceSlitKind);
        // Utf8JsonWriter.WriteNumber rejects NaN and infinities with an ArgumentException, so each
        // of these five doubles must be finite for the write to succeed.
        writer.WriteNumber(PropName_ApertureDeg, value.ApertureDeg);
        writer.WriteNumber(PropName_IlluminatedLengthMm, value.IlluminatedLengthMm);
        writer.WriteNumber(PropName_MaxApertureDeg, value.MaxApertureDeg);
        writer.WriteNumber(PropName_ReferenceFixedApertureDeg, value.ReferenceFixedApertureDeg);
        writer.WriteNumber(PropName_DistanceToAxisMm, value.DistanceToAxisMm);
        // Closes the object opened by WriteStartObject; the two calls must stay paired or the
        // writer throws when it validates structure.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Declares the argument slots the creator lambda reads. Name ties each slot to a JSON
    /// property, and Position is the args index.
    /// </summary>
    private static JsonParameterInfoValues[] DivergenceSlitOptionsCtorParamInit() => new JsonParameterInfoValues[]
    {
        new JsonParameterInfoValues
        {
            // IsMemberInitializer true marks each entry as an init-only property rather than a
            // real constructor argument. IsNullable is false throughout because bool, the enum and
            // double are value types.
            Name = "IsOn",
            ParameterType = typeof(bool),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new JsonParameterInfoValues
        {
            Name = "Kind",
            ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind),
            Position = 1,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new JsonParameterInfoValues
        {
            Name = "ApertureDeg",
            ParameterType = typeof(double),
            Position = 2,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new JsonParameterInfoValues
        {
            Name = "IlluminatedLengthMm",
            ParameterType = typeof(double),
            Position = 3,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new JsonParameterInfoValues
        {
            Name = "MaxApertureDeg",
            ParameterType = typeof(double),
            Position = 4,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new JsonParameterInfoValues
        {
            Name = "ReferenceFixedApertureDeg",
            ParameterType = typeof(double),
            Position = 5,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new JsonParameterInfoValues
        {
            Name = "DistanceToAxisMm",
            ParameterType = typeof(double),
            Position = 6,
            IsNullable = false,
            IsMemberInitializer = true,
        },
    };

    /// <summary>
    /// Returns the cached FilterOptions metadata when the field is set; otherwise it resolves it
    /// once through Options.GetTypeInfo, casts it to the generic type, and stores it so later reads
    /// skip the lookup.
    /// </summary>
    public JsonTypeInfo<FilterOptions> FilterOptions => _FilterOptions ?? (_FilterOptions = (JsonTypeInfo<FilterOptions>)Options.GetTypeInfo(typeof(FilterOptions)));

    /// <summary>
    /// Follows the same steps as Create_DivergenceSlitOptions. A runtime custom converter found in
    /// options wins; otherwise object metadata is built from the FilterOptions creator, property
    /// initializer, parameter initializer and serialize handler.
    /// </summary>
    private JsonTypeInfo<FilterOptions> Create_FilterOptions(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions> jsonTypeInfo))
        {
            JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions> objectInfo = new JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>
            {
                // As above, ObjectCreator is null, so FilterOptions is only built through the
                // argument-array lambda, which sets its init-only properties in one object
                // initializer.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions()
                {
                    // The argument slots mix types: a bool at 0, a string for Material at 1,
                    // doubles at 2 to 4 and 6, and a second bool, HasDistance, at 5. The indices
                    // must agree with FilterOptionsCtorParamInit or the casts fail or misassign.
                    IsOn = (bool)args[0],
                    Material = (string)args[1],
                    ThicknessMm = (double)args[2],
                    MuKAlphaPerMm = (double)args[3],
                    MuKBetaPerMm = (double)args[4],
                    HasDistance = (bool)args[5],
                    DistanceToAxisMm = (double)args[6],
                },
                PropertyMetadataInitializer = _ => FilterOptionsPropInit(options),
                ConstructorParameterMetadataInitializer = FilterOptionsCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = FilterOptionsSerializeHandler,
            };
            // Builds the FilterOptions metadata from the values above together with the options
            // passed into this method.
            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>(options, objectInfo);
            // Number handling is left unset here, so the options decide how numbers are treated.
            jsonTypeInfo.NumberHandling = null;
        }

        // Applied on both paths, as for DivergenceSlitOptions, so the returned metadata always
        // names this context as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
#pragma warning restore CS0618

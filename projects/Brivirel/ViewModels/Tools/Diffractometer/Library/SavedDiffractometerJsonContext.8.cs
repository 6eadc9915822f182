/*
 * Supplies System.Text.Json metadata for IncidentOpticsOptions, plus a cached accessor for
 * MaskOptions, inside a JsonSerializerContext partial class. Create_IncidentOpticsOptions returns
 * the type info of a converter registered at run time when one exists. Otherwise it assembles
 * object metadata from three pieces: IncidentOpticsOptionsPropInit for the eight properties,
 * IncidentOpticsOptionsCtorParamInit for the eight matching initializer parameters, and
 * IncidentOpticsOptionsSerializeHandler for direct writing. Reading builds the object in one step
 * from an argument array, because its properties take values only at initialization. Writing emits
 * the eight members in a fixed order and hands each value to the serialize handler for its own
 * type.
 */
#nullable disable

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    internal sealed partial class SavedDiffractometerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Resolves and caches the MaskOptions type info on first use: the first get asks
        /// Options.GetTypeInfo and stores the cast result in _MaskOptions. Later gets return the
        /// stored object, because ??= assigns only while the field is null.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions> MaskOptions
        {
            get => _MaskOptions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions));
        }

        /// <summary>
        /// Builds the IncidentOpticsOptions type info for the options being configured. Both paths
        /// through this method end with this context set as the originating resolver.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions> Create_IncidentOpticsOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter for IncidentOpticsOptions supplied through the options at run time takes
            // precedence. When one is found, jsonTypeInfo already wraps it and the object metadata
            // below is never built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions> jsonTypeInfo))
            {
                // ObjectCreator is null, so there is no parameterless path. Reading first gathers
                // all eight member values, then passes them to the parameterized creator, whose
                // args indexes follow the Position values in IncidentOpticsOptionsCtorParamInit;
                // for example, args[2] is cast to MaskOptions and assigned to Mask. Property
                // metadata is produced lazily by the initializer lambda, which captures the
                // options argument and ignores the context it is given.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static (object[] args) => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions { DivergenceSlit = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)args[0], AntiScatterSlit = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions)args[1], Mask = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions)args[2], Soller = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions)args[3], Filter = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions)args[4], Monochromator = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions)args[5], Mirror = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions)args[6], Collimator = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.CollimatorOptions)args[7] },
                    PropertyMetadataInitializer = (global::System.Text.Json.Serialization.JsonSerializerContext _) => IncidentOpticsOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = IncidentOpticsOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = IncidentOpticsOptionsSerializeHandler
                };

                // CreateObjectInfo joins the creators, the property and parameter initializers and
                // the serialize handler into one type info. NumberHandling is then reset to
                // default, so no type-level rule for quoted numbers applies.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = default;
            }

            // Set on both the converter path and the object path, which ties the returned metadata
            // to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the eight init-only properties of IncidentOpticsOptions, with one
        /// JsonPropertyInfoValues block per property. Each block has a static getter that casts the
        /// boxed instance and reads the member. Every setter throws, because the members cannot be
        /// assigned after construction; values reach the object through the parameterized creator
        /// instead, matched by name to the parameters in IncidentOpticsOptionsCtorParamInit.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] IncidentOpticsOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length 8 must equal the number of blocks filled below and the number of
            // constructor parameters declared in IncidentOpticsOptionsCtorParamInit.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            // DivergenceSlit goes at index 0. Because JsonPropertyName is null, its JSON name
            // comes from PropertyName, passed through any naming policy set on the options.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>()
            {
                // These flags describe a public, non-virtual CLR property with no custom
                // converter, no JsonInclude, no extension-data role and the default ignore
                // condition; the same set repeats in every block below.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).DivergenceSlit,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "DivergenceSlit",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"DivergenceSlit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            // CreatePropertyInfo turns the values into a JsonPropertyInfo bound to these options.
            // Setting IsGetNullable and IsSetNullable to false marks the member as non-nullable,
            // which the serializer enforces when the options ask it to respect nullable
            // annotations, rejecting a null value on write or read.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            // Index 1 carries AntiScatterSlit. Its type, IncidentAntiScatterSlitOptions, does not
            // share the property's name, so the AttributeProviderFactory lookup passes that type
            // explicitly as the expected return type.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).AntiScatterSlit,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "AntiScatterSlit",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"AntiScatterSlit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            // Index 2 is Mask, typed MaskOptions, the same type whose cached metadata the
            // MaskOptions accessor above returns.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).Mask,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Mask",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"Mask", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            // Index 3 is Soller. Here, as in each block, AttributeProviderFactory looks the
            // property up by name with public and non-public instance binding, and runs only when
            // attribute data is requested.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).Soller,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Soller",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"Soller", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
            properties[3].IsGetNullable = false;
            properties[3].IsSetNullable = false;

            // Index 4 is Filter. The index order matches both the write order in
            // IncidentOpticsOptionsSerializeHandler and the Position values of the constructor
            // parameters.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).Filter,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Filter",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"Filter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            // Index 5 is Monochromator. Its Converter is left null, so the serializer resolves a
            // converter for MonochromatorOptions from the options.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).Monochromator,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Monochromator",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"Monochromator", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            // Index 6 is Mirror. Like every setter here, its setter throws
            // InvalidOperationException if called, because the property is init-only.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).Mirror,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Mirror",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"Mirror", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            // Index 7 is Collimator, the last slot; once it is stored, all eight entries of the
            // array are filled.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.CollimatorOptions>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                Converter = null,
                Getter = static (object obj) => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions)obj).Collimator,
                Setter = static (object obj, global::Brivirel.ViewModels.Tools.Diffractometer.Options.CollimatorOptions value) => throw new global::System.InvalidOperationException(@"Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Collimator",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions).GetProperty(@"Collimator", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.CollimatorOptions), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info7);
            properties[7].IsGetNullable = false;
            properties[7].IsSetNullable = false;

            // The filled array goes back to the PropertyMetadataInitializer lambda in
            // Create_IncidentOpticsOptions.
            return properties;
        }

        /// <summary>
        /// Writes an IncidentOpticsOptions straight to the Utf8JsonWriter without consulting
        /// property metadata. It emits one key per member, from DivergenceSlit through Collimator,
        /// in a fixed order, taking the key names from the PropName_ members. Each value is
        /// delegated to the serialize handler for its own type, so nested options objects come out
        /// inside this one.
        /// </summary>
        private void IncidentOpticsOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions value)
        {
            // A null instance becomes the JSON literal null, and no object start is written, which
            // keeps the writer's nesting balanced.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // Each WritePropertyName below is followed directly by one nested handler call that
            // supplies that property's value. Reordering the pairs changes the key order in the
            // output but not its content.
            writer.WriteStartObject();

            writer.WritePropertyName(PropName_DivergenceSlit);
            DivergenceSlitOptionsSerializeHandler(writer, value.DivergenceSlit);

            writer.WritePropertyName(PropName_AntiScatterSlit);
            IncidentAntiScatterSlitOptionsSerializeHandler(writer, value.AntiScatterSlit);

            // Mask uses MaskOptionsSerializeHandler, the same writer used wherever MaskOptions
            // appears on its own.
            writer.WritePropertyName(PropName_Mask);
            MaskOptionsSerializeHandler(writer, value.Mask);

            writer.WritePropertyName(PropName_Soller);
            SollerOptionsSerializeHandler(writer, value.Soller);

            writer.WritePropertyName(PropName_Filter);
            FilterOptionsSerializeHandler(writer, value.Filter);

            writer.WritePropertyName(PropName_Monochromator);
            MonochromatorOptionsSerializeHandler(writer, value.Monochromator);

            // Mirror and Collimator come last, matching indexes 6 and 7 of the property metadata.
            writer.WritePropertyName(PropName_Mirror);
            MirrorOptionsSerializeHandler(writer, value.Mirror);

            writer.WritePropertyName(PropName_Collimator);
            CollimatorOptionsSerializeHandler(writer, value.Collimator);

            // Closes the object opened by WriteStartObject. The two calls must stay paired, or the
            // writer reports an invalid structure when its validation is enabled.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Declares the eight values the parameterized creator receives, in Position order 0 to 7.
        /// IsMemberInitializer marks each as an object-initializer member rather than a true
        /// constructor argument, so the serializer matches incoming JSON properties to them by Name
        /// and fills args before creating the instance. IsNullable false marks each one as
        /// non-nullable.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] IncidentOpticsOptionsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Each Name must equal a property name in IncidentOpticsOptionsPropInit, and each
                // Position must equal the args index cast in Create_IncidentOpticsOptions. For
                // example, moving Mask to Position 3 would hand a MaskOptions value to the
                // SollerOptions cast, which throws InvalidCastException.
                Name = "DivergenceSlit",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AntiScatterSlit",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Mask",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Soller",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SollerOptions),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Filter",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Monochromator",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Mirror",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Collimator",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.CollimatorOptions),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };
    }
}

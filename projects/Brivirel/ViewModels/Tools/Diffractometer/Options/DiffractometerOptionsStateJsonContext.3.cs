/*
 * Supplies System.Text.Json contracts and direct write paths for the diffractometer options types,
 * so they can be written and read through precomputed getters and creators. Each public
 * JsonTypeInfo property asks the context's Options for its contract once and caches it. That
 * request ends in a Create_ method, which either adopts a converter registered on the options at
 * runtime or builds metadata from a PropInit table, a CtorParamInit table and a SerializeHandler.
 * Writing runs top-down: the state handler emits one object whose eight members are written by
 * their own handlers, and the slit handler sends its enum through the cached DivergenceSlitKind
 * contract. Reading must go through the args-array creators because every property setter throws,
 * so parameter positions have to match the indices those creators cast.
 */
namespace Brivirel.ViewModels.Tools.Diffractometer.Options
{
    internal sealed partial class DiffractometerOptionsStateJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes a whole options state as one JSON object with eight members, in a fixed order
        /// from Goniometer to Schematic. The object framing and property names are written here,
        /// and each member value is handed to that member type's own handler.
        /// </summary>
        private void DiffractometerOptionsStateSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractometerOptionsState? value)
        {
            // A null state becomes a bare JSON null with no object braces, so the caller's
            // property still gets a valid value and nothing else is written.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The name is written first and the nested handler then writes only the value, so it
            // lands directly after its name. For example, the Source handler's output becomes the
            // value of the Source property. Each nested handler chooses how to write its value,
            // null included.
            writer.WritePropertyName(PropName_Goniometer);
            GoniometerOptionsSerializeHandler(writer, value.Goniometer);
            writer.WritePropertyName(PropName_Source);
            SourceOptionsSerializeHandler(writer, value.Source);
            writer.WritePropertyName(PropName_IncidentOptics);
            IncidentOpticsOptionsSerializeHandler(writer, value.IncidentOptics);
            writer.WritePropertyName(PropName_Sample);
            SampleOptionsSerializeHandler(writer, value.Sample);
            writer.WritePropertyName(PropName_DiffractedOptics);
            DiffractedOpticsOptionsSerializeHandler(writer, value.DiffractedOptics);
            writer.WritePropertyName(PropName_Detector);
            DetectorOptionsSerializeHandler(writer, value.Detector);
            writer.WritePropertyName(PropName_Scan);
            ScanOptionsSerializeHandler(writer, value.Scan);
            writer.WritePropertyName(PropName_Schematic);
            SchematicOptionsSerializeHandler(writer, value.Schematic);

            // Closes the object opened before Goniometer. Every WriteStartObject needs a matching
            // WriteEndObject, or the writer's output is not a complete JSON document.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the eight values that reading collects for the state object, one per nested
        /// options member. Position is the index into the args array that the creator reads, so
        /// each entry must keep the same number as its member's slot there. IsMemberInitializer
        /// marks these entries as object-initializer members rather than real constructor
        /// arguments.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] DiffractometerOptionsStateCtorParamInit() =>
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // Name is matched against incoming JSON property names to pick the args slot.
                    // Here Goniometer goes to slot 0, and IsNullable false marks that the
                    // parameter type is a non-nullable reference.
                    Name = "Goniometer",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Source",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceOptions),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "IncidentOptics",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Sample",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SampleOptions),
                    Position = 3,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "DiffractedOptics",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DiffractedOpticsOptions),
                    Position = 4,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Detector",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DetectorOptions),
                    Position = 5,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Scan",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.ScanOptions),
                    Position = 6,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Schematic",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SchematicOptions),
                    Position = 7,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind> DivergenceSlitKind
        {
            // The first read asks Options.GetTypeInfo for the enum's contract, and the ??= keeps
            // it in the backing field. Later reads return that same instance without another
            // lookup. The slit handler passes this contract to JsonSerializer when it writes Kind.
            get => _DivergenceSlitKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind));
        }

        /// <summary>
        /// Builds the contract for the DivergenceSlitKind enum, which is a plain value with no
        /// properties or constructor data.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind> Create_DivergenceSlitKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options carry a converter for DivergenceSlitKind that was added at runtime,
            // that converter's contract is used as is, and the string converter below is never
            // built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind> jsonTypeInfo))
            {
                // With no runtime converter, the enum gets JsonStringEnumConverter, so values are
                // written and read as member names rather than numbers. ExpandConverter lets the
                // library adapt or check the converter against the options before it is used.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>(), options, true);
                // CreateValueInfo wraps the converter as a value contract, so the converter alone
                // decides how the enum is read and written.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>(options, converter);
            }

            // Both branches stamp this context as the originating resolver, so the contract is
            // tied to this context even when it came from a runtime converter.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions> DivergenceSlitOptions
        {
            // Lazily resolves and caches the DivergenceSlitOptions contract through the options,
            // in the same way as the enum property above.
            get => _DivergenceSlitOptions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions));
        }

        /// <summary>
        /// Builds the object contract for DivergenceSlitOptions. Reading creates the object from
        /// seven collected values, and writing uses DivergenceSlitOptionsSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions> Create_DivergenceSlitOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered at runtime for DivergenceSlitOptions takes over the whole
            // type. The property tables and handler below are then not used.
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions> jsonTypeInfo))
            {
                // Collects the pieces of an object contract: how to create the object, where its
                // property and parameter metadata come from, and how to write it.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>
                {
                    // With no parameterless creator, every read goes through the args-based
                    // creator on the next line. The values are first gathered by parameter
                    // position and then applied in one object initializer. For example, args[2] is
                    // cast to double and becomes ApertureDeg because ApertureDeg has Position 2.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions(){IsOn = (bool)args[0], Kind = (global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind)args[1], ApertureDeg = (double)args[2], IlluminatedLengthMm = (double)args[3], MaxApertureDeg = (double)args[4], ReferenceFixedApertureDeg = (double)args[5], DistanceToAxisMm = (double)args[6]},
                    PropertyMetadataInitializer = _ => DivergenceSlitOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = DivergenceSlitOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = DivergenceSlitOptionsSerializeHandler,
                };

                // CreateObjectInfo combines the creator, lazy metadata initializers and write
                // handler into the contract the serializer uses for this type.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions>(options, objectInfo);
                // With no type-level number handling, the number handling set on the options
                // applies to this type's double and bool members.
                jsonTypeInfo.NumberHandling = null;
            }

            // Records this context as the resolver that produced the contract, on both the
            // runtime-converter path and the built path.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns property metadata for the seven DivergenceSlitOptions members, each with a typed
        /// getter, a throwing setter and a lazy attribute lookup. These entries are used when the
        /// library works from metadata rather than from the write handler, and they supply the
        /// property names that incoming JSON is matched against.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] DivergenceSlitOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of entries filled below. A slot left unset
            // would stay null in the returned array.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            // IsOn is described as a public, non-virtual bool property with no custom converter,
            // ignore condition or number handling, so the options' defaults apply to it.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                // The getter casts the boxed object back to DivergenceSlitOptions and reads the
                // property. The setter always throws, because the property can only be set in an
                // object initializer, and reading supplies it through the creator's args instead.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).IsOn,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "IsOn",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("IsOn", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Turns the raw values into a JsonPropertyInfo bound to these options and stores it in
            // slot 0. The slot order here is separate from the args positions used by the creator.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            // Kind is described with its enum type and no property-level converter, so its reads
            // and writes go through the DivergenceSlitKind contract.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).Kind,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "Kind",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("Kind", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // Kind's property info goes into slot 1 of the array.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind>(options, info1);

            // ApertureDeg is a double, and its JSON name is taken from PropertyName because
            // JsonPropertyName is null.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).ApertureDeg,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ApertureDeg",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("ApertureDeg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // ApertureDeg's property info goes into slot 2.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            // IlluminatedLengthMm follows the same pattern as the other double members, with a
            // cast getter and a throwing setter.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).IlluminatedLengthMm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "IlluminatedLengthMm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("IlluminatedLengthMm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // IlluminatedLengthMm's property info goes into slot 3.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info3);

            // MaxApertureDeg is another double member. The AttributeProviderFactory looks the
            // property up by name and type only when attributes are requested.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).MaxApertureDeg,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "MaxApertureDeg",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("MaxApertureDeg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // MaxApertureDeg's property info goes into slot 4.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info4);

            // ReferenceFixedApertureDeg is a double member set up the same way as the three before
            // it.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).ReferenceFixedApertureDeg,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "ReferenceFixedApertureDeg",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("ReferenceFixedApertureDeg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // ReferenceFixedApertureDeg's property info goes into slot 5.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info5);

            // DistanceToAxisMm is the last of the seven members and also a double.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions)obj).DistanceToAxisMm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
                PropertyName = "DistanceToAxisMm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions).GetProperty("DistanceToAxisMm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            // DistanceToAxisMm fills slot 6, the last slot of the seven-element array.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info6);

            // The returned array holds one entry for each of the seven properties, with every slot
            // set.
            return properties;
        }

        /// <summary>
        /// Writes a DivergenceSlitOptions value directly, with no per-property metadata lookup.
        /// Names come from the PropName_ fields rather than from the PropertyName strings in the
        /// metadata table.
        /// </summary>
        private void DivergenceSlitOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitOptions? value)
        {
            // A null options object is written as a JSON null so the enclosing property still has
            // a value.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Opens the object that the seven members are written into, in declaration order.
            writer.WriteStartObject();

            // WriteBoolean writes the name and a true or false literal in one call.
            writer.WriteBoolean(PropName_IsOn, value.IsOn);
            // Kind is the only member whose name and value are written separately, because its
            // value goes through the serializer instead of a writer primitive.
            writer.WritePropertyName(PropName_Kind);
            // Passing the cached DivergenceSlitKind contract routes the enum through the string
            // enum converter, or through a runtime converter if the options have one. Under the
            // string converter, Kind is written as a JSON string rather than a number.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, DivergenceSlitKind);
            // WriteNumber writes the double as a JSON number. Utf8JsonWriter rejects NaN and
            // infinities with an ArgumentException, so a non-finite value stops the write here.
            writer.WriteNumber(PropName_ApertureDeg, value.ApertureDeg);
            writer.WriteNumber(PropName_IlluminatedLengthMm, value.IlluminatedLengthMm);
            writer.WriteNumber(PropName_MaxApertureDeg, value.MaxApertureDeg);
            writer.WriteNumber(PropName_ReferenceFixedApertureDeg, value.ReferenceFixedApertureDeg);
            // DistanceToAxisMm is the last member written. Any non-finite value among the doubles
            // above stops the write before this point.
            writer.WriteNumber(PropName_DistanceToAxisMm, value.DistanceToAxisMm);

            // Closes the object opened above, leaving the writer ready for the next token of the
            // caller's document.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Maps the seven JSON members onto args positions 0 to 6 for the DivergenceSlitOptions
        /// creator. Each Position must equal the index that the creator casts, so Kind must stay at
        /// 1, where it is cast to DivergenceSlitKind. Swapping two entries would make the creator's
        /// cast fail or put values on the wrong property.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] DivergenceSlitOptionsCtorParamInit() =>
            new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
            {
                new()
                {
                    // IsOn takes slot 0 and is cast to bool by the creator. Like every entry here,
                    // it is a member initializer and non-nullable.
                    Name = "IsOn",
                    ParameterType = typeof(bool),
                    Position = 0,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "Kind",
                    ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.DivergenceSlitKind),
                    Position = 1,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "ApertureDeg",
                    ParameterType = typeof(double),
                    Position = 2,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "IlluminatedLengthMm",
                    ParameterType = typeof(double),
                    Position = 3,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "MaxApertureDeg",
                    ParameterType = typeof(double),
                    Position = 4,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "ReferenceFixedApertureDeg",
                    ParameterType = typeof(double),
                    Position = 5,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
                new()
                {
                    Name = "DistanceToAxisMm",
                    ParameterType = typeof(double),
                    Position = 6,
                    IsNullable = false,
                    IsMemberInitializer = true,
                },
            };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions> FilterOptions
        {
            // Resolves the FilterOptions contract through the options once and caches it in its
            // backing field.
            get => _FilterOptions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions));
        }

        /// <summary>
        /// Builds the FilterOptions contract with the same shape as DivergenceSlitOptions: a
        /// runtime-converter check first, then an args-based creator.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions> Create_FilterOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A runtime converter registered for FilterOptions replaces everything built below.
            if (!TryGetTypeInfoForRuntimeCustomConverter(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions> jsonTypeInfo))
            {
                // Gathers the FilterOptions creator, its property and parameter initializers, and
                // its write handler.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>
                {
                    // Seven args are cast by position into the object initializer. Material at
                    // args[1] is a string and the others are bool or double, so
                    // FilterOptionsCtorParamInit must give the same positions.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions(){IsOn = (bool)args[0], Material = (string)args[1], ThicknessMm = (double)args[2], MuKAlphaPerMm = (double)args[3], MuKBetaPerMm = (double)args[4], HasDistance = (bool)args[5], DistanceToAxisMm = (double)args[6]},
                    PropertyMetadataInitializer = _ => FilterOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = FilterOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = FilterOptionsSerializeHandler,
                };

                // Combines the FilterOptions pieces into an object contract bound to these
                // options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.FilterOptions>(options, objectInfo);
                // Leaves number handling to the options, the same as for DivergenceSlitOptions.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the FilterOptions contract's origin on both paths before
            // returning it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}

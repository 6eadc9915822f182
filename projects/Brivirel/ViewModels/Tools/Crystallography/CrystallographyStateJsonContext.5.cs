/*
 * Supplies System.Text.Json metadata for two settings types, CrystallographyCustomizations and
 * CrystallographyState, as part of a partial JsonSerializerContext. For each type, a Create_
 * method first lets a converter registered on the options take over. Otherwise it describes the
 * object so that reading collects every JSON value into an argument array and then builds the
 * instance in a single object initializer, because the properties only take values at
 * construction. Property metadata comes lazily from a PropInit method and parameter metadata from
 * a CtorParamInit method. Writing goes through a handler that emits members directly and passes
 * nested values to their own serialize handlers.
 */
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable IL2026
#pragma warning disable IL3050
#pragma warning disable SYSLIB1220
#pragma warning disable SYSLIB1222

namespace Brivirel.ViewModels.Tools.Crystallography
{
    internal sealed partial class CrystallographyStateJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Returns the type info for CrystallographyCustomizations under the given options, either
        /// taken from a runtime custom converter or built from the metadata below.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations> Create_CrystallographyCustomizations(global::System.Text.Json.JsonSerializerOptions options)
        {
            // When the options hold a converter for this type, this call yields that converter's
            // type info and the object description below is skipped, so the converter alone
            // decides how the JSON looks.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations> jsonTypeInfo))
            {
                // Describes how to create, inspect and write the object; nothing here runs until
                // the serializer asks for construction, properties or a write.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations>
                {
                    // With no parameterless creator, the reader cannot create an empty instance
                    // and set properties one by one, which the throwing setters would forbid
                    // anyway. It must buffer all five values and call the parameterized creator.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations()
                    {
                        // Each args index equals the Position of the same name in
                        // CrystallographyCustomizationsCtorParamInit. If the two sides fall out of
                        // step, a value lands on the wrong property: for example, a bool at index
                        // 0 would fail the cast to View with an InvalidCastException.
                        View = (global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyViewChoices?)args[0],
                        Structures = (global::System.Collections.Generic.Dictionary<string, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyStructureCustomization>)args[1],
                        Window = (global::Brivirel.ViewModels.Base.DetachedWindowPlacement?)args[2],
                        StructureFocused = (bool)args[3],
                        StructureDetached = (bool)args[4]
                    },
                    PropertyMetadataInitializer = _ => CrystallographyCustomizationsPropInit(options),
                    ConstructorParameterMetadataInitializer = CrystallographyCustomizationsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CrystallographyCustomizationsSerializeHandler
                };

                // CreateObjectInfo pairs the options with this description.
                // PropertyMetadataInitializer is a lambda that captures options, so
                // CrystallographyCustomizationsPropInit runs only when property metadata is first
                // needed.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling means this type adds no override, and the options' own
                // number handling applies.
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both the converter path and the metadata path, so the returned info always
            // reports this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds one property info per init-only property, in declaration order. Getters read the
        /// live value when writing, and every setter throws, so deserialized values can only arrive
        /// through the creator in Create_CrystallographyCustomizations.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CrystallographyCustomizationsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The length of five matches the five properties and the five constructor parameters;
            // adding a property means growing this array and the args indices together.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            // View is typed as CrystallographyViewChoices without Nullable<>, so the "?" in the
            // creator's cast is a nullable reference annotation and null is a valid value.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyViewChoices>
            {
                // The setter throws InvalidOperationException because the property is init-only;
                // any code path that tries to assign after construction fails at run time instead
                // of silently writing.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations)obj).View,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "View",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations).GetProperty("View", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyViewChoices), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // CreatePropertyInfo binds the values to the options, so naming policy and ignore
            // rules from the options are applied to "View" here.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);


            // Structures maps string keys to per-structure customizations, and the JSON form is an
            // object whose property names are those keys.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyStructureCustomization>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations)obj).Structures,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Structures",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations).GetProperty("Structures", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::System.Collections.Generic.Dictionary<string, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyStructureCustomization>), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Only this property is marked non-nullable both ways, matching its non-nullable
            // declaration; the other reference-typed properties keep the defaults.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            // When the options enforce nullable annotations, writing an instance whose Structures
            // is null is rejected instead of emitting null.
            properties[1].IsGetNullable = false;
            // Under the same option, reading a JSON null for Structures is rejected, so a loaded
            // object never holds a null dictionary from explicit null input.
            properties[1].IsSetNullable = false;

            // Window is a DetachedWindowPlacement that may be null, as the creator's cast shows,
            // and it is written only when present.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Brivirel.ViewModels.Base.DetachedWindowPlacement>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations)obj).Window,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Window",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations).GetProperty("Window", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Stored at index 2, matching Window's Position 2 among the constructor parameters.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            // StructureFocused is a plain bool, so the creator unboxes args[3] with a non-nullable
            // cast.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations)obj).StructureFocused,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StructureFocused",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations).GetProperty("StructureFocused", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // Stored at index 3, the same slot as StructureFocused's Position.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            // StructureDetached mirrors StructureFocused and fills the last slot, index 4.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations)obj).StructureDetached,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StructureDetached",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations).GetProperty("StructureDetached", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null)
            };
            // This fills the final slot, so every one of the five entries is set before the array
            // is returned.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            // The serializer takes ownership of this array for the lifetime of the type info.
            return properties;
        }

        /// <summary>
        /// Writes the object without consulting property metadata. Example: View null, Structures
        /// holding two entries, Window null, StructureFocused true and StructureDetached false
        /// produce {"Structures":{...},"StructureFocused":true,"StructureDetached":false}.
        /// </summary>
        private void CrystallographyCustomizationsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations? value)
        {
            // A null instance becomes a JSON null literal and no object braces are written.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Opens the object; every path below reaches WriteEndObject, so the writer stays
            // balanced.
            writer.WriteStartObject();

            // Each property is read once into a local, so the null check and the write see the
            // same value.
            var __value_View = value.View;
            // A null View is left out entirely instead of being written as null, and readers then
            // see the property as absent.
            if (__value_View != null)
            {
                writer.WritePropertyName(PropName_View);
                // Nested values are written by the handler for their own type, keeping the whole
                // write on the same direct path.
                CrystallographyViewChoicesSerializeHandler(writer, __value_View);
            }

            // The same skip-if-null rule applies to Structures, even though its metadata marks it
            // non-nullable.
            var __value_Structures = value.Structures;
            if (__value_Structures != null)
            {
                writer.WritePropertyName(PropName_Structures);
                // The dictionary handler writes each string key as a property name and each
                // customization as its value.
                DictionaryStringCrystallographyStructureCustomizationSerializeHandler(writer, __value_Structures);
            }

            var __value_Window = value.Window;
            // A null Window is skipped, just as View and Structures are.
            if (__value_Window != null)
            {
                writer.WritePropertyName(PropName_Window);
                DetachedWindowPlacementSerializeHandler(writer, __value_Window);
            }

            // The bools have no null state, so both are always written, and false appears in the
            // output too.
            writer.WriteBoolean(PropName_StructureFocused, value.StructureFocused);

            writer.WriteBoolean(PropName_StructureDetached, value.StructureDetached);
            // Closes the object opened above.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the five values the creator consumes. IsMemberInitializer marks them as
        /// init-only properties rather than real constructor parameters, since the constructor
        /// found reflectively takes no arguments.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] CrystallographyCustomizationsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Names equal the PropertyName values, which is how incoming JSON members are
                // bound to argument slots; IsNullable true allows null for View and Window only.
                Name = "View",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyViewChoices),
                Position = 0,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Structures",
                ParameterType = typeof(global::System.Collections.Generic.Dictionary<string, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyStructureCustomization>),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Window",
                ParameterType = typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement),
                Position = 2,
                IsNullable = true,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "StructureFocused",
                ParameterType = typeof(bool),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "StructureDetached",
                ParameterType = typeof(bool),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };
        /// <summary>
        /// The JsonTypeInfo for <see cref="global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState"/>.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState> CrystallographyState => _CrystallographyState ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState));

        /// <summary>
        /// Builds the type info for CrystallographyState in the same way, with twenty-six init-only
        /// values gathered into an argument array before one object initializer runs.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState> Create_CrystallographyState(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered on the options for CrystallographyState takes over here too,
            // bypassing the description below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState> jsonTypeInfo))
            {
                // Serialization goes through CrystallographyStateSerializeHandler, and reading
                // goes through the parameterized creator.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState>
                {
                    // Without a parameterless creator, every value must be buffered before the
                    // instance exists.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState()
                    {
                        // Indices 0 to 25 must match the Position values in
                        // CrystallographyStateCtorParamInit. Only
                        // RememberCustomizationsBetweenSessions unboxes as a non-nullable bool;
                        // the rest accept null, as in RepeatA through (int?)args[12].
                        RememberCustomizationsBetweenSessions = (bool)args[0],
                        Customizations = (global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations?)args[1],
                        CellText = (string?)args[2],
                        Source = (global::Brivirel.ViewModels.Tools.Crystallography.CrystalSourceKind?)args[3],
                        PresetKey = (string?)args[4],
                        SourceLabel = (string?)args[5],
                        IsEdited = (bool?)args[6],
                        PowderPackingFraction = (double?)args[7],
                        DeclaredDensity = (double?)args[8],
                        Radiation = (string?)args[9],
                        TwoTheta = (double?)args[10],
                        Style = (string?)args[11],
                        RepeatA = (int?)args[12],
                        RepeatB = (int?)args[13],
                        RepeatC = (int?)args[14],
                        ShowBoundaryAtoms = (bool?)args[15],
                        CompleteCoordination = (bool?)args[16],
                        ShowLabels = (bool?)args[17],
                        BallScale = (double?)args[18],
                        IsPerspective = (bool?)args[19],
                        IsSphere = (bool?)args[20],
                        SphereRadius = (double?)args[21],
                        SphereCenterX = (double?)args[22],
                        SphereCenterY = (double?)args[23],
                        SphereCenterZ = (double?)args[24],
                        MaxBondLength = (double?)args[25]
                    },
                    PropertyMetadataInitializer = _ => CrystallographyStatePropInit(options),
                    ConstructorParameterMetadataInitializer = CrystallographyStateCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = CrystallographyStateSerializeHandler
                };

                // CrystallographyStatePropInit is deferred in the same way as the customizations'
                // property metadata, running only when first needed.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling leaves number handling for all the double and int values
                // to the options.
                jsonTypeInfo.NumberHandling = null;
            }

            // Marks this context as the resolver on both paths, so callers can trace the info back
            // to it.
            jsonTypeInfo.OriginatingResolver = this;
            // The caller receives either the converter-backed info or the newly built metadata.
            return jsonTypeInfo;
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore IL2026
#pragma warning restore IL3050
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

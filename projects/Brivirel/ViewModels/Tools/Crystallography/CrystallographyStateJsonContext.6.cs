/*
 * Part of a JsonSerializerContext that gives System.Text.Json the metadata for
 * CrystallographyStructureCustomization and CrystallographyViewChoices, and writes
 * CrystallographyState and CrystallographyStructureCustomization straight to a Utf8JsonWriter.
 * Each type gets a cached public property that asks Options for its type info, and a Create_
 * method that builds that info when the options request it. The Create_ method combines a creator
 * lambda, a property table, a constructor-parameter table and a serialize handler. The creator
 * fills init-only members from an args array. The serialize handlers skip null members and pass
 * nested objects to the handler for their own type. Each parameter table lists members in the
 * order its handler writes them, and its Position values are the args indexes the creator reads.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Brivirel.ViewModels.Tools.Crystallography {

    internal sealed partial class CrystallographyStateJsonContext: JsonSerializerContext, IJsonTypeInfoResolver {
        /// <summary>
        /// Writes a CrystallographyState as one JSON object. A null state becomes a JSON null.
        /// RememberCustomizationsBetweenSessions is always written, and every other member is
        /// written only when non-null, so an absent property in the output stands for null, not a
        /// default value. For example, a state with the flag false and only CellText set produces
        /// an object with exactly two properties.
        /// </summary>
        private void CrystallographyStateSerializeHandler(Utf8JsonWriter writer, CrystallographyState? value) {
            if (value == null)
            {
                // No object is opened for a null state, so the caller must already have put the
                // writer where a value is expected, such as right after a property name.
                writer.WriteNullValue();
                return;
            }
        
            writer.WriteStartObject();
        
            // Written unconditionally because the member is a plain bool, so false still appears
            // in the output.
            writer.WriteBoolean(PropName_RememberCustomizationsBetweenSessions, value.RememberCustomizationsBetweenSessions);
            CrystallographyCustomizations? __value_Customizations = value.Customizations;
            if (__value_Customizations != null)
            {
                // The property name goes out first, and the nested customizations object is then
                // written by this context's own handler instead of going through
                // JsonSerializer.Serialize.
                writer.WritePropertyName(PropName_Customizations);
                CrystallographyCustomizationsSerializeHandler(writer, __value_Customizations);
            }
        
            string? __value_CellText = value.CellText;
            if (__value_CellText != null)
            {
                writer.WriteString(PropName_CellText, __value_CellText);
            }
        
            CrystalSourceKind? __value_Source = value.Source;
            if (__value_Source != null)
            {
                writer.WritePropertyName(PropName_Source);
                // The source enum is passed to JsonSerializer with the context's nullable-enum
                // type info, so its JSON form is whatever that type info's converter produces.
                // Null was already excluded, so the output is never a JSON null.
                JsonSerializer.Serialize(writer, __value_Source, NullableCrystalSourceKind);
            }
        
            string? __value_PresetKey = value.PresetKey;
            if (__value_PresetKey != null)
            {
                writer.WriteString(PropName_PresetKey, __value_PresetKey);
            }
        
            string? __value_SourceLabel = value.SourceLabel;
            if (__value_SourceLabel != null)
            {
                writer.WriteString(PropName_SourceLabel, __value_SourceLabel);
            }
        
            bool? __value_IsEdited = value.IsEdited;
            if (__value_IsEdited != null)
            {
                writer.WritePropertyName(PropName_IsEdited);
                // Nullable bools and numbers go through the context's nullable type infos. Because
                // null has been filtered out, each write produces a plain true, false or number.
                JsonSerializer.Serialize(writer, __value_IsEdited, NullableBoolean);
            }
        
            double? __value_PowderPackingFraction = value.PowderPackingFraction;
            if (__value_PowderPackingFraction != null)
            {
                writer.WritePropertyName(PropName_PowderPackingFraction);
                // A NaN or infinite value is subject to the options' number handling. Under
                // default handling the serializer rejects such values instead of writing them.
                JsonSerializer.Serialize(writer, __value_PowderPackingFraction, NullableDouble);
            }
        
            double? __value_DeclaredDensity = value.DeclaredDensity;
            if (__value_DeclaredDensity != null)
            {
                writer.WritePropertyName(PropName_DeclaredDensity);
                JsonSerializer.Serialize(writer, __value_DeclaredDensity, NullableDouble);
            }
        
            string? __value_Radiation = value.Radiation;
            if (__value_Radiation != null)
            {
                writer.WriteString(PropName_Radiation, __value_Radiation);
            }
        
            double? __value_TwoTheta = value.TwoTheta;
            if (__value_TwoTheta != null)
            {
                writer.WritePropertyName(PropName_TwoTheta);
                JsonSerializer.Serialize(writer, __value_TwoTheta, NullableDouble);
            }
        
            string? __value_Style = value.Style;
            if (__value_Style != null)
            {
                writer.WriteString(PropName_Style, __value_Style);
            }
        
            int? __value_RepeatA = value.RepeatA;
            if (__value_RepeatA != null)
            {
                writer.WritePropertyName(PropName_RepeatA);
                // Here the repeat counts are nullable and are left out when unset.
                // CrystallographyStructureCustomization is different: its RepeatA, RepeatB and
                // RepeatC are plain ints that are written every time.
                JsonSerializer.Serialize(writer, __value_RepeatA, NullableInt32);
            }
        
            int? __value_RepeatB = value.RepeatB;
            if (__value_RepeatB != null)
            {
                writer.WritePropertyName(PropName_RepeatB);
                JsonSerializer.Serialize(writer, __value_RepeatB, NullableInt32);
            }
        
            int? __value_RepeatC = value.RepeatC;
            if (__value_RepeatC != null)
            {
                writer.WritePropertyName(PropName_RepeatC);
                JsonSerializer.Serialize(writer, __value_RepeatC, NullableInt32);
            }
        
            bool? __value_ShowBoundaryAtoms = value.ShowBoundaryAtoms;
            if (__value_ShowBoundaryAtoms != null)
            {
                writer.WritePropertyName(PropName_ShowBoundaryAtoms);
                JsonSerializer.Serialize(writer, __value_ShowBoundaryAtoms, NullableBoolean);
            }
        
            bool? __value_CompleteCoordination = value.CompleteCoordination;
            if (__value_CompleteCoordination != null)
            {
                writer.WritePropertyName(PropName_CompleteCoordination);
                JsonSerializer.Serialize(writer, __value_CompleteCoordination, NullableBoolean);
            }
        
            bool? __value_ShowLabels = value.ShowLabels;
            if (__value_ShowLabels != null)
            {
                writer.WritePropertyName(PropName_ShowLabels);
                JsonSerializer.Serialize(writer, __value_ShowLabels, NullableBoolean);
            }
        
            double? __value_BallScale = value.BallScale;
            if (__value_BallScale != null)
            {
                writer.WritePropertyName(PropName_BallScale);
                JsonSerializer.Serialize(writer, __value_BallScale, NullableDouble);
            }
        
            bool? __value_IsPerspective = value.IsPerspective;
            if (__value_IsPerspective != null)
            {
                writer.WritePropertyName(PropName_IsPerspective);
                JsonSerializer.Serialize(writer, __value_IsPerspective, NullableBoolean);
            }
        
            bool? __value_IsSphere = value.IsSphere;
            if (__value_IsSphere != null)
            {
                writer.WritePropertyName(PropName_IsSphere);
                JsonSerializer.Serialize(writer, __value_IsSphere, NullableBoolean);
            }
        
            // The radius and each center coordinate are checked separately, so a partly set sphere
            // writes only the coordinates that have values. Readers cannot assume X, Y and Z
            // appear together.
            double? __value_SphereRadius = value.SphereRadius;
            if (__value_SphereRadius != null)
            {
                writer.WritePropertyName(PropName_SphereRadius);
                JsonSerializer.Serialize(writer, __value_SphereRadius, NullableDouble);
            }
        
            double? __value_SphereCenterX = value.SphereCenterX;
            if (__value_SphereCenterX != null)
            {
                writer.WritePropertyName(PropName_SphereCenterX);
                JsonSerializer.Serialize(writer, __value_SphereCenterX, NullableDouble);
            }
        
            double? __value_SphereCenterY = value.SphereCenterY;
            if (__value_SphereCenterY != null)
            {
                writer.WritePropertyName(PropName_SphereCenterY);
                JsonSerializer.Serialize(writer, __value_SphereCenterY, NullableDouble);
            }
        
            double? __value_SphereCenterZ = value.SphereCenterZ;
            if (__value_SphereCenterZ != null)
            {
                writer.WritePropertyName(PropName_SphereCenterZ);
                JsonSerializer.Serialize(writer, __value_SphereCenterZ, NullableDouble);
            }
        
            double? __value_MaxBondLength = value.MaxBondLength;
            if (__value_MaxBondLength != null)
            {
                writer.WritePropertyName(PropName_MaxBondLength);
                JsonSerializer.Serialize(writer, __value_MaxBondLength, NullableDouble);
            }
        
            // Every path past the null check reaches this line, so the object opened at the start
            // is always closed and the writer's depth stays balanced.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Describes CrystallographyState's members as initializer parameters for reading.
        /// Positions 0 to 25 follow the order the serialize handler writes. Only
        /// RememberCustomizationsBetweenSessions is non-nullable, which matches its unconditional
        /// write. IsMemberInitializer = true marks each entry as an object-initializer member
        /// rather than a real constructor argument.
        /// </summary>
        private static JsonParameterInfoValues[] CrystallographyStateCtorParamInit() => [
        new()
        {
            Name = "RememberCustomizationsBetweenSessions",
            ParameterType = typeof(bool),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "Customizations",
            ParameterType = typeof(CrystallographyCustomizations),
            Position = 1,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "CellText",
            ParameterType = typeof(string),
            Position = 2,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "Source",
            ParameterType = typeof(CrystalSourceKind?),
            Position = 3,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "PresetKey",
            ParameterType = typeof(string),
            Position = 4,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "SourceLabel",
            ParameterType = typeof(string),
            Position = 5,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "IsEdited",
            ParameterType = typeof(bool?),
            Position = 6,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "PowderPackingFraction",
            ParameterType = typeof(double?),
            Position = 7,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "DeclaredDensity",
            ParameterType = typeof(double?),
            Position = 8,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "Radiation",
            ParameterType = typeof(string),
            Position = 9,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "TwoTheta",
            ParameterType = typeof(double?),
            Position = 10,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "Style",
            ParameterType = typeof(string),
            Position = 11,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "RepeatA",
            ParameterType = typeof(int?),
            Position = 12,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "RepeatB",
            ParameterType = typeof(int?),
            Position = 13,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "RepeatC",
            ParameterType = typeof(int?),
            Position = 14,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "ShowBoundaryAtoms",
            ParameterType = typeof(bool?),
            Position = 15,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "CompleteCoordination",
            ParameterType = typeof(bool?),
            Position = 16,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "ShowLabels",
            ParameterType = typeof(bool?),
            Position = 17,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "BallScale",
            ParameterType = typeof(double?),
            Position = 18,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "IsPerspective",
            ParameterType = typeof(bool?),
            Position = 19,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "IsSphere",
            ParameterType = typeof(bool?),
            Position = 20,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "SphereRadius",
            ParameterType = typeof(double?),
            Position = 21,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "SphereCenterX",
            ParameterType = typeof(double?),
            Position = 22,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "SphereCenterY",
            ParameterType = typeof(double?),
            Position = 23,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "SphereCenterZ",
            ParameterType = typeof(double?),
            Position = 24,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "MaxBondLength",
            ParameterType = typeof(double?),
            Position = 25,
            IsNullable = true,
            IsMemberInitializer = true
        },

    ];
        /// <summary>
        /// Cached type info for CrystallographyStructureCustomization. The first read asks
        /// Options.GetTypeInfo and stores the result, and later reads return the stored instance.
        /// The cast assumes the options resolve this type to a JsonTypeInfo of exactly this generic
        /// type.
        /// </summary>
        public JsonTypeInfo<CrystallographyStructureCustomization> CrystallographyStructureCustomization {
            get => _CrystallographyStructureCustomization ??= (JsonTypeInfo<CrystallographyStructureCustomization>)Options.GetTypeInfo(typeof(CrystallographyStructureCustomization));
        }

        /// <summary>
        /// Builds the type info when the options ask this context for it. If
        /// TryGetTypeInfoForRuntimeCustomConverter returns true, its result is used unchanged.
        /// Otherwise object metadata is put together here from the creator, the property table, the
        /// parameter table and the serialize handler.
        /// </summary>
        private JsonTypeInfo<CrystallographyStructureCustomization> Create_CrystallographyStructureCustomization(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CrystallographyStructureCustomization>(options, out JsonTypeInfo<CrystallographyStructureCustomization> jsonTypeInfo))
            {
                // ObjectCreator is null because the members are init-only, so the parameterized
                // creator is the only way to build an instance. It reads args by the Positions in
                // CrystallographyStructureCustomizationCtorParamInit: 0 is Appearance, 1 is
                // Camera, and 2 to 4 are the repeat counts. The attribute factory looks up a
                // parameterless instance constructor because these "parameters" are initializer
                // members.
                JsonObjectInfoValues<CrystallographyStructureCustomization> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new CrystallographyStructureCustomization
                    {
                        Appearance = (global::Brivirel.Models.Results.StructureAppearanceEntry?)args[0],
                        Camera = (CrystallographyCameraState?)args[1],
                        RepeatA = (int)args[2],
                        RepeatB = (int)args[3],
                        RepeatC = (int)args[4],
                    },
                    PropertyMetadataInitializer = _ => CrystallographyStructureCustomizationPropInit(options),
                    ConstructorParameterMetadataInitializer = CrystallographyStructureCustomizationCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(CrystallographyStructureCustomization).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, [], null),
                    SerializeHandler = CrystallographyStructureCustomizationSerializeHandler
                };

                // Setting NumberHandling to null leaves number handling for this type to the
                // options, with no type-level override.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CrystallographyStructureCustomization>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Set on both paths, so whichever type info is returned is tied to this context as its
            // resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Builds five property descriptors in declaration order, and each array index matches that
        /// member's parameter Position. Each Getter casts the boxed object to
        /// CrystallographyStructureCustomization, so it must only receive instances of that type.
        /// Every Setter throws InvalidOperationException because the members are init-only. Values
        /// reach them only through the parameterized creator, so any attempt to set a property
        /// after construction fails.
        /// </summary>
        private static JsonPropertyInfo[] CrystallographyStructureCustomizationPropInit(JsonSerializerOptions options)
        {
            JsonPropertyInfo[] properties = new JsonPropertyInfo[5];

            // The AttributeProviderFactory finds Appearance by name and by its
            // Brivirel.Models.Results type. If the property is renamed or retyped, GetProperty
            // returns null and the member's attributes are no longer found.
            var info0 = new JsonPropertyInfoValues<global::Brivirel.Models.Results.StructureAppearanceEntry?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CrystallographyStructureCustomization),
                Converter = null,
                Getter = static obj => ((CrystallographyStructureCustomization)obj).Appearance,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Appearance",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(CrystallographyStructureCustomization).GetProperty("Appearance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(global::Brivirel.Models.Results.StructureAppearanceEntry), [], null)
            };
            // CreatePropertyInfo turns these values into a JsonPropertyInfo bound to these
            // options. Converter = null leaves the converter choice to the options.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<global::Brivirel.Models.Results.StructureAppearanceEntry?>(options, info0);

            var info1 = new JsonPropertyInfoValues<CrystallographyCameraState?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CrystallographyStructureCustomization),
                Converter = null,
                Getter = static obj => ((CrystallographyStructureCustomization)obj).Camera,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Camera",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(CrystallographyStructureCustomization).GetProperty("Camera", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(CrystallographyCameraState), [], null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<CrystallographyCameraState?>(options, info1);

            // RepeatA, RepeatB and RepeatC use non-nullable int descriptors. This matches the
            // (int) casts in the creator and the IsNullable = false parameter entries.
            var info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CrystallographyStructureCustomization),
                Converter = null,
                Getter = static obj => ((CrystallographyStructureCustomization)obj).RepeatA,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RepeatA",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(CrystallographyStructureCustomization).GetProperty("RepeatA", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(int), [], null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);

            var info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CrystallographyStructureCustomization),
                Converter = null,
                Getter = static obj => ((CrystallographyStructureCustomization)obj).RepeatB,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RepeatB",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(CrystallographyStructureCustomization).GetProperty("RepeatB", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(int), [], null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

            var info4 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(CrystallographyStructureCustomization),
                Converter = null,
                Getter = static obj => ((CrystallographyStructureCustomization)obj).RepeatC,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RepeatC",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(CrystallographyStructureCustomization).GetProperty("RepeatC", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, typeof(int), [], null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<int>(options, info4);

            return properties;
        }

        /// <summary>
        /// Writes CrystallographyStructureCustomization as one object. Appearance and Camera are
        /// left out when null and otherwise written by their own type's handlers. The three repeat
        /// counts are always written, so a count of 0 still appears. For example, a value with only
        /// Camera set and repeats 1, 1, 1 yields four properties: Camera, RepeatA, RepeatB and
        /// RepeatC.
        /// </summary>
        private void CrystallographyStructureCustomizationSerializeHandler(Utf8JsonWriter writer, CrystallographyStructureCustomization? value)
        {
            if (value is null)
            {
                // A null value becomes a bare JSON null with no object, the same as in the
                // CrystallographyState handler.
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            global::Brivirel.Models.Results.StructureAppearanceEntry? __value_Appearance = value.Appearance;
            if (__value_Appearance != null)
            {
                // The name is written before calling the nested handler, and that handler supplies
                // the value object for the non-null Appearance.
                writer.WritePropertyName(PropName_Appearance);
                StructureAppearanceEntrySerializeHandler(writer, __value_Appearance);
            }

            CrystallographyCameraState? __value_Camera = value.Camera;
            if (__value_Camera != null)
            {
                writer.WritePropertyName(PropName_Camera);
                CrystallographyCameraStateSerializeHandler(writer, __value_Camera);
            }

            // WriteNumber writes the int directly, so no converter or per-type number handling
            // takes part for these three members.
            writer.WriteNumber(PropName_RepeatA, value.RepeatA);

            writer.WriteNumber(PropName_RepeatB, value.RepeatB);

            writer.WriteNumber(PropName_RepeatC, value.RepeatC);

            writer.WriteEndObject();
        }
        /// <summary>
        /// Parameter table for the creator above, where Position is the args index. Entries 2 to 4
        /// must stay int and non-nullable to match the (int) casts. Changing one side without the
        /// other breaks unboxing when reading.
        /// </summary>
        private static JsonParameterInfoValues[] CrystallographyStructureCustomizationCtorParamInit() => [
        new()
        {
            Name = "Appearance",
            ParameterType = typeof(global::Brivirel.Models.Results.StructureAppearanceEntry),
            Position = 0,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "Camera",
            ParameterType = typeof(CrystallographyCameraState),
            Position = 1,
            IsNullable = true,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "RepeatA",
            ParameterType = typeof(int),
            Position = 2,
            IsNullable = false,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "RepeatB",
            ParameterType = typeof(int),
            Position = 3,
            IsNullable = false,
            IsMemberInitializer = true
        },
        new()
        {
            Name = "RepeatC",
            ParameterType = typeof(int),
            Position = 4,
            IsNullable = false,
            IsMemberInitializer = true
        },

    ];
        /// <summary>
        /// Cached type info for CrystallographyViewChoices, resolved through Options on first read
        /// and reused afterwards, in the same way as the structure-customization property above.
        /// </summary>
        public JsonTypeInfo<CrystallographyViewChoices> CrystallographyViewChoices {
            get => _CrystallographyViewChoices ??= (JsonTypeInfo<CrystallographyViewChoices>)Options.GetTypeInfo(typeof(CrystallographyViewChoices));
        }

        /// <summary>
        /// Uses the same construction pattern as Create_CrystallographyStructureCustomization, for
        /// a type with thirty init-only members. A runtime custom converter found for the type
        /// takes precedence over the metadata built here.
        /// </summary>
        private JsonTypeInfo<CrystallographyViewChoices> Create_CrystallographyViewChoices(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<CrystallographyViewChoices>(options, out JsonTypeInfo<CrystallographyViewChoices> jsonTypeInfo))
            {
                // The creator reads args[0] through args[29] by position, from Style up to
                // Appearance. Every cast is to a nullable or reference type, so a slot left null
                // gives a null member rather than a failed unbox. That differs from the int repeat
                // counts of CrystallographyStructureCustomization.
                JsonObjectInfoValues<CrystallographyViewChoices> objectInfo = new()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new CrystallographyViewChoices
                    {
                        Style = (string?)args[0],
                        RepeatA = (int?)args[1],
                        RepeatB = (int?)args[2],
                        RepeatC = (int?)args[3],
                        ShowBoundaryAtoms = (bool?)args[4],
                        CompleteCoordination = (bool?)args[5],
                        ShowLabels = (bool?)args[6],
                        BallScale = (double?)args[7],
                        IsPerspective = (bool?)args[8],
                        IsSphere = (bool?)args[9],
                        SphereRadius = (double?)args[10],
                        SphereCenterX = (double?)args[11],
                        SphereCenterY = (double?)args[12],
                        SphereCenterZ = (double?)args[13],
                        IsAutomaticBondLength = (bool?)args[14],
                        BondLengthLimit = (double?)args[15],
                        ShowOptions = (bool?)args[16],
                        OptionsTabIndex = (int?)args[17],
                        UVersion = (string?)args[18],
                        ProbabilityLevel = (int?)args[19],
                        DisplacementMagnification = (double?)args[20],
                        PolyhedronOpacity = (double?)args[21],
                        ShowPolyhedronVertices = (bool?)args[22],
                        ShowBondsInsidePolyhedra = (bool?)args[23],
                        ShowVoidSpheres = (bool?)args[24],
                        AnimateThermalMotion = (bool?)args[25],
                        ThermalAmplitude = (double?)args[26],
                        PlaybackRate = (double?)args[27],
                        RepeatIndex = (int?)args[28],
                        Appearance = (global::Brivirel.Models.Results.StructureAppearanceEntry?)args[29],
                    },
                    PropertyMetadataInitializer = _ => CrystallographyViewChoicesPropInit(options),
                    ConstructorParameterMetadataInitializer = CrystallographyViewChoicesCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(CrystallographyViewChoices).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, [], null),
                    SerializeHandler = CrystallographyViewChoicesSerializeHandler
                };

                // The object info built here becomes the type's metadata. Clearing NumberHandling
                // leaves number handling for its numeric members to the options.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<CrystallographyViewChoices>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Set whether the info came from the custom-converter check or was built above, so the
            // returned info always reports this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }

}

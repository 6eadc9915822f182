/*
 * Provides System.Text.Json metadata for DetachedWindowPlacement and CrystallographyCameraState,
 * as part of CrystallographyStateJsonContext. For each type, a property initializer lists the
 * getters and names used for writing. A constructor-parameter table tells the deserializer which
 * positional constructor argument each JSON entry feeds. A serialize handler writes the object
 * directly with a Utf8JsonWriter. Every property setter throws, so reading goes only through the
 * constructor, and property order, parameter positions and creator indexes must stay aligned.
 * Public typed properties fetch JsonTypeInfo objects from Options on first read and cache them in
 * backing fields.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

#pragma warning disable CS0612 // Ignore Type or member is obsolete warnings

namespace Brivirel.ViewModels.Tools.Crystallography
{
    internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the five property descriptors for DetachedWindowPlacement in constructor order:
        /// Width, Height, X, Y, State. Index i here and Position i in
        /// DetachedWindowPlacementCtorParamInit describe the same member. Each descriptor has a
        /// typed getter for writing and a setter that throws, so a deserialized instance can only
        /// receive values through its constructor.
        /// </summary>
        private static JsonPropertyInfo[] DetachedWindowPlacementPropInit(JsonSerializerOptions options)
        {
            // The length must equal the number of descriptors filled below, or a slot would be
            // left null.
            var properties = new JsonPropertyInfo[5];
            // Width is a non-nullable double. NumberHandling null leaves number parsing to the
            // options, and JsonPropertyName null means no explicit JSON name overrides the member
            // name.
            var info0 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Base.DetachedWindowPlacement)obj).Width,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Width",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement).GetProperty("Width", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: System.Array.Empty<Type>(), modifiers: null)
            };
            // Binds the descriptor to these options. The attribute provider is only a factory, so
            // reflection over the property waits until attribute data is requested.
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            // Height mirrors Width: a double that is read by its getter and supplied only through
            // constructor Position 1.
            var info1 = new JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Base.DetachedWindowPlacement)obj).Height,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Height",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement).GetProperty("Height", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(double), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            // X is int?, so a missing position can be represented. The serialize handler below
            // leaves a null X out of the output entirely instead of writing a JSON null.
            var info2 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Base.DetachedWindowPlacement)obj).X,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "X",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement).GetProperty("X", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int?), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            // Y has the same int? shape as X and becomes constructor Position 3.
            var info3 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Base.DetachedWindowPlacement)obj).Y,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Y",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement).GetProperty("Y", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(int?), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            // State is the only reference-typed member. Its getter may yield null, and the handler
            // omits it in that case too.
            var info4 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Base.DetachedWindowPlacement)obj).State,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement).GetProperty("State", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            return properties;
        }

        /// <summary>
        /// Writes a DetachedWindowPlacement straight to the writer without walking the descriptors
        /// above. Width and Height are always written, while X, Y and State appear only when
        /// non-null. Example: Width 800, Height 600, X null, Y 40 and State null give an object
        /// with three entries, Width, Height and Y, in that order. Reading that back leaves X and
        /// State at their default, null, because missing constructor arguments take their type's
        /// default.
        /// </summary>
        private void DetachedWindowPlacementSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Base.DetachedWindowPlacement? value)
        {
            // A null placement becomes a bare JSON null rather than an empty object, so any reader
            // must accept null at this position.
            if (value is null)
            {
                writer.WriteNullValue();
                // Returning here skips WriteStartObject, so nothing else is written for a null
                // value.
                return;
            }
            writer.WriteStartObject();
            // Names come from the shared PropName_ fields of this context. PropName_X and
            // PropName_Y are also used for the camera state below.
            writer.WriteNumber(PropName_Width, value.Width);
            writer.WriteNumber(PropName_Height, value.Height);
            // The pattern unwraps the int? and binds the int. A null X skips both the name and the
            // value, so no property name is left without a value.
            if (value.X is int value_X)
            {
                writer.WritePropertyName(PropName_X);
                // The int converts implicitly to int? and is written through the NullableInt32
                // metadata. Any converter or number handling bound to that metadata therefore
                // applies, rather than a plain WriteNumber.
                JsonSerializer.Serialize(writer, value_X, NullableInt32);
            }
            // This is the same unwrap as for X. X and Y are tested independently, so either can
            // appear without the other.
            if (value.Y is int value_Y)
            {
                writer.WritePropertyName(PropName_Y);
                JsonSerializer.Serialize(writer, value_Y, NullableInt32);
            }
            // Only null fails this pattern, so any non-null string is written, whatever its
            // length.
            if (value.State is string value_State)
            {
                writer.WriteString(PropName_State, value_State);
            }
            // Every path past the null check reaches this line, so the object opened above is
            // always closed and the writer stays balanced.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Constructor parameter table for DetachedWindowPlacement. The deserializer matches
        /// incoming JSON entries to these names and stores each value at Position in the argument
        /// array passed to the object creator. Positions 0 to 4 must follow the constructor
        /// signature, and each ParameterType must match that constructor parameter.
        /// </summary>
        private static JsonParameterInfoValues[] DetachedWindowPlacementCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // No default is recorded for Width. Width and Height are marked not nullable, so a
                // JSON null here cannot bind to the double.
                Name = "Width",
                ParameterType = typeof(double),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "Height",
                ParameterType = typeof(double),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "X",
                ParameterType = typeof(int?),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true
            },
            new JsonParameterInfoValues
            {
                Name = "Y",
                ParameterType = typeof(int?),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true
            },
            new JsonParameterInfoValues
            {
                Name = "State",
                ParameterType = typeof(string),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true
            }
        };

        /// <summary>
        /// Typed accessor for CrystallographyCameraState metadata. The first read resolves it
        /// through Options.GetTypeInfo and stores it in _CrystallographyCameraState, and later
        /// reads return the cached instance. The cast holds because the metadata requested is for
        /// exactly this type.
        /// </summary>
        public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState> CrystallographyCameraState => _CrystallographyCameraState ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState));

        /// <summary>
        /// Produces the CrystallographyCameraState metadata bound to options. A converter supplied
        /// at run time takes precedence. Otherwise the type is described by its constructor-based
        /// creator, the lazy property list, the parameter table and the direct serialize handler
        /// defined further down.
        /// </summary>
        private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState> Create_CrystallographyCameraState(JsonSerializerOptions options)
        {
            // If options carries a custom converter for this type, jsonTypeInfo comes from it and
            // none of the object description below is built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState> jsonTypeInfo))
            {
                // PropertyMetadataInitializer ignores its argument and closes over options, so the
                // descriptors are built on demand against the same options as this type info.
                // ConstructorAttributeProviderFactory looks the constructor up by its eight float
                // parameter types. Changing the signature therefore means changing that type list,
                // the creator and both tables together.
                var objectInfo = new JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState>
                {
                    // With ObjectCreator null there is no parameterless route, so each instance
                    // comes from the eight-float constructor. args holds boxed values indexed by
                    // parameter Position, and each (float) cast unboxes one. args[7], for example,
                    // must hold Radius as a float, as the parameter table states.
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState((float)args[0], (float)args[1], (float)args[2], (float)args[3], (float)args[4], (float)args[5], (float)args[6], (float)args[7]),
                    PropertyMetadataInitializer = _ => CrystallographyCameraStatePropInit(options),
                    ConstructorParameterMetadataInitializer = CrystallographyCameraStateCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, types: new[] { typeof(float), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float), typeof(float) }, modifiers: null),
                    SerializeHandler = CrystallographyCameraStateSerializeHandler
                };
                // Combines the pieces into one JsonTypeInfo: writing can use SerializeHandler, and
                // reading uses the parameterized creator.
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState>(options, objectInfo);
                // Sets number handling to the default JsonNumberHandling value for this type. This
                // touches only metadata built in this branch, not metadata supplied by a
                // converter.
                jsonTypeInfo.NumberHandling = default;
            }
            // Set on both branches, so the returned metadata records this context as the resolver
            // that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Eight float descriptors for CrystallographyCameraState, in constructor order: X, Y, Z,
        /// W, TargetX, TargetY, TargetZ, Radius. Index i matches Position i in
        /// CrystallographyCameraStateCtorParamInit and args[i] in the creator. As with the window
        /// placement, every setter throws, so values enter only through the constructor.
        /// </summary>
        private static JsonPropertyInfo[] CrystallographyCameraStatePropInit(JsonSerializerOptions options)
        {
            // The size of 8 must track both the number of float members and the constructor's
            // parameter count.
            var properties = new JsonPropertyInfo[8];
            // X, Y, Z and W are four separate float entries. Nothing here links them or checks
            // their range; each value is passed through as read.
            var info0 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).X,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "X",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("X", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
            var info1 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).Y,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Y",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("Y", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);
            var info2 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).Z,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Z",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("Z", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);
            var info3 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).W,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "W",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("W", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);
            // TargetX to TargetZ form a second group of three floats, handled exactly like X to Z.
            var info4 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).TargetX,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TargetX",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("TargetX", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);
            var info5 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).TargetY,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TargetY",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("TargetY", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);
            var info6 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).TargetZ,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TargetZ",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("TargetZ", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);
            // Radius is the last descriptor and the last constructor argument, at Position 7.
            var info7 = new JsonPropertyInfoValues<float>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState)obj).Radius,
                Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Radius",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState).GetProperty("Radius", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(float), types: System.Array.Empty<Type>(), modifiers: null)
            };
            properties[7] = JsonMetadataServices.CreatePropertyInfo(options, info7);
            return properties;
        }

        /// <summary>
        /// Writes all eight floats in a fixed order, because none of them is nullable; only a null
        /// instance changes the output. Example: X 1, Y 2, Z 3, W 0.5, all three targets 0 and
        /// Radius 10 produce an object with eight numeric entries in that order.
        /// </summary>
        private void CrystallographyCameraStateSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState? value)
        {
            // A null camera state becomes a JSON null, not an object with zeroed fields.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // PropName_X and PropName_Y are the same fields the window placement handler uses for
            // its int? X and Y, so renaming one renames it in both JSON shapes.
            writer.WriteNumber(PropName_X, value.X);
            writer.WriteNumber(PropName_Y, value.Y);
            writer.WriteNumber(PropName_Z, value.Z);
            writer.WriteNumber(PropName_W, value.W);
            writer.WriteNumber(PropName_TargetX, value.TargetX);
            writer.WriteNumber(PropName_TargetY, value.TargetY);
            writer.WriteNumber(PropName_TargetZ, value.TargetZ);
            writer.WriteNumber(PropName_Radius, value.Radius);
            // There is no optional member, so every non-null value produces exactly eight entries
            // before the object closes.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Parameter table for the eight-float constructor. Names let JSON entries find their
        /// argument, and positions place each value in the args array that the creator unboxes. All
        /// eight are non-nullable floats without recorded defaults, so a missing entry leaves that
        /// argument at 0.
        /// </summary>
        private static JsonParameterInfoValues[] CrystallographyCameraStateCtorParamInit() => new JsonParameterInfoValues[]
        {
            new JsonParameterInfoValues
            {
                // Position values must run from 0 to 7 without gaps, matching args[0] through
                // args[7] in the creator lambda.
                Name = "X",
                ParameterType = typeof(float),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "Y",
                ParameterType = typeof(float),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "Z",
                ParameterType = typeof(float),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "W",
                ParameterType = typeof(float),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "TargetX",
                ParameterType = typeof(float),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "TargetY",
                ParameterType = typeof(float),
                Position = 5,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "TargetZ",
                ParameterType = typeof(float),
                Position = 6,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            },
            new JsonParameterInfoValues
            {
                Name = "Radius",
                ParameterType = typeof(float),
                Position = 7,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false
            }
        };

        /// <summary>
        /// Typed accessor for CrystallographyCustomizations metadata. Like
        /// CrystallographyCameraState above, it resolves through Options on first read and caches
        /// the result in _CrystallographyCustomizations.
        /// </summary>
        public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations> CrystallographyCustomizations => _CrystallographyCustomizations ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations));
    }
}

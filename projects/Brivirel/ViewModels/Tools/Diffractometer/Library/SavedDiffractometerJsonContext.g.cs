using Brivirel.ViewModels.Tools.Diffractometer.Options;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    internal sealed partial class SavedDiffractometerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions> Create_MaskOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions() { IsOn = ((bool)args[0]), AxialWidthMm = ((double)args[1]), DistanceToAxisMm = ((double)args[2]) },
                    PropertyMetadataInitializer = _ => MaskOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = MaskOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions).GetConstructor(global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = MaskOptionsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] MaskOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions)obj).IsOn,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsOn",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions).GetProperty("IsOn", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions)obj).AxialWidthMm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AxialWidthMm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions).GetProperty("AxialWidthMm", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions)obj).DistanceToAxisMm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DistanceToAxisMm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions).GetProperty("DistanceToAxisMm", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            return properties;
        }

        private void MaskOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.MaskOptions? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteBoolean(PropName_IsOn, value.IsOn);
            writer.WriteNumber(PropName_AxialWidthMm, value.AxialWidthMm);
            writer.WriteNumber(PropName_DistanceToAxisMm, value.DistanceToAxisMm);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] MaskOptionsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "IsOn",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "AxialWidthMm",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DistanceToAxisMm",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions> MirrorOptions => _MirrorOptions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions> Create_MirrorOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions() { IsOn = ((bool)args[0]), ExitWidthMm = ((double)args[1]), ResidualDivergenceDeg = ((double)args[2]), HasDistance = ((bool)args[3]), DistanceToAxisMm = ((double)args[4]) },
                    PropertyMetadataInitializer = _ => MirrorOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = MirrorOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions).GetConstructor(global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = MirrorOptionsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] MirrorOptionsPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions)obj).IsOn,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsOn",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions).GetProperty("IsOn", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions)obj).ExitWidthMm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ExitWidthMm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions).GetProperty("ExitWidthMm", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions)obj).ResidualDivergenceDeg,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ResidualDivergenceDeg",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions).GetProperty("ResidualDivergenceDeg", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions)obj).HasDistance,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HasDistance",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions).GetProperty("HasDistance", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions),
                Converter = null,
                Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions)obj).DistanceToAxisMm,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DistanceToAxisMm",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions).GetProperty("DistanceToAxisMm", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(double), global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<double>(options, info4);

            return properties;
        }

        private void MirrorOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.MirrorOptions? value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteBoolean(PropName_IsOn, value.IsOn);
            writer.WriteNumber(PropName_ExitWidthMm, value.ExitWidthMm);
            writer.WriteNumber(PropName_ResidualDivergenceDeg, value.ResidualDivergenceDeg);
            writer.WriteBoolean(PropName_HasDistance, value.HasDistance);
            writer.WriteNumber(PropName_DistanceToAxisMm, value.DistanceToAxisMm);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] MirrorOptionsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "IsOn",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ExitWidthMm",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "ResidualDivergenceDeg",
                ParameterType = typeof(double),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HasDistance",
                ParameterType = typeof(bool),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DistanceToAxisMm",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions> MonochromatorOptions => _MonochromatorOptions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions> Create_MonochromatorOptions(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>()
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions() { IsOn = ((bool)args[0]), Crystal = ((string)args[1]), DSpacingA = ((double)args[2]), ByTwoTheta = ((bool)args[3]), TwoThetaDeg = ((double)args[4]), HasDistance = ((bool)args[5]), DistanceToAxisMm = ((double)args[6]) },
                    PropertyMetadataInitializer = _ => MonochromatorOptionsPropInit(options),
                    ConstructorParameterMetadataInitializer = MonochromatorOptionsCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions).GetConstructor(global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = MonochromatorOptionsSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.MonochromatorOptions>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}

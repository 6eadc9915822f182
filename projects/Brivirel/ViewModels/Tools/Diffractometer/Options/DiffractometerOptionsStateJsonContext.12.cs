/*
 * Writes `SourceOptions` to JSON and supplies cached `JsonTypeInfo` metadata for several enums,
 * `int` and `string`. Each public metadata property reads `Options.GetTypeInfo` on first access
 * and keeps the result in its backing field. Each `Create_` method builds metadata the same way: a
 * matching converter already in `options.Converters` wins, and otherwise a fixed default converter
 * is used, which is `JsonStringEnumConverter<T>` for the enums. `SourceOptionsSerializeHandler`
 * writes the enum members through those cached properties, and the other members straight through
 * the `Utf8JsonWriter`. `SourceOptionsCtorParamInit` describes the same members, in the same
 * order, as initializer slots for reading.
 */
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS8600
#pragma warning disable CS8601
#pragma warning disable CS8602
#pragma warning disable CS8603
#pragma warning disable CS8604
#pragma warning disable CS8613
#pragma warning disable CS8614
#pragma warning disable CS8619
#pragma warning disable CS8620
#pragma warning disable CS8631
#pragma warning disable CS8634
#pragma warning disable CS8714
#pragma warning disable CS8762
#pragma warning disable CS8765

namespace Brivirel.ViewModels.Tools.Diffractometer.Options
{
    internal sealed partial class DiffractometerOptionsStateJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes one JSON object with 31 properties in a fixed order that matches positions 0 to
        /// 30 in `SourceOptionsCtorParamInit`. Keep the two in step when a member is added, removed
        /// or reordered.
        /// </summary>
        private void SourceOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceOptions? value)
        {
            // A null `SourceOptions` becomes the JSON literal null rather than an empty object.
            // Without this check, the first read of `value.Kind` would throw
            // `NullReferenceException`.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_Kind);
            // Enum members go through `JsonSerializer.Serialize` with this context's metadata
            // instead of a raw number write. That way a converter registered in the options
            // applies, or else the string enum converter, so the value is written as whatever
            // those converters produce.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, this.SourceKind);
            writer.WritePropertyName(PropName_TubeKind);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TubeKind, this.TubeKind);
            writer.WritePropertyName(PropName_Anode);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Anode, this.AnodeMaterial);
            writer.WritePropertyName(PropName_Focus);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Focus, this.FocusShape);
            // Doubles are written directly by the writer, so
            // `JsonSerializerOptions.NumberHandling` does not affect them. `Utf8JsonWriter`
            // rejects NaN and infinities here with an `ArgumentException`.
            writer.WriteNumber(PropName_FocusWidthMm, value.FocusWidthMm);
            writer.WriteNumber(PropName_FocusLengthMm, value.FocusLengthMm);
            writer.WriteNumber(PropName_TakeOffAngleDeg, value.TakeOffAngleDeg);
            // Each flag is written next to its values, but the values are written whatever the
            // flag holds. For example, with `HasKAlpha2` false, `KAlpha2A` and `KAlpha2Ratio`
            // still appear in the output, so a later read gets them back unchanged.
            writer.WriteBoolean(PropName_HasManualWavelengths, value.HasManualWavelengths);
            writer.WriteNumber(PropName_KAlpha1A, value.KAlpha1A);
            writer.WriteBoolean(PropName_HasKAlpha2, value.HasKAlpha2);
            writer.WriteNumber(PropName_KAlpha2A, value.KAlpha2A);
            writer.WriteNumber(PropName_KAlpha2Ratio, value.KAlpha2Ratio);
            writer.WriteBoolean(PropName_HasKBeta, value.HasKBeta);
            writer.WriteNumber(PropName_KBetaA, value.KBetaA);
            writer.WriteNumber(PropName_KBetaRatio, value.KBetaRatio);
            writer.WriteBoolean(PropName_HasTubeBandwidth, value.HasTubeBandwidth);
            writer.WriteNumber(PropName_TubeRelativeBandwidth, value.TubeRelativeBandwidth);
            writer.WriteBoolean(PropName_HasTails, value.HasTails);
            writer.WriteNumber(PropName_LeftTailMm, value.LeftTailMm);
            writer.WriteNumber(PropName_RightTailMm, value.RightTailMm);
            writer.WriteNumber(PropName_TailRelativeHeight, value.TailRelativeHeight);
            // `EnergyKeV` and `WavelengthA` are both written no matter which one
            // `SynchrotronByEnergy` selects, so the JSON keeps both numbers.
            writer.WriteBoolean(PropName_SynchrotronByEnergy, value.SynchrotronByEnergy);
            writer.WriteNumber(PropName_EnergyKeV, value.EnergyKeV);
            writer.WriteNumber(PropName_WavelengthA, value.WavelengthA);
            writer.WriteNumber(PropName_BeamHorizontalMm, value.BeamHorizontalMm);
            writer.WriteNumber(PropName_BeamVerticalMm, value.BeamVerticalMm);
            writer.WriteNumber(PropName_DivergenceHorizontalDeg, value.DivergenceHorizontalDeg);
            writer.WriteNumber(PropName_DivergenceVerticalDeg, value.DivergenceVerticalDeg);
            writer.WriteNumber(PropName_SynchrotronRelativeBandwidth, value.SynchrotronRelativeBandwidth);
            writer.WriteNumber(PropName_LinearPolarizationFraction, value.LinearPolarizationFraction);
            writer.WritePropertyName(PropName_DiffractionPlane);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.DiffractionPlane, this.DiffractionPlane);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the 31 members of `SourceOptions` that a reader fills when it builds an
        /// instance, with `Position` running from 0 to 30 in the order the handler writes them.
        /// `IsMemberInitializer` is true on every entry, so each one stands for an init-only or
        /// required member rather than a real constructor argument. Every type is a value type, so
        /// `IsNullable` is false throughout.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SourceOptionsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // The `Name` and `ParameterType` of each entry must match the `SourceOptions`
                // member it sets. A mismatch in type or position would put a value in the wrong
                // slot or fail binding.
                Name = "Kind",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceKind),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "TubeKind",
                ParameterType = typeof(global::Pelrenia.Diffractometer.TubeKind),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Anode",
                ParameterType = typeof(global::Pelrenia.Diffractometer.AnodeMaterial),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "Focus",
                ParameterType = typeof(global::Pelrenia.Diffractometer.FocusShape),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "FocusWidthMm",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "FocusLengthMm",
                ParameterType = typeof(double),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "TakeOffAngleDeg",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HasManualWavelengths",
                ParameterType = typeof(bool),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "KAlpha1A",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HasKAlpha2",
                ParameterType = typeof(bool),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "KAlpha2A",
                ParameterType = typeof(double),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "KAlpha2Ratio",
                ParameterType = typeof(double),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HasKBeta",
                ParameterType = typeof(bool),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "KBetaA",
                ParameterType = typeof(double),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "KBetaRatio",
                ParameterType = typeof(double),
                Position = 14,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HasTubeBandwidth",
                ParameterType = typeof(bool),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "TubeRelativeBandwidth",
                ParameterType = typeof(double),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "HasTails",
                ParameterType = typeof(bool),
                Position = 17,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "LeftTailMm",
                ParameterType = typeof(double),
                Position = 18,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "RightTailMm",
                ParameterType = typeof(double),
                Position = 19,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "TailRelativeHeight",
                ParameterType = typeof(double),
                Position = 20,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "SynchrotronByEnergy",
                ParameterType = typeof(bool),
                Position = 21,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "EnergyKeV",
                ParameterType = typeof(double),
                Position = 22,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "WavelengthA",
                ParameterType = typeof(double),
                Position = 23,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "BeamHorizontalMm",
                ParameterType = typeof(double),
                Position = 24,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "BeamVerticalMm",
                ParameterType = typeof(double),
                Position = 25,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "DivergenceHorizontalDeg",
                ParameterType = typeof(double),
                Position = 26,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "DivergenceVerticalDeg",
                ParameterType = typeof(double),
                Position = 27,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "SynchrotronRelativeBandwidth",
                ParameterType = typeof(double),
                Position = 28,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "LinearPolarizationFraction",
                ParameterType = typeof(double),
                Position = 29,
                IsNullable = false,
                IsMemberInitializer = true
            },
            new()
            {
                Name = "DiffractionPlane",
                ParameterType = typeof(global::Pelrenia.Diffractometer.DiffractionPlane),
                Position = 30,
                IsNullable = false,
                IsMemberInitializer = true
            }
        };

        /// <summary>
        /// Caches the metadata from the first call in `_FrontMapQuantity`, so later reads skip the
        /// lookup in `Options`. The cast assumes the options return metadata for exactly this enum
        /// type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity> FrontMapQuantity
        {
            get => this._FrontMapQuantity ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>)this.Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity));
        }

        /// <summary>
        /// Builds metadata for `FrontMapQuantity`. A converter in `options.Converters` that accepts
        /// the type takes priority, and otherwise the enum is handled by a string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity> Create_FrontMapQuantity(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity> jsonTypeInfo))
            {
                // `JsonStringEnumConverter<T>` is a converter factory, so `ExpandConverter` asks
                // it for the concrete converter. With `validateCanConvert` true, a converter that
                // does not accept the type throws `InvalidOperationException`.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>(options, converter);
            }
            // Set on both branches, so every result records this context as its source, whether it
            // wraps a runtime converter or the default one.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Used by the serialize handler for `SourceOptions.Anode`, and cached the same way as
        /// `FrontMapQuantity`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial> AnodeMaterial
        {
            get => this._AnodeMaterial ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.AnodeMaterial));
        }

        /// <summary>
        /// Same order as `Create_FrontMapQuantity`: a converter from the options first, then the
        /// string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial> Create_AnodeMaterial(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.AnodeMaterial>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.AnodeMaterial), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.AnodeMaterial>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.AnodeMaterial>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Used by the serialize handler for the last member, `DiffractionPlane`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane> DiffractionPlane
        {
            get => this._DiffractionPlane ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.DiffractionPlane));
        }

        /// <summary>
        /// Same priority as the other enum factories, so a converter registered for
        /// `DiffractionPlane` also changes how the handler writes it.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane> Create_DiffractionPlane(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.DiffractionPlane>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.DiffractionPlane), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.DiffractionPlane>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.DiffractionPlane>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for `FlatSampleShape`, filled on first access from `Options`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape> FlatSampleShape
        {
            get => this._FlatSampleShape ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.FlatSampleShape));
        }

        /// <summary>
        /// Same priority as the other enum factories: a converter from the options if one accepts
        /// the type, otherwise the string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape> Create_FlatSampleShape(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.FlatSampleShape>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.FlatSampleShape), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.FlatSampleShape>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.FlatSampleShape>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Used by the serialize handler for `SourceOptions.Focus`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape> FocusShape
        {
            get => this._FocusShape ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.FocusShape));
        }

        /// <summary>
        /// Same priority as the other enum factories: a converter from the options first, then the
        /// string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape> Create_FocusShape(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.FocusShape>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.FocusShape), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.FocusShape>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.FocusShape>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for `GoniometerMode`, filled on first access from `Options`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode> GoniometerMode
        {
            get => this._GoniometerMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.GoniometerMode));
        }

        /// <summary>
        /// Same priority as the other enum factories: a converter from the options first, then the
        /// string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode> Create_GoniometerMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.GoniometerMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.GoniometerMode), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.GoniometerMode>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.GoniometerMode>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for `LinearDetectorScanMode`, filled on first access from `Options`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode> LinearDetectorScanMode
        {
            get => this._LinearDetectorScanMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.LinearDetectorScanMode));
        }

        /// <summary>
        /// Same priority as the other enum factories: a converter from the options first, then the
        /// string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode> Create_LinearDetectorScanMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.LinearDetectorScanMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.LinearDetectorScanMode), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.LinearDetectorScanMode>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Used by the serialize handler for `SourceOptions.TubeKind`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind> TubeKind
        {
            get => this._TubeKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind>)this.Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.TubeKind));
        }

        /// <summary>
        /// Same priority as the other enum factories: a converter from the options first, then the
        /// string enum converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind> Create_TubeKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Pelrenia.Diffractometer.TubeKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Pelrenia.Diffractometer.TubeKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Pelrenia.Diffractometer.TubeKind>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Pelrenia.Diffractometer.TubeKind>(options, converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for `int`, filled on first access from `Options`.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            get => this._Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)this.Options.GetTypeInfo(typeof(int));
        }

        /// <summary>
        /// Same priority as the enum factories, but the fallback is the library's built-in
        /// `Int32Converter`, so integers are written as numbers unless a registered converter takes
        /// over.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// The type argument is `string?` while the lookup key is `typeof(string)`. Nullable
        /// annotations do not change the runtime type, so the cast succeeds.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string?> String
        {
            get => this._String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string?>)this.Options.GetTypeInfo(typeof(string));
        }

        /// <summary>
        /// Falls back to the built-in `StringConverter`, after the same check for a converter in
        /// the options.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string?> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string?> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string?>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        /// <summary>
        /// Holds the options this context was set up with, from `s_defaultOptions`. The base class
        /// uses them when the context is created without options.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Passing null leaves the base class to build its options from
        /// `GeneratedSerializerOptions` when `Options` is first read.
        /// </summary>
        public DiffractometerOptionsStateJsonContext() : base(null)
        {
        }

        /// <summary>
        /// Binds the given options to this context, so the lookups in `Options` made by the
        /// metadata properties use them.
        /// </summary>
        public DiffractometerOptionsStateJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Returns true, with a value metadata wrapping the converter, only when
        /// `options.Converters` holds a converter that accepts the type. On false, `jsonTypeInfo`
        /// is null despite its non-nullable type, so callers must test the result before using it.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // For example, if the options list a custom converter for `TubeKind`, then
            // `Create_TubeKind` takes this branch and never builds a string enum converter.
            global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null!;
            return false;
        }

        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // Scans the list in order and returns the first converter that accepts the type.
            // Moving a converter earlier in `options.Converters` can change which one handles a
            // type.
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
                // The null-conditional call skips null entries in the list. Comparing with true
                // turns the nullable result into a plain condition, so a null entry counts as no
                // match.
                if (converter?.CanConvert(type) == true)
                {
                    // `CanConvert` has just been checked, so validation is turned off here to
                    // avoid a second call.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        /// <summary>
        /// Turns any converter into one that can be used directly for `type`: it checks
        /// compatibility when asked to, and then replaces a factory with the converter the factory
        /// creates.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // Throws `InvalidOperationException` before anything is built when the converter
            // rejects the type. This catches a wrong default converter early.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            // A factory only creates converters, so it cannot be stored in metadata directly. It
            // is asked for the converter that handles `type`.
            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options)!;
                // A factory that returns null, or another factory, fails here. Without this check,
                // that converter would be used as if it could read and write values.
                if (converter is null || converter is global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }

        /// <inheritdoc/>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            // Uses the non-throwing `TryGetTypeInfo`, so a type the options cannot resolve gives
            // null instead of an exception. Callers must handle a null result.
            this.Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? info);
            return info;
        }
    }
}
#pragma warning restore CS0162
#pragma warning restore CS0219
#pragma warning restore CS8600
#pragma warning restore CS8601
#pragma warning restore CS8602
#pragma warning restore CS8603
#pragma warning restore CS8604
#pragma warning restore CS8613
#pragma warning restore CS8614
#pragma warning restore CS8619
#pragma warning restore CS8620
#pragma warning restore CS8631
#pragma warning restore CS8634
#pragma warning restore CS8714
#pragma warning restore CS8762
#pragma warning restore CS8765

/*
 * Turns saved diffractometer settings into JSON and supplies the metadata the System.Text.Json
 * serializer needs to read them back. SourceOptionsSerializeHandler writes a SourceOptions object
 * by hand in a fixed property order. SourceOptionsCtorParamInit describes the same members, in the
 * same order, for deserialization. Each enum type used by the settings has a cached typed property
 * that fetches its JsonTypeInfo through Options and a Create_ method that builds that metadata. A
 * Create_ method first looks for a converter registered in the options and otherwise falls back on
 * a string enum converter, so enums are stored as names rather than numbers.
 */
#nullable disable
namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
    internal sealed partial class SavedDiffractometerJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Writes one SourceOptions straight to the writer, which is faster than looking up
        /// metadata for each property. Enum members go through JsonSerializer.Serialize with the
        /// context's type info for that enum, so any converter registered for it in the options
        /// still applies. Number and boolean members use the writer's own methods, which ignore
        /// options-level number handling and converters. Utf8JsonWriter throws ArgumentException
        /// for a NaN or infinite double, so any of those values makes the whole write fail.
        /// </summary>
        private void SourceOptionsSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceOptions value)
        {
            // A null options object becomes a JSON null literal instead of an empty object, and
            // nothing else is written.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            // The property order written here matches the parameter positions in
            // SourceOptionsCtorParamInit; keep the two in step when adding or removing a member.
            writer.WriteStartObject();
            writer.WritePropertyName(PropName_Kind);
            // Passing the enum's type info means the enum is written by the string enum converter
            // from Create_ methods such as Create_TubeKind, unless the options register a
            // different converter for it.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Kind, SourceKind);
            writer.WritePropertyName(PropName_TubeKind);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TubeKind, TubeKind);
            writer.WritePropertyName(PropName_Anode);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Anode, AnodeMaterial);
            writer.WritePropertyName(PropName_Focus);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Focus, FocusShape);
            // Focus width and length are plain doubles written as JSON numbers with no unit
            // conversion; the Mm suffix is kept only in the property name.
            writer.WriteNumber(PropName_FocusWidthMm, value.FocusWidthMm);
            writer.WriteNumber(PropName_FocusLengthMm, value.FocusLengthMm);
            writer.WriteNumber(PropName_TakeOffAngleDeg, value.TakeOffAngleDeg);
            // Each Has… flag is written next to the values it governs, but those values are always
            // written whatever the flag says. For example, with HasManualWavelengths false,
            // KAlpha1A is still stored, so a later load keeps the last manual value.
            writer.WriteBoolean(PropName_HasManualWavelengths, value.HasManualWavelengths);
            writer.WriteNumber(PropName_KAlpha1A, value.KAlpha1A);
            // The Kα2 wavelength and ratio are written even when HasKAlpha2 is false, so turning
            // the flag back on after a reload gives back the earlier numbers.
            writer.WriteBoolean(PropName_HasKAlpha2, value.HasKAlpha2);
            writer.WriteNumber(PropName_KAlpha2A, value.KAlpha2A);
            writer.WriteNumber(PropName_KAlpha2Ratio, value.KAlpha2Ratio);
            // The same pattern applies to Kβ: HasKBeta does not stop KBetaA and KBetaRatio from
            // being written.
            writer.WriteBoolean(PropName_HasKBeta, value.HasKBeta);
            writer.WriteNumber(PropName_KBetaA, value.KBetaA);
            writer.WriteNumber(PropName_KBetaRatio, value.KBetaRatio);
            writer.WriteBoolean(PropName_HasTubeBandwidth, value.HasTubeBandwidth);
            writer.WriteNumber(PropName_TubeRelativeBandwidth, value.TubeRelativeBandwidth);
            // Both tail widths and the relative height are kept even when HasTails is false.
            writer.WriteBoolean(PropName_HasTails, value.HasTails);
            writer.WriteNumber(PropName_LeftTailMm, value.LeftTailMm);
            writer.WriteNumber(PropName_RightTailMm, value.RightTailMm);
            writer.WriteNumber(PropName_TailRelativeHeight, value.TailRelativeHeight);
            // EnergyKeV and WavelengthA are both written whichever one SynchrotronByEnergy
            // selects. Nothing here checks that they agree with each other.
            writer.WriteBoolean(PropName_SynchrotronByEnergy, value.SynchrotronByEnergy);
            writer.WriteNumber(PropName_EnergyKeV, value.EnergyKeV);
            writer.WriteNumber(PropName_WavelengthA, value.WavelengthA);
            writer.WriteNumber(PropName_BeamHorizontalMm, value.BeamHorizontalMm);
            writer.WriteNumber(PropName_BeamVerticalMm, value.BeamVerticalMm);
            writer.WriteNumber(PropName_DivergenceHorizontalDeg, value.DivergenceHorizontalDeg);
            writer.WriteNumber(PropName_DivergenceVerticalDeg, value.DivergenceVerticalDeg);
            writer.WriteNumber(PropName_SynchrotronRelativeBandwidth, value.SynchrotronRelativeBandwidth);
            // Written as a raw double; no range is enforced here, so a value outside 0 to 1 is
            // saved as is.
            writer.WriteNumber(PropName_LinearPolarizationFraction, value.LinearPolarizationFraction);
            writer.WritePropertyName(PropName_DiffractionPlane);
            // The diffraction plane goes through the DiffractionPlane property's type info, so it
            // is written as an enum name by default, like the other enums.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.DiffractionPlane, DiffractionPlane);
            // Closes the object opened above. Every branch after the null check reaches this line,
            // so the writer is never left inside an unclosed object.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Describes the 31 members of SourceOptions, at positions 0 through 30, for the
        /// deserializer. Every entry has IsMemberInitializer set, so values read from JSON are
        /// applied as member initializers rather than passed to a constructor. Every entry also has
        /// IsNullable false, because all of them are value types. The order and names mirror
        /// SourceOptionsSerializeHandler, so a document it writes maps back member by member.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SourceOptionsCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                // Name must match the member name exactly so the deserializer can pair a JSON
                // property with this slot; Position is the slot's index in the argument array.
                Name = "Kind",
                ParameterType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.SourceKind),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TubeKind",
                ParameterType = typeof(global::Pelrenia.Diffractometer.TubeKind),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Anode",
                ParameterType = typeof(global::Pelrenia.Diffractometer.AnodeMaterial),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "Focus",
                ParameterType = typeof(global::Pelrenia.Diffractometer.FocusShape),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "FocusWidthMm",
                ParameterType = typeof(double),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "FocusLengthMm",
                ParameterType = typeof(double),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TakeOffAngleDeg",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HasManualWavelengths",
                ParameterType = typeof(bool),
                Position = 7,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KAlpha1A",
                ParameterType = typeof(double),
                Position = 8,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HasKAlpha2",
                ParameterType = typeof(bool),
                Position = 9,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KAlpha2A",
                ParameterType = typeof(double),
                Position = 10,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KAlpha2Ratio",
                ParameterType = typeof(double),
                Position = 11,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HasKBeta",
                ParameterType = typeof(bool),
                Position = 12,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KBetaA",
                ParameterType = typeof(double),
                Position = 13,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "KBetaRatio",
                ParameterType = typeof(double),
                Position = 14,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HasTubeBandwidth",
                ParameterType = typeof(bool),
                Position = 15,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TubeRelativeBandwidth",
                ParameterType = typeof(double),
                Position = 16,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "HasTails",
                ParameterType = typeof(bool),
                Position = 17,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LeftTailMm",
                ParameterType = typeof(double),
                Position = 18,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "RightTailMm",
                ParameterType = typeof(double),
                Position = 19,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "TailRelativeHeight",
                ParameterType = typeof(double),
                Position = 20,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SynchrotronByEnergy",
                ParameterType = typeof(bool),
                Position = 21,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "EnergyKeV",
                ParameterType = typeof(double),
                Position = 22,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "WavelengthA",
                ParameterType = typeof(double),
                Position = 23,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BeamHorizontalMm",
                ParameterType = typeof(double),
                Position = 24,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "BeamVerticalMm",
                ParameterType = typeof(double),
                Position = 25,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DivergenceHorizontalDeg",
                ParameterType = typeof(double),
                Position = 26,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DivergenceVerticalDeg",
                ParameterType = typeof(double),
                Position = 27,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "SynchrotronRelativeBandwidth",
                ParameterType = typeof(double),
                Position = 28,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "LinearPolarizationFraction",
                ParameterType = typeof(double),
                Position = 29,
                IsNullable = false,
                IsMemberInitializer = true,
            },
            new()
            {
                Name = "DiffractionPlane",
                ParameterType = typeof(global::Pelrenia.Diffractometer.DiffractionPlane),
                Position = 30,
                IsNullable = false,
                IsMemberInitializer = true,
            }
        };

        /// <summary>
        /// Fetched once through Options.GetTypeInfo, which routes back to this context, and then
        /// cached in _FrontMapQuantity. The cast succeeds only if the options return the typed
        /// metadata for this enum.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity> FrontMapQuantity
        {
            get => _FrontMapQuantity ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity));
        }

        /// <summary>
        /// Builds the metadata for FrontMapQuantity. A converter registered in the options for this
        /// type takes precedence. Otherwise the enum is stored as its member name through
        /// JsonStringEnumConverter. OriginatingResolver records this context as the metadata's
        /// source.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity> Create_FrontMapQuantity(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter found in options.Converters wins over the default below. For example,
            // adding a numeric enum converter to the options would store this enum as an integer
            // instead.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity> jsonTypeInfo))
            {
                // JsonStringEnumConverter<T> is a factory, so ExpandConverter asks it for the
                // concrete converter for this enum. validateCanConvert makes a mismatch throw
                // InvalidOperationException here, at the first request for this type's metadata,
                // rather than later.
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity), new global::System.Text.Json.Serialization.JsonStringEnumConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>(), options, validateCanConvert: true);
                // Enums are handled as single values rather than as objects with properties, so
                // value metadata around the chosen converter is enough.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Scene.FrontMapQuantity>(options, converter);
            }
            // Set on both paths, the runtime converter and the default one, so the returned
            // metadata always names this context as its resolver.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Same caching pattern as FrontMapQuantity. SourceOptionsSerializeHandler uses it to write
        /// the Anode member.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial> AnodeMaterial
        {
            get => _AnodeMaterial ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.AnodeMaterial>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.AnodeMaterial));
        }

        /// <summary>
        /// Uses a registered converter if the options have one for AnodeMaterial, and otherwise
        /// stores the anode as its enum name.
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
        /// Cached metadata for DiffractionPlane; SourceOptionsSerializeHandler writes the last
        /// member of SourceOptions through it.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane> DiffractionPlane
        {
            get => _DiffractionPlane ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.DiffractionPlane>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.DiffractionPlane));
        }

        /// <summary>
        /// Same choice as the other enum factories: a converter from the options first, otherwise
        /// the string enum converter.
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
        /// Cached metadata for FlatSampleShape, fetched through Options on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape> FlatSampleShape
        {
            get => _FlatSampleShape ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FlatSampleShape>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.FlatSampleShape));
        }

        /// <summary>
        /// Builds the FlatSampleShape metadata, defaulting to enum names in JSON when the options
        /// register no converter for this type.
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
        /// Cached metadata used by SourceOptionsSerializeHandler for the Focus member.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape> FocusShape
        {
            get => _FocusShape ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.FocusShape>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.FocusShape));
        }

        /// <summary>
        /// Builds the FocusShape metadata; as with the other enums, an incompatible default
        /// converter throws InvalidOperationException instead of returning metadata.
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
        /// Cached metadata for GoniometerMode, fetched through Options on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode> GoniometerMode
        {
            get => _GoniometerMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.GoniometerMode>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.GoniometerMode));
        }

        /// <summary>
        /// Builds the GoniometerMode metadata; a converter registered in the options replaces the
        /// default enum-name format.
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
        /// Cached metadata for LinearDetectorScanMode, fetched through Options on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode> LinearDetectorScanMode
        {
            get => _LinearDetectorScanMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.LinearDetectorScanMode>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.LinearDetectorScanMode));
        }

        /// <summary>
        /// Builds the LinearDetectorScanMode metadata with the same rule: a converter from the
        /// options first, otherwise the string enum converter.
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
        /// Cached metadata that SourceOptionsSerializeHandler uses for the TubeKind member.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind> TubeKind
        {
            get => _TubeKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Pelrenia.Diffractometer.TubeKind>)Options.GetTypeInfo(typeof(global::Pelrenia.Diffractometer.TubeKind));
        }

        /// <summary>
        /// Builds the TubeKind metadata; renaming an enum member changes the text written for it,
        /// so files saved under the old name no longer match.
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
        /// Cached metadata for int, fetched through Options on first access like the enum
        /// properties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            get => _Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));
        }

        /// <summary>
        /// Unlike the enum factories, this one falls back on the library's built-in Int32Converter,
        /// so an int is written as a JSON number unless the options register another converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                // No CanConvert check happens here, because the built-in converter is already
                // typed for int.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Cached metadata for string, fetched through Options on first access.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String
        {
            get => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
        }

        /// <summary>
        /// Falls back on the built-in StringConverter when the options register no converter for
        /// string.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <summary>
        /// Every instance made with the parameterless constructor shares the static
        /// s_defaultOptions as its default options.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;

        /// <summary>
        /// Passing null leaves the choice of options to the base JsonSerializerContext, which falls
        /// back on GeneratedSerializerOptions.
        /// </summary>
        public SavedDiffractometerJsonContext()
            : base(null)
        {
        }

        /// <summary>
        /// The base type binds the given options to this context as their resolver. The options
        /// must not already be in use, because options that have been used are read-only.
        /// </summary>
        public SavedDiffractometerJsonContext(global::System.Text.Json.JsonSerializerOptions options)
            : base(options)
        {
        }

        /// <summary>
        /// Returns true and wraps the first converter from options.Converters that accepts the
        /// type. Returns false with a null result when none accepts it, and the Create_ method then
        /// uses its default converter instead.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // Any factory is already expanded by this point, so CreateValueInfo below receives a
            // concrete converter.
            global::System.Text.Json.Serialization.JsonConverter converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            // The out value is set even on failure, as C# requires, but callers assign their own
            // metadata whenever false comes back.
            jsonTypeInfo = null;
            return false;
        }

        /// <summary>
        /// Scans the registered converters in list order and returns the first one that accepts the
        /// type. For example, with [A, B] both accepting TubeKind, only A is used. Returns null
        /// when nothing matches.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter converter = options.Converters[i];
                // The null-conditional skips null entries in the list instead of throwing, and ==
                // true treats such an entry as no match.
                if (converter?.CanConvert(type) == true)
                {
                    // CanConvert was just checked, so validation is switched off and only the
                    // factory expansion is done.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        /// <summary>
        /// Turns a converter into one that can be used directly for the given type. It checks
        /// compatibility when asked to, and it resolves a JsonConverterFactory into the concrete
        /// converter that factory creates for the type.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // An incompatible converter throws InvalidOperationException naming both the
            // converter's type and the target type.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            // Factories such as JsonStringEnumConverter<T> cannot convert values themselves. They
            // must be asked for a converter bound to the exact type.
            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options);
                // A factory that returns null, or returns another factory, throws, so this method
                // only ever returns a concrete converter.
                if (converter is null or global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }

        /// <summary>
        /// Delegates to Options.TryGetTypeInfo. A type that neither this context nor the options
        /// can describe returns null instead of throwing.
        /// </summary>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo GetTypeInfo(global::System.Type type)
        {
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo typeInfo);
            return typeInfo;
        }

    }
}

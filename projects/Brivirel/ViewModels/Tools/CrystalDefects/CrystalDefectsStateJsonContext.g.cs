#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable CS8601 // Possible null reference assignment
#pragma warning disable CS8602 // Dereference of a possibly null reference
#pragma warning disable CS8604 // Possible null reference argument for parameter
#pragma warning disable CS8619 // Nullability of reference types in value doesn't match target type
#pragma warning disable CS8620 // Argument cannot be used for parameter due to differences in the nullability of reference types
#pragma warning disable CS8631 // The type cannot be used as type parameter in the generic type or method
#pragma warning disable SA1113 // Comma should be on the same line as previous parameter
#pragma warning disable SA1009 // Closing parenthesis should not be preceded by a space
#pragma warning disable SA1111 // Closing parenthesis should be on line of last parameter
#pragma warning disable SA1205 // Partial elements should declare an access modifier

namespace Brivirel.ViewModels.Tools.CrystalDefects
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using AnnihilationCase = global::Pelrenia.Objects.Crystallography.Defects.AnnihilationCase;
    using DefectAnimationKind = global::Pelrenia.Objects.Crystallography.Defects.DefectAnimationKind;
    using DefectKind = global::Pelrenia.Objects.Crystallography.Defects.DefectKind;
    using DissociationStage = global::Pelrenia.Objects.Crystallography.Defects.DissociationStage;

    /// <summary>
    /// Source-generated serialization context for <see cref="CrystalDefectsState" />.
    /// </summary>
    internal sealed partial class CrystalDefectsStateJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectDisplacementPart> Create_DefectDisplacementPart(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DefectDisplacementPart>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectDisplacementPart> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(DefectDisplacementPart), new global::System.Text.Json.Serialization.JsonStringEnumConverter<DefectDisplacementPart>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<DefectDisplacementPart>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectDisplacementPart>> NullableDefectDisplacementPart
        {
            get => _NullableDefectDisplacementPart ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectDisplacementPart>>)Options.GetTypeInfo(typeof(global::System.Nullable<DefectDisplacementPart>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectDisplacementPart>> Create_NullableDefectDisplacementPart(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<DefectDisplacementPart>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectDisplacementPart>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<DefectDisplacementPart>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<DefectDisplacementPart>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectStrainComponent> DefectStrainComponent
        {
            get => _DefectStrainComponent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectStrainComponent>)Options.GetTypeInfo(typeof(DefectStrainComponent));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectStrainComponent> Create_DefectStrainComponent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DefectStrainComponent>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectStrainComponent> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(DefectStrainComponent), new global::System.Text.Json.Serialization.JsonStringEnumConverter<DefectStrainComponent>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<DefectStrainComponent>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectStrainComponent>> NullableDefectStrainComponent
        {
            get => _NullableDefectStrainComponent ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectStrainComponent>>)Options.GetTypeInfo(typeof(global::System.Nullable<DefectStrainComponent>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectStrainComponent>> Create_NullableDefectStrainComponent(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<DefectStrainComponent>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectStrainComponent>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<DefectStrainComponent>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<DefectStrainComponent>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AnnihilationCase> AnnihilationCase
        {
            get => _AnnihilationCase ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AnnihilationCase>)Options.GetTypeInfo(typeof(AnnihilationCase));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AnnihilationCase> Create_AnnihilationCase(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<AnnihilationCase>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<AnnihilationCase> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(AnnihilationCase), new global::System.Text.Json.Serialization.JsonStringEnumConverter<AnnihilationCase>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<AnnihilationCase>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<AnnihilationCase>> NullableAnnihilationCase
        {
            get => _NullableAnnihilationCase ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<AnnihilationCase>>)Options.GetTypeInfo(typeof(global::System.Nullable<AnnihilationCase>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<AnnihilationCase>> Create_NullableAnnihilationCase(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<AnnihilationCase>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<AnnihilationCase>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<AnnihilationCase>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<AnnihilationCase>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectAnimationKind> DefectAnimationKind
        {
            get => _DefectAnimationKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectAnimationKind>)Options.GetTypeInfo(typeof(DefectAnimationKind));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectAnimationKind> Create_DefectAnimationKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DefectAnimationKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectAnimationKind> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(DefectAnimationKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<DefectAnimationKind>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<DefectAnimationKind>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectAnimationKind>> NullableDefectAnimationKind
        {
            get => _NullableDefectAnimationKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectAnimationKind>>)Options.GetTypeInfo(typeof(global::System.Nullable<DefectAnimationKind>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectAnimationKind>> Create_NullableDefectAnimationKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<DefectAnimationKind>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectAnimationKind>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<DefectAnimationKind>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<DefectAnimationKind>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectKind> DefectKind
        {
            get => _DefectKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectKind>)Options.GetTypeInfo(typeof(DefectKind));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectKind> Create_DefectKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DefectKind>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DefectKind> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(DefectKind), new global::System.Text.Json.Serialization.JsonStringEnumConverter<DefectKind>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<DefectKind>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectKind>> NullableDefectKind
        {
            get => _NullableDefectKind ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectKind>>)Options.GetTypeInfo(typeof(global::System.Nullable<DefectKind>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectKind>> Create_NullableDefectKind(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<DefectKind>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DefectKind>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<DefectKind>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<DefectKind>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DissociationStage> DissociationStage
        {
            get => _DissociationStage ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DissociationStage>)Options.GetTypeInfo(typeof(DissociationStage));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DissociationStage> Create_DissociationStage(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<DissociationStage>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<DissociationStage> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = ExpandConverter(typeof(DissociationStage), new global::System.Text.Json.Serialization.JsonStringEnumConverter<DissociationStage>(), options, validateCanConvert: true);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<DissociationStage>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DissociationStage>> NullableDissociationStage
        {
            get => _NullableDissociationStage ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DissociationStage>>)Options.GetTypeInfo(typeof(global::System.Nullable<DissociationStage>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DissociationStage>> Create_NullableDissociationStage(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<DissociationStage>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<DissociationStage>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<DissociationStage>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<DissociationStage>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<CrystalDefectsEntryState>> ListCrystalDefectsEntryState
        {
            get => _ListCrystalDefectsEntryState ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<CrystalDefectsEntryState>>)Options.GetTypeInfo(typeof(List<CrystalDefectsEntryState>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<CrystalDefectsEntryState>> Create_ListCrystalDefectsEntryState(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<List<CrystalDefectsEntryState>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<List<CrystalDefectsEntryState>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<List<CrystalDefectsEntryState>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<List<CrystalDefectsEntryState>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsEntryState>(),
                    SerializeHandler = ListCrystalDefectsEntryStateSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<List<CrystalDefectsEntryState>, CrystalDefectsEntryState>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private void ListCrystalDefectsEntryStateSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, List<CrystalDefectsEntryState> value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            for (int i = 0; i < value.Count; i++)
            {
                CrystalDefectsEntryStateSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Int32
        {
            get => _Int32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>)Options.GetTypeInfo(typeof(int));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> Create_Int32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<int>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.Int32Converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<int>> NullableInt32
        {
            get => _NullableInt32 ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<int>>)Options.GetTypeInfo(typeof(global::System.Nullable<int>));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<int>> Create_NullableInt32(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<int>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Nullable<int>> jsonTypeInfo))
            {
                global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<int>(options);
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Nullable<int>>(options, converter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> String
        {
            get => _String ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>)Options.GetTypeInfo(typeof(string));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        protected override global::System.Text.Json.JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;
        /// <summary>
        /// Creates a new instance of <see cref="CrystalDefectsStateJsonContext"/>.
        /// </summary>
        public CrystalDefectsStateJsonContext() : base(null)
        {
        }
        /// <summary>
        /// Creates a new instance of <see cref="CrystalDefectsStateJsonContext"/> using the provided <paramref name="options"/>.
        /// </summary>
        public CrystalDefectsStateJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            global::System.Text.Json.Serialization.JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            if (converter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }

            jsonTypeInfo = null;
            return false;
        }

        private static global::System.Text.Json.Serialization.JsonConverter? GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            for (int i = 0; i < options.Converters.Count; i++)
            {
                global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
                if (converter?.CanConvert(type) == true)
                {
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }

            return null;
        }

        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            if (validateCanConvert && !converter.CanConvert(type))
            {
                throw new global::System.InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                converter = factory.CreateConverter(type, options)!;
                if (converter is null or global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    throw new global::System.InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            return converter;
        }
        /// <inheritdoc/>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? GetTypeInfo(global::System.Type type)
        {
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? typeInfo);
            return typeInfo;
        }

        /// <summary>
        /// Returns the generated <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> for the specified type, if it's supported by this context.
        /// </summary>
        /// <param name="type">The type for which to get generated metadata.</param>
        /// <param name="options">The <see cref="global::System.Text.Json.JsonSerializerOptions"/> for which to get the metadata.</param>
        /// <returns>The generated <see cref="global::System.Text.Json.Serialization.Metadata.JsonTypeInfo"/> instance, or <see langword="null"/> if it's not supported.</returns>
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            if (type == typeof(bool?))
            {
                return Create_NullableBoolean(options);
            }

            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(double?))
            {
                return Create_NullableDouble(options);
            }

            if (type == typeof(double[]))
            {
                return Create_DoubleArray(options);
            }

            if (type == typeof(CrystalDefectsCellsState))
            {
                return Create_CrystalDefectsCellsState(options);
            }

            if (type == typeof(CrystalDefectsEntryState))
            {
                return Create_CrystalDefectsEntryState(options);
            }

            if (type == typeof(CrystalDefectsState))
            {
                return Create_CrystalDefectsState(options);
            }

            if (type == typeof(DefectBondArrows))
            {
                return Create_DefectBondArrows(options);
            }

            if (type == typeof(DefectBondArrows?))
            {
                return Create_NullableDefectBondArrows(options);
            }

            if (type == typeof(DefectColorMode))
            {
                return Create_DefectColorMode(options);
            }

            if (type == typeof(DefectColorMode?))
            {
                return Create_NullableDefectColorMode(options);
            }

            if (type == typeof(DefectDisplacementPart))
            {
                return Create_DefectDisplacementPart(options);
            }

            if (type == typeof(DefectDisplacementPart?))
            {
                return Create_NullableDefectDisplacementPart(options);
            }

            if (type == typeof(DefectStrainComponent))
            {
                return Create_DefectStrainComponent(options);
            }

            if (type == typeof(DefectStrainComponent?))
            {
                return Create_NullableDefectStrainComponent(options);
            }

            if (type == typeof(AnnihilationCase))
            {
                return Create_AnnihilationCase(options);
            }

            if (type == typeof(AnnihilationCase?))
            {
                return Create_NullableAnnihilationCase(options);
            }

            if (type == typeof(DefectAnimationKind))
            {
                return Create_DefectAnimationKind(options);
            }

            if (type == typeof(DefectAnimationKind?))
            {
                return Create_NullableDefectAnimationKind(options);
            }

            if (type == typeof(DefectKind))
            {
                return Create_DefectKind(options);
            }

            if (type == typeof(DefectKind?))
            {
                return Create_NullableDefectKind(options);
            }

            if (type == typeof(DissociationStage))
            {
                return Create_DissociationStage(options);
            }

            if (type == typeof(DissociationStage?))
            {
                return Create_NullableDissociationStage(options);
            }

            if (type == typeof(global::System.Collections.Generic.List<global::Brivirel.ViewModels.Tools.CrystalDefects.CrystalDefectsEntryState>))
            {
                return Create_ListCrystalDefectsEntryState(options);
            }

            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(int?))
            {
                return Create_NullableInt32(options);
            }

            if (type == typeof(string))
            {
                return Create_String(options);
            }

            return null;
        }
    }
}

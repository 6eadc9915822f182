#pragma warning disable

namespace Brivirel.ViewModels.Tools.Crystallography
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;
    using global::Brivirel.Models.Results;
    using global::Brivirel.ViewModels.Base;
    using global::Brivirel.ViewModels.Tools.Crystallography;

    internal sealed partial class CrystallographyStateJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// These options apply to every type in this context. Null-valued properties are omitted on
        /// write, so a missing key and an explicit null read back the same way. Output is indented
        /// to keep the file readable by hand.
        /// </summary>
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new global::System.Text.Json.JsonSerializerOptions()
        {
            // WhenWritingNull applies only to reference types and Nullable<T> values such as the
            // bool?, double? and CrystalSourceKind? entries below. A plain double property holding
            // 0 is still written as 0, because a non-nullable value type is never null.
            DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = true
        };

        /// <summary>
        /// The property names are pre-encoded once and reused on every write, which avoids escaping
        /// them each time. These strings define the JSON keys, so changing one breaks reading files
        /// saved earlier.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PhaseLabel = global::System.Text.Json.JsonEncodedText.Encode("PhaseLabel");
        /// <summary>
        /// Every key here consists of plain ASCII letters, so Encode with the default encoder
        /// leaves each one unchanged and the escaped bytes equal the raw name. These options leave
        /// case-insensitive matching off, so a saved key with different casing, such as showatoms,
        /// matches none of these names.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowAtoms = global::System.Text.Json.JsonEncodedText.Encode("ShowAtoms");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowBonds = global::System.Text.Json.JsonEncodedText.Encode("ShowBonds");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowCell = global::System.Text.Json.JsonEncodedText.Encode("ShowCell");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowPolyhedronCenters = global::System.Text.Json.JsonEncodedText.Encode("ShowPolyhedronCenters");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ColorScheme = global::System.Text.Json.JsonEncodedText.Encode("ColorScheme");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LabelSize = global::System.Text.Json.JsonEncodedText.Encode("LabelSize");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Background = global::System.Text.Json.JsonEncodedText.Encode("Background");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Outline = global::System.Text.Json.JsonEncodedText.Encode("Outline");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Rules = global::System.Text.Json.JsonEncodedText.Encode("Rules");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PolyhedronSites = global::System.Text.Json.JsonEncodedText.Encode("PolyhedronSites");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Clip = global::System.Text.Json.JsonEncodedText.Encode("Clip");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SphereRadius = global::System.Text.Json.JsonEncodedText.Encode("SphereRadius");
        /// <summary>
        /// The three centre coordinates are separate flat keys rather than one nested object. A
        /// file that lacks only one of them still has the other two matched by name.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SphereCenterX = global::System.Text.Json.JsonEncodedText.Encode("SphereCenterX");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SphereCenterY = global::System.Text.Json.JsonEncodedText.Encode("SphereCenterY");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SphereCenterZ = global::System.Text.Json.JsonEncodedText.Encode("SphereCenterZ");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MaxBondLength = global::System.Text.Json.JsonEncodedText.Encode("MaxBondLength");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RemovedBonds = global::System.Text.Json.JsonEncodedText.Encode("RemovedBonds");
        /// <summary>
        /// Level and ProbabilityLevel are distinct keys. A property renamed from one to the other
        /// would read the wrong stored value, or none at all, from existing files.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Level = global::System.Text.Json.JsonEncodedText.Encode("Level");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Label = global::System.Text.Json.JsonEncodedText.Encode("Label");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Ordinal = global::System.Text.Json.JsonEncodedText.Encode("Ordinal");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_A = global::System.Text.Json.JsonEncodedText.Encode("A");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_B = global::System.Text.Json.JsonEncodedText.Encode("B");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_C = global::System.Text.Json.JsonEncodedText.Encode("C");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Element = global::System.Text.Json.JsonEncodedText.Encode("Element");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Visible = global::System.Text.Json.JsonEncodedText.Encode("Visible");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Color = global::System.Text.Json.JsonEncodedText.Encode("Color");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Opacity = global::System.Text.Json.JsonEncodedText.Encode("Opacity");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RadiusScale = global::System.Text.Json.JsonEncodedText.Encode("RadiusScale");
        /// <summary>
        /// ShowLabel and ShowLabels differ only by the trailing s and are separate keys. Merging or
        /// renaming either one has to keep both spellings distinct.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowLabel = global::System.Text.Json.JsonEncodedText.Encode("ShowLabel");
        /// <summary>
        /// Label, LabelText, PhaseLabel and SourceLabel are four independent keys. Matching is by
        /// whole name, so none of them matches a shorter prefix such as Label.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LabelText = global::System.Text.Json.JsonEncodedText.Encode("LabelText");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FaceColor = global::System.Text.Json.JsonEncodedText.Encode("FaceColor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FaceOpacity = global::System.Text.Json.JsonEncodedText.Encode("FaceOpacity");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowFaces = global::System.Text.Json.JsonEncodedText.Encode("ShowFaces");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_EdgeColor = global::System.Text.Json.JsonEncodedText.Encode("EdgeColor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_EdgeWidth = global::System.Text.Json.JsonEncodedText.Encode("EdgeWidth");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowEdges = global::System.Text.Json.JsonEncodedText.Encode("ShowEdges");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Central = global::System.Text.Json.JsonEncodedText.Encode("Central");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CentralOrdinal = global::System.Text.Json.JsonEncodedText.Encode("CentralOrdinal");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Neighbor = global::System.Text.Json.JsonEncodedText.Encode("Neighbor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_NeighborOrdinal = global::System.Text.Json.JsonEncodedText.Encode("NeighborOrdinal");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Width = global::System.Text.Json.JsonEncodedText.Encode("Width");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Height = global::System.Text.Json.JsonEncodedText.Encode("Height");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_X = global::System.Text.Json.JsonEncodedText.Encode("X");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Y = global::System.Text.Json.JsonEncodedText.Encode("Y");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_State = global::System.Text.Json.JsonEncodedText.Encode("State");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Z = global::System.Text.Json.JsonEncodedText.Encode("Z");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_W = global::System.Text.Json.JsonEncodedText.Encode("W");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TargetX = global::System.Text.Json.JsonEncodedText.Encode("TargetX");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TargetY = global::System.Text.Json.JsonEncodedText.Encode("TargetY");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TargetZ = global::System.Text.Json.JsonEncodedText.Encode("TargetZ");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Radius = global::System.Text.Json.JsonEncodedText.Encode("Radius");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_View = global::System.Text.Json.JsonEncodedText.Encode("View");
        /// <summary>
        /// Structures, StructureFocused and StructureDetached are separate top-level names. A
        /// collection stored under Structures is read through whichever list or dictionary metadata
        /// its property type maps to in the resolver below.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Structures = global::System.Text.Json.JsonEncodedText.Encode("Structures");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Window = global::System.Text.Json.JsonEncodedText.Encode("Window");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_StructureFocused = global::System.Text.Json.JsonEncodedText.Encode("StructureFocused");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_StructureDetached = global::System.Text.Json.JsonEncodedText.Encode("StructureDetached");
        /// <summary>
        /// The "UVersion" key further down is just a stored property name like the others; Load
        /// performs no version check on it.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RememberCustomizationsBetweenSessions = global::System.Text.Json.JsonEncodedText.Encode("RememberCustomizationsBetweenSessions");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Customizations = global::System.Text.Json.JsonEncodedText.Encode("Customizations");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CellText = global::System.Text.Json.JsonEncodedText.Encode("CellText");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Source = global::System.Text.Json.JsonEncodedText.Encode("Source");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PresetKey = global::System.Text.Json.JsonEncodedText.Encode("PresetKey");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SourceLabel = global::System.Text.Json.JsonEncodedText.Encode("SourceLabel");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsEdited = global::System.Text.Json.JsonEncodedText.Encode("IsEdited");
        /// <summary>
        /// PowderPackingFraction and DeclaredDensity are read as numbers through the double, float
        /// or nullable entries, depending on each property's declared type. JSON text that does not
        /// match that type fails the read.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PowderPackingFraction = global::System.Text.Json.JsonEncodedText.Encode("PowderPackingFraction");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_DeclaredDensity = global::System.Text.Json.JsonEncodedText.Encode("DeclaredDensity");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Radiation = global::System.Text.Json.JsonEncodedText.Encode("Radiation");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TwoTheta = global::System.Text.Json.JsonEncodedText.Encode("TwoTheta");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Style = global::System.Text.Json.JsonEncodedText.Encode("Style");
        /// <summary>
        /// RepeatA, RepeatB and RepeatC are stored as three separate keys, as are RepeatIndex and
        /// the other Repeat-prefixed names. A reader must match each one exactly.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RepeatA = global::System.Text.Json.JsonEncodedText.Encode("RepeatA");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RepeatB = global::System.Text.Json.JsonEncodedText.Encode("RepeatB");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RepeatC = global::System.Text.Json.JsonEncodedText.Encode("RepeatC");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowBoundaryAtoms = global::System.Text.Json.JsonEncodedText.Encode("ShowBoundaryAtoms");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_CompleteCoordination = global::System.Text.Json.JsonEncodedText.Encode("CompleteCoordination");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowLabels = global::System.Text.Json.JsonEncodedText.Encode("ShowLabels");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BallScale = global::System.Text.Json.JsonEncodedText.Encode("BallScale");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsPerspective = global::System.Text.Json.JsonEncodedText.Encode("IsPerspective");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsSphere = global::System.Text.Json.JsonEncodedText.Encode("IsSphere");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Appearance = global::System.Text.Json.JsonEncodedText.Encode("Appearance");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Camera = global::System.Text.Json.JsonEncodedText.Encode("Camera");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsAutomaticBondLength = global::System.Text.Json.JsonEncodedText.Encode("IsAutomaticBondLength");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BondLengthLimit = global::System.Text.Json.JsonEncodedText.Encode("BondLengthLimit");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowOptions = global::System.Text.Json.JsonEncodedText.Encode("ShowOptions");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_OptionsTabIndex = global::System.Text.Json.JsonEncodedText.Encode("OptionsTabIndex");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_UVersion = global::System.Text.Json.JsonEncodedText.Encode("UVersion");
        /// <summary>
        /// The names from here down are ordinary keys handled like the earlier ones. Adding a new
        /// persisted property means adding its encoded name and its property metadata together, or
        /// the key will not appear.
        /// </summary>
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ProbabilityLevel = global::System.Text.Json.JsonEncodedText.Encode("ProbabilityLevel");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_DisplacementMagnification = global::System.Text.Json.JsonEncodedText.Encode("DisplacementMagnification");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PolyhedronOpacity = global::System.Text.Json.JsonEncodedText.Encode("PolyhedronOpacity");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowPolyhedronVertices = global::System.Text.Json.JsonEncodedText.Encode("ShowPolyhedronVertices");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowBondsInsidePolyhedra = global::System.Text.Json.JsonEncodedText.Encode("ShowBondsInsidePolyhedra");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ShowVoidSpheres = global::System.Text.Json.JsonEncodedText.Encode("ShowVoidSpheres");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AnimateThermalMotion = global::System.Text.Json.JsonEncodedText.Encode("AnimateThermalMotion");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ThermalAmplitude = global::System.Text.Json.JsonEncodedText.Encode("ThermalAmplitude");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_PlaybackRate = global::System.Text.Json.JsonEncodedText.Encode("PlaybackRate");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_RepeatIndex = global::System.Text.Json.JsonEncodedText.Encode("RepeatIndex");

        /// <summary>
        /// Builds the string metadata when the resolver matches typeof(string). The result is
        /// either a wrapper around a converter the caller registered in options, or the library's
        /// own string converter.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> Create_String(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Falls back to the built-in string converter only when no custom converter in the
            // options claims string.
            if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string> jsonTypeInfo))
            {
                // CreateValueInfo treats the converter as handling the whole value, so a string is
                // read and written as a single JSON token with no per-property metadata. A JSON
                // null token reads back as a null string.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<string>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.StringConverter);
            }
            // Marks this context as the source of the type info, so the options can tell which
            // resolver produced the metadata.
            jsonTypeInfo.OriginatingResolver = this;
            // A new JsonTypeInfo is built on every call, and this method keeps no cache of its
            // own. Reuse depends on the caller holding on to the result.
            return jsonTypeInfo;
        }
        /// <summary>
        /// Reports the options the metadata was generated for. The base context uses them to decide
        /// whether its generated fast paths fit the options it was constructed with.
        /// </summary>
        protected override global::System.Text.Json.JsonSerializerOptions GeneratedSerializerOptions { get; } = s_defaultOptions;
        /// <summary>
        /// The shared instance gets its own copy of the default options, so anything that locks or
        /// changes those options never touches s_defaultOptions. Load and Save both go through this
        /// instance.
        /// </summary>
        public static CrystallographyStateJsonContext Default { get; } = new CrystallographyStateJsonContext(new global::System.Text.Json.JsonSerializerOptions(s_defaultOptions));

        /// <summary>
        /// Passing null lets the base class bind this context to default options. Options passed to
        /// the other constructor become bound to this context instead.
        /// </summary>
        public CrystallographyStateJsonContext() : base(null)
        {
        }

        /// <summary>
        /// Default uses this overload with a fresh copy of s_defaultOptions. Callers that want
        /// different settings, for example WriteIndented set to false, can build their own options
        /// and pass them here.
        /// </summary>
        public CrystallographyStateJsonContext(global::System.Text.Json.JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// A converter registered in the options takes precedence over the built-in metadata for a
        /// type. This lets callers override how, for example, strings are written without
        /// regenerating the context.
        /// </summary>
        private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(global::System.Text.Json.JsonSerializerOptions options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
        {
            // The lookup uses the exact metadata type, for example typeof(string). A converter
            // written only for object is asked CanConvert with that type and must answer true
            // itself to be picked.
            global::System.Text.Json.Serialization.JsonConverter converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
            // A non-null result means a runtime converter claimed the type. It overrides the
            // built-in handling entirely, including how nulls and escaping are written, as far as
            // that converter decides.
            if (converter != null)
            {
                // The custom converter is wrapped as value metadata, so any property metadata for
                // the type is bypassed while that converter is registered.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
                return true;
            }
            // The out parameter must be assigned on every path. Null together with false tells
            // Create_String to fall back to StringConverter.
            jsonTypeInfo = null;
            return false;
        }

        /// <summary>
        /// The first matching converter in the options' Converters list wins, so registration order
        /// matters when several can handle the same type.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter GetRuntimeConverterForType(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // This scan runs when metadata is created, not for each value written. With three
            // registered converters where only the third can convert, CanConvert is called three
            // times before a match is returned.
            for (int i = 0; i < options.Converters.Count; i++)
            {
                // The Converters list accepts entries as objects, so the element is typed nullable
                // here. A null entry is tolerated rather than dereferenced.
                global::System.Text.Json.Serialization.JsonConverter? converter = options.Converters[i];
                // For a null entry, converter?.CanConvert yields null, and null == true is false,
                // so the loop moves on to the next entry instead of throwing.
                if (converter?.CanConvert(type) == true)
                {
                    // validateCanConvert is false because CanConvert was just checked in the loop.
                    return ExpandConverter(type, converter, options, validateCanConvert: false);
                }
            }
            // No registered converter claims the type. The caller then uses its own default
            // converter.
            return null;
        }

        /// <summary>
        /// Turns a converter that is known, or checked, to handle the type into one that can read
        /// and write values directly. It expands a factory one level and rejects factories that
        /// yield nothing usable.
        /// </summary>
        private static global::System.Text.Json.Serialization.JsonConverter ExpandConverter(global::System.Type type, global::System.Text.Json.Serialization.JsonConverter converter, global::System.Text.Json.JsonSerializerOptions options, bool validateCanConvert = true)
        {
            // When a caller passes true or relies on the default, a converter that answers false
            // for the type is refused here instead of failing later during a read or write.
            if (validateCanConvert && !converter.CanConvert(type))
            {
                // The message names the converter's runtime type and the target type, so the
                // offending registration can be identified from the exception alone.
                throw new global::System.InvalidOperationException(global::System.String.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
            }

            // A factory is turned into a concrete converter for the type. A factory that returns
            // null or another factory is rejected, because the metadata needs a converter that can
            // actually read and write values.
            if (converter is global::System.Text.Json.Serialization.JsonConverterFactory factory)
            {
                // The factory receives the same options it was found in, so it can look up
                // converters for inner types from that same Converters list.
                converter = factory.CreateConverter(type, options);
                // Only one level of expansion is done. A factory that returns another factory is
                // not expanded again but rejected outright.
                if (converter is null || converter is global::System.Text.Json.Serialization.JsonConverterFactory)
                {
                    // The message names the factory, not the target type, since the factory's
                    // CreateConverter produced the unusable result.
                    throw new global::System.InvalidOperationException(global::System.String.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
                }
            }

            // The result is either the original non-factory converter or the concrete converter
            // the factory built for this type.
            return converter;
        }

        /// <summary>
        /// Resolution goes through Options, which caches type infos and calls back into the
        /// resolver below. Unregistered types return null here rather than throwing.
        /// </summary>
        public override global::System.Text.Json.Serialization.Metadata.JsonTypeInfo GetTypeInfo(global::System.Type type)
        {
            // The boolean result is ignored. For a type the resolver does not list, TryGetTypeInfo
            // reports false and leaves info null, and that null is what gets returned.
            Options.TryGetTypeInfo(type, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? info);
            // The ! operator changes only the compile-time nullability. At run time a null info
            // passes through to the caller unchanged.
            return info!;
        }

        /// <summary>
        /// Maps each registered type to its metadata factory by exact type match. Nullable forms
        /// such as bool? and CrystalSourceKind? have their own entries, so a new nullable property
        /// type needs its own branch. Anything unlisted returns null, which makes serializing it
        /// fail.
        /// </summary>
        global::System.Text.Json.Serialization.Metadata.JsonTypeInfo? global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver.GetTypeInfo(global::System.Type type, global::System.Text.Json.JsonSerializerOptions options)
        {
            // Types are compared by equality in a fixed order and the first match returns. Each
            // type appears once, so order affects only how many comparisons run: string, the last
            // entry, is matched on the 24th comparison.
            if (type == typeof(bool))
            {
                return Create_Boolean(options);
            }

            // A JSON null can be stored only through the nullable metadata. A property declared as
            // plain bool that meets null in a file fails the read with a JsonException.
            if (type == typeof(bool?))
            {
                return Create_NullableBoolean(options);
            }

            // double and float get separate metadata by declared type. A float property reads
            // 0.123456789 as the nearest single-precision value, which writes back as 0.12345679.
            if (type == typeof(double))
            {
                return Create_Double(options);
            }

            if (type == typeof(double?))
            {
                return Create_NullableDouble(options);
            }

            if (type == typeof(float))
            {
                return Create_Single(options);
            }

            if (type == typeof(float?))
            {
                return Create_NullableSingle(options);
            }

            // Types from Brivirel.Models.Results and Brivirel.ViewModels.Base are listed alongside
            // the crystallography types. Each gets its object metadata from its own Create_
            // factory using the encoded key names above.
            if (type == typeof(global::Brivirel.Models.Results.StructureAppearanceEntry))
            {
                return Create_StructureAppearanceEntry(options);
            }

            if (type == typeof(global::Brivirel.Models.Results.StructureAppearanceRule))
            {
                return Create_StructureAppearanceRule(options);
            }

            if (type == typeof(global::Brivirel.Models.Results.StructureRemovedBond))
            {
                return Create_StructureRemovedBond(options);
            }

            // DetachedWindowPlacement matches only by exact type. A class derived from it falls
            // through to the final null, because Type equality does not follow inheritance.
            if (type == typeof(global::Brivirel.ViewModels.Base.DetachedWindowPlacement))
            {
                return Create_DetachedWindowPlacement(options);
            }

            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCameraState))
            {
                return Create_CrystallographyCameraState(options);
            }

            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyCustomizations))
            {
                return Create_CrystallographyCustomizations(options);
            }

            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyState))
            {
                return Create_CrystallographyState(options);
            }

            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyStructureCustomization))
            {
                return Create_CrystallographyStructureCustomization(options);
            }

            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyViewChoices))
            {
                return Create_CrystallographyViewChoices(options);
            }

            // CrystalSourceKind has a Nullable form two branches down, which shows it is a value
            // type. The plain and nullable forms each need their own entry.
            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystalSourceKind))
            {
                return Create_CrystalSourceKind(options);
            }

            if (type == typeof(global::Brivirel.ViewModels.Tools.Crystallography.CrystalSourceKind?))
            {
                return Create_NullableCrystalSourceKind(options);
            }

            // Only this exact generic Dictionary type matches. A property declared as
            // IDictionary<string, CrystallographyStructureCustomization> or as a Dictionary
            // subclass would not. The string keys become JSON property names as they stand,
            // because these options set no dictionary key policy.
            if (type == typeof(global::System.Collections.Generic.Dictionary<string, global::Brivirel.ViewModels.Tools.Crystallography.CrystallographyStructureCustomization>))
            {
                return Create_DictionaryStringCrystallographyStructureCustomization(options);
            }

            // List<StructureAppearanceRule> matches by exact type. An array or IList of the same
            // element type is a different Type and gets no metadata from this resolver.
            if (type == typeof(global::System.Collections.Generic.List<global::Brivirel.Models.Results.StructureAppearanceRule>))
            {
                return Create_ListStructureAppearanceRule(options);
            }

            // List<StructureRemovedBond> has its own entry because each closed generic list is a
            // distinct Type. The element type StructureRemovedBond is registered separately above.
            if (type == typeof(global::System.Collections.Generic.List<global::Brivirel.Models.Results.StructureRemovedBond>))
            {
                return Create_ListStructureRemovedBond(options);
            }

            // List<string> is registered separately from string. Element strings still pass
            // through the string metadata, so a runtime string converter registered in options
            // also shapes list items.
            if (type == typeof(global::System.Collections.Generic.List<string>))
            {
                return Create_ListString(options);
            }

            // int and int? follow the same split as bool and double. Only the nullable form
            // accepts a JSON null, and only when WhenWritingNull has not already dropped the key
            // on write.
            if (type == typeof(int))
            {
                return Create_Int32(options);
            }

            if (type == typeof(int?))
            {
                return Create_NullableInt32(options);
            }

            // string is checked last. Create_String is the only factory here that consults runtime
            // converters before its built-in default.
            if (type == typeof(string))
            {
                return Create_String(options);
            }

            // Any type not listed above lands here, including subclasses and interface-typed
            // properties of listed types, because matching is by exact Type rather than
            // assignability.
            return null;
        }
    }
}

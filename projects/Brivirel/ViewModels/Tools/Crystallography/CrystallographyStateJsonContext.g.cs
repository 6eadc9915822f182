#pragma warning disable CS8669

namespace Brivirel.ViewModels.Tools.Crystallography
{
    using Brivirel.Models.Results;
    using System;
    using System.Collections.Generic;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    /// <summary>
    /// Источник, созданный SourceGenerator System.Text.Json.
    /// </summary>
    internal sealed partial class CrystallographyStateJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
    {
        private void StructureAppearanceEntrySerializeHandler(Utf8JsonWriter writer, global::Brivirel.Models.Results.StructureAppearanceEntry? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            string? valuePhaseLabel = value.PhaseLabel;
            if (valuePhaseLabel != null)
            {
                writer.WriteString(PropName_PhaseLabel, valuePhaseLabel);
            }

            writer.WriteBoolean(PropName_ShowAtoms, value.ShowAtoms);
            writer.WriteBoolean(PropName_ShowBonds, value.ShowBonds);
            writer.WriteBoolean(PropName_ShowCell, value.ShowCell);
            writer.WriteBoolean(PropName_ShowPolyhedronCenters, value.ShowPolyhedronCenters);

            string? valueColorScheme = value.ColorScheme;
            if (valueColorScheme != null)
            {
                writer.WriteString(PropName_ColorScheme, valueColorScheme);
            }

            double? valueLabelSize = value.LabelSize;
            if (valueLabelSize != null)
            {
                writer.WritePropertyName(PropName_LabelSize);
                JsonSerializer.Serialize(writer, valueLabelSize, NullableDouble);
            }

            string? valueBackground = value.Background;
            if (valueBackground != null)
            {
                writer.WriteString(PropName_Background, valueBackground);
            }

            string? valueOutline = value.Outline;
            if (valueOutline != null)
            {
                writer.WriteString(PropName_Outline, valueOutline);
            }

            global::System.Collections.Generic.List<global::Brivirel.Models.Results.StructureAppearanceRule>? valueRules = value.Rules;
            if (valueRules != null)
            {
                writer.WritePropertyName(PropName_Rules);
                ListStructureAppearanceRuleSerializeHandler(writer, valueRules);
            }

            global::System.Collections.Generic.List<string>? valuePolyhedronSites = value.PolyhedronSites;
            if (valuePolyhedronSites != null)
            {
                writer.WritePropertyName(PropName_PolyhedronSites);
                ListStringSerializeHandler(writer, valuePolyhedronSites);
            }

            string? valueClip = value.Clip;
            if (valueClip != null)
            {
                writer.WriteString(PropName_Clip, valueClip);
            }

            double? valueSphereRadius = value.SphereRadius;
            if (valueSphereRadius != null)
            {
                writer.WritePropertyName(PropName_SphereRadius);
                JsonSerializer.Serialize(writer, valueSphereRadius, NullableDouble);
            }

            double? valueSphereCenterX = value.SphereCenterX;
            if (valueSphereCenterX != null)
            {
                writer.WritePropertyName(PropName_SphereCenterX);
                JsonSerializer.Serialize(writer, valueSphereCenterX, NullableDouble);
            }

            double? valueSphereCenterY = value.SphereCenterY;
          if (valueSphereCenterY != null)
          {
              writer.WritePropertyName(PropName_SphereCenterY);
              JsonSerializer.Serialize(writer, valueSphereCenterY, NullableDouble);
          }

          double? valueSphereCenterZ = value.SphereCenterZ;
          if (valueSphereCenterZ != null)
          {
              writer.WritePropertyName(PropName_SphereCenterZ);
              JsonSerializer.Serialize(writer, valueSphereCenterZ, NullableDouble);
          }

          double? valueMaxBondLength = value.MaxBondLength;
          if (valueMaxBondLength != null)
          {
              writer.WritePropertyName(PropName_MaxBondLength);
              JsonSerializer.Serialize(writer, valueMaxBondLength, NullableDouble);
          }

          global::System.Collections.Generic.List<global::Brivirel.Models.Results.StructureRemovedBond>? valueRemovedBonds = value.RemovedBonds;
          if (valueRemovedBonds != null)
          {
              writer.WritePropertyName(PropName_RemovedBonds);
              ListStructureRemovedBondSerializeHandler(writer, valueRemovedBonds);
          }

          writer.WriteEndObject();
      }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.Models.Results.StructureAppearanceRule> Create_StructureAppearanceRule(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.Models.Results.StructureAppearanceRule>(options, out JsonTypeInfo<global::Brivirel.Models.Results.StructureAppearanceRule>? jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Brivirel.Models.Results.StructureAppearanceRule> objectInfo = new JsonObjectInfoValues<global::Brivirel.Models.Results.StructureAppearanceRule>()
                {
                    ObjectCreator = () => new global::Brivirel.Models.Results.StructureAppearanceRule(),
                    PropertyMetadataInitializer = _ => StructureAppearanceRulePropInit(options),
                    ConstructorAttributeProviderFactory = () => typeof(global::Brivirel.Models.Results.StructureAppearanceRule).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
                    SerializeHandler = StructureAppearanceRuleSerializeHandler
                };
                jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Brivirel.Models.Results.StructureAppearanceRule>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

          /// <summary>
        /// Gets an instance of <see cref="JsonTypeInfo{T}"/> for <see cref="global::Brivirel.Models.Results.StructureAppearanceRule"/>.
          /// </summary>
          public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.Models.Results.StructureAppearanceRule> StructureAppearanceRule
          {
            get => _StructureAppearanceRule ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Brivirel.Models.Results.StructureAppearanceRule>)Options.GetTypeInfo(typeof(global::Brivirel.Models.Results.StructureAppearanceRule));
          }
    }
}

/*
 * Adds System.Text.Json metadata for GoniometerOptions and IncidentAntiScatterSlitOptions to
 * SavedDiffractometerJsonContext, and exposes cached type info for the slit and for
 * IncidentOpticsOptions. Each record is described in three ways that must stay in step: property
 * metadata with its names and getters, a serialize handler that writes the same members in the
 * same order, and constructor-parameter slots whose positions index the args array that the
 * creator reads. Create_IncidentAntiScatterSlitOptions ties the slit's three into one type info
 * unless the options carry a runtime converter. Reading builds each object through its args
 * creator, because every setter throws.
 */
#pragma warning disable

namespace Brivirel.ViewModels.Tools.Diffractometer.Library
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Immutable;
  using System.Diagnostics.CodeAnalysis;
  using System.Runtime.CompilerServices;
  using System.Text.Encodings.Web;
  using System.Text.Json;
  using System.Text.Json.Serialization;
  using System.Text.Json.Serialization.Metadata;
  using Brivirel.ViewModels.Tools.Diffractometer.Options;
  using global::Pelrenia.Diffractometer;

  internal sealed partial class SavedDiffractometerJsonContext : JsonSerializerContext, IJsonTypeInfoResolver
  {
    /// <summary>
    /// Builds the property metadata for GoniometerOptions, one entry per public property, in the
    /// same order that the serialize handler writes them. The names given here are the JSON keys,
    /// because no JsonPropertyName overrides them.
    /// </summary>
    private static JsonPropertyInfo[] GoniometerOptionsPropInit(JsonSerializerOptions options)
    {
      // Mode is typed with the enum, and Converter is null, so the converter comes from the
      // options and resolver for GoniometerMode. The setter throws because the property is
      // init-only; reading sets Mode through the object initializer in the creator, never through
      // this setter.
      JsonPropertyInfoValues<global::Pelrenia.Diffractometer.GoniometerMode> info0 = new JsonPropertyInfoValues<global::Pelrenia.Diffractometer.GoniometerMode>
      {
        // These flags describe the member as a public, non-virtual property.
        // AttributeProviderFactory runs its reflection lookup only when attributes are asked for,
        // and it finds the property only if its name and type still match the strings and typeof
        // given here.
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).Mode,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "Mode",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("Mode", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Pelrenia.Diffractometer.GoniometerMode), global::System.Array.Empty<global::System.Type>(), null),
      };
      // PrimaryRadiusMm is slot 1 of seven. A null NumberHandling here defers to the options, so a
      // quoted number such as "120" is accepted on read only if the options allow reading numbers
      // from strings.
      JsonPropertyInfoValues<double> info1 = new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).PrimaryRadiusMm,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "PrimaryRadiusMm",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("PrimaryRadiusMm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      };
      // HasSecondaryRadius is a plain bool with no converter. The getter casts the boxed object to
      // GoniometerOptions, so this metadata must only ever be used with that type.
      JsonPropertyInfoValues<bool> info2 = new JsonPropertyInfoValues<bool>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).HasSecondaryRadius,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "HasSecondaryRadius",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("HasSecondaryRadius", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
      };
      // SecondaryRadiusMm keeps its own entry, separate from the flag before it. Nothing here ties
      // the two together: a file that holds true for the flag and any number here restores both as
      // written.
      JsonPropertyInfoValues<double> info3 = new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).SecondaryRadiusMm,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "SecondaryRadiusMm",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("SecondaryRadiusMm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      };
      // HasFixedOmega sits at index 4, right before the angle it pairs with. Inserting a member
      // between them would shift every later index in this list, in the handler and in the
      // constructor slots.
      JsonPropertyInfoValues<bool> info4 = new JsonPropertyInfoValues<bool>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).HasFixedOmega,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "HasFixedOmega",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("HasFixedOmega", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
      };
      // FixedOmegaDeg, index 5. Like the other doubles it has no per-property number handling, so
      // any string or named-literal handling comes only from the options.
      JsonPropertyInfoValues<double> info5 = new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).FixedOmegaDeg,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "FixedOmegaDeg",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("FixedOmegaDeg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      };
      // TwoThetaDeg is the last entry, index 6. The returned array below lists info0 to info6 in
      // this same order, which is the order the members are reported in.
      JsonPropertyInfoValues<double> info6 = new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions)obj).TwoThetaDeg,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "TwoThetaDeg",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions).GetProperty("TwoThetaDeg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      };
      // Each CreatePropertyInfo is bound to these options, so the result belongs to this options
      // instance only and must not be shared with another.
      return
      [
        JsonMetadataServices.CreatePropertyInfo<global::Pelrenia.Diffractometer.GoniometerMode>(options, info0),
        JsonMetadataServices.CreatePropertyInfo<double>(options, info1),
        JsonMetadataServices.CreatePropertyInfo<bool>(options, info2),
        JsonMetadataServices.CreatePropertyInfo<double>(options, info3),
        JsonMetadataServices.CreatePropertyInfo<bool>(options, info4),
        JsonMetadataServices.CreatePropertyInfo<double>(options, info5),
        JsonMetadataServices.CreatePropertyInfo<double>(options, info6),
      ];
    }

    /// <summary>
    /// Fast-path writer used when the options allow it. Properties are written in declaration order
    /// with their C# names, since JsonPropertyName is null for all of them. A null instance becomes
    /// a JSON null instead of an empty object.
    /// </summary>
    private void GoniometerOptionsSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.GoniometerOptions value)
    {
      // A null slot inside a saved setup therefore round-trips as null rather than failing.
      if (value is null)
      {
        // Writes a bare null in the current slot, whether that is a property value or an array
        // element.
        writer.WriteNullValue();
        // Returning here skips WriteStartObject, so no object is left open without its end.
        return;
      }

      // The keys written from here on must equal the PropertyName values in
      // GoniometerOptionsPropInit, otherwise a saved file would not read back into the same
      // members.
      writer.WriteStartObject();
      // Mode is an enum, so it is written through its own type info rather than directly. Whether
      // it comes out as a number or a name depends on the converter that type info resolves to.
      writer.WritePropertyName(PropName_Mode);
      // Inside this class the simple name GoniometerMode refers to the context's type-info member,
      // not to the enum, because a class member is found before the imported type.
      JsonSerializer.Serialize(writer, value.Mode, GoniometerMode);
      // WriteNumber on a double throws for NaN or infinity unless the number handling allows named
      // floating-point literals, so such a radius or angle cannot be saved as is.
      writer.WriteNumber(PropName_PrimaryRadiusMm, value.PrimaryRadiusMm);
      // Booleans go out as the JSON literals true and false, with no dependence on number
      // handling.
      writer.WriteBoolean(PropName_HasSecondaryRadius, value.HasSecondaryRadius);
      // SecondaryRadiusMm is written even when HasSecondaryRadius is false, so a saved file always
      // has all seven members. On reading, whatever value was stored is restored regardless of the
      // flag.
      writer.WriteNumber(PropName_SecondaryRadiusMm, value.SecondaryRadiusMm);
      // HasFixedOmega is written right before its angle, matching index 4 in the property list.
      writer.WriteBoolean(PropName_HasFixedOmega, value.HasFixedOmega);
      // Likewise FixedOmegaDeg is always written, whatever HasFixedOmega says.
      writer.WriteNumber(PropName_FixedOmegaDeg, value.FixedOmegaDeg);
      // TwoThetaDeg closes the member list; a new member added anywhere must appear in the same
      // place here, in the property list and in the constructor slots.
      writer.WriteNumber(PropName_TwoThetaDeg, value.TwoThetaDeg);
      // Closes the object opened above; only the non-null path reaches this point.
      writer.WriteEndObject();
    }

    /// <summary>
    /// Same scheme for GoniometerOptions: Position 0 to 6 follow the order Mode, PrimaryRadiusMm,
    /// HasSecondaryRadius, SecondaryRadiusMm, HasFixedOmega, FixedOmegaDeg, TwoThetaDeg. The
    /// creator that reads these slots must cast args[n] to the type declared at position n.
    /// </summary>
    private static JsonParameterInfoValues[] GoniometerOptionsCtorParamInit() => [
      new JsonParameterInfoValues
            {
                // Each Name equals the PropertyName used in the property list, so a key read from
                // JSON finds its slot. IsNullable is false for every slot, matching the value
                // types, none of which can hold a JSON null.
                Name = "Mode",
                ParameterType = typeof(global::Pelrenia.Diffractometer.GoniometerMode),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "PrimaryRadiusMm",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "HasSecondaryRadius",
                ParameterType = typeof(bool),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "SecondaryRadiusMm",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "HasFixedOmega",
                ParameterType = typeof(bool),
                Position = 4,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "FixedOmegaDeg",
                ParameterType = typeof(double),
                Position = 5,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "TwoThetaDeg",
                ParameterType = typeof(double),
                Position = 6,
                IsNullable = false,
                IsMemberInitializer = true
            },
    ];
    /// <summary>
    /// Public accessor for the slit options' type info; pass it to JsonSerializer to read or write
    /// that record without reflection-based metadata.
    /// </summary>
    public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions> IncidentAntiScatterSlitOptions
    {
      // The type info is fetched once from Options and cached in the field. Options.GetTypeInfo
      // goes through the resolver, so a runtime custom converter is honored here too.
      get => _IncidentAntiScatterSlitOptions ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions));
    }

    /// <summary>
    /// Builds the slit options' type info for one options instance. Whichever path is taken, the
    /// result is bound to those options.
    /// </summary>
    private JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions> Create_IncidentAntiScatterSlitOptions(JsonSerializerOptions options)
    {
      // A converter registered at runtime in the options takes precedence. In that case the
      // generated object metadata below is skipped and only the originating resolver is set.
      if (!TryGetTypeInfoForRuntimeCustomConverter<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions>(options, out JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions> jsonTypeInfo))
      {
        // The initializers here are delegates, so property and constructor metadata are built only
        // when first needed. PropertyMetadataInitializer ignores its argument and uses the options
        // captured from this method.
        JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions> objectInfo = new JsonObjectInfoValues<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions>
        {
          // With no parameterless creator, reading always goes through the args creator on the
          // next line. That creator unboxes args[0] to args[3] by position into an object
          // initializer, so every one of the four members is set from args, whatever the record's
          // own defaults are. A slot whose position and type disagree would fail the cast at read
          // time.
          ObjectCreator = null,
          ObjectWithParameterizedConstructorCreator = static args => new global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions { IsOn = (bool)args[0], ApertureDeg = (double)args[1], HasDistance = (bool)args[2], DistanceToAxisMm = (double)args[3] },
          PropertyMetadataInitializer = _ => IncidentAntiScatterSlitOptionsPropInit(options),
          ConstructorParameterMetadataInitializer = IncidentAntiScatterSlitOptionsCtorParamInit,
          ConstructorAttributeProviderFactory = () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, global::System.Array.Empty<global::System.Type>(), null),
          SerializeHandler = IncidentAntiScatterSlitOptionsSerializeHandler
        };
        // Turns the values above into a live type info tied to options; the lines that follow
        // adjust that instance before it is returned.
        jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions>(options, objectInfo);
        // No per-type number handling, so the options decide whether numbers may be read from or
        // written as strings.
        jsonTypeInfo.NumberHandling = null;
      }

      // Set on both paths so the serializer can tell this type info came from this context.
      jsonTypeInfo.OriginatingResolver = this;
      // The same instance is returned on both paths, so callers cannot tell which path produced
      // it.
      return jsonTypeInfo;
    }

    /// <summary>
    /// Slit counterpart of GoniometerOptionsPropInit. It has four properties, and their order
    /// matches both the serialize handler and the constructor positions.
    /// </summary>
    private static JsonPropertyInfo[] IncidentAntiScatterSlitOptionsPropInit(JsonSerializerOptions options)
    {
      // IsOn is slot 0. Like every entry here, its setter throws because the property is
      // init-only, so the only way a read value reaches the object is through the creator's args.
      JsonPropertyInfoValues<bool> info0 = new JsonPropertyInfoValues<bool>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions)obj).IsOn,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "IsOn",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions).GetProperty("IsOn", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
      };
      // ApertureDeg is slot 1 and is stored whatever IsOn holds, so the property list reports it
      // in every case.
      JsonPropertyInfoValues<double> info1 = new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions)obj).ApertureDeg,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "ApertureDeg",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions).GetProperty("ApertureDeg", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      };
      // HasDistance is slot 2, the flag paired with the distance that follows.
      JsonPropertyInfoValues<bool> info2 = new JsonPropertyInfoValues<bool>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions)obj).HasDistance,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "HasDistance",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions).GetProperty("HasDistance", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null),
      };
      // DistanceToAxisMm is slot 3, the last of the four. Its getter casts to
      // IncidentAntiScatterSlitOptions, the same as the other three.
      JsonPropertyInfoValues<double> info3 = new JsonPropertyInfoValues<double>
      {
        IsProperty = true,
        IsPublic = true,
        IsVirtual = false,
        DeclaringType = typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions),
        Converter = null,
        Getter = static obj => ((global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions)obj).DistanceToAxisMm,
        Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
        IgnoreCondition = null,
        HasJsonInclude = false,
        IsExtensionData = false,
        NumberHandling = null,
        PropertyName = "DistanceToAxisMm",
        JsonPropertyName = null,
        AttributeProviderFactory = static () => typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions).GetProperty("DistanceToAxisMm", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(double), global::System.Array.Empty<global::System.Type>(), null),
      };
      // The order of this array matches the handler and the constructor positions; each property
      // info is bound to options.
      return
      [
        JsonMetadataServices.CreatePropertyInfo<bool>(options, info0),
        JsonMetadataServices.CreatePropertyInfo<double>(options, info1),
        JsonMetadataServices.CreatePropertyInfo<bool>(options, info2),
        JsonMetadataServices.CreatePropertyInfo<double>(options, info3),
      ];
    }

    /// <summary>
    /// Same layout for the slit: four members in declaration order, with null written as JSON null.
    /// </summary>
    private void IncidentAntiScatterSlitOptionsSerializeHandler(Utf8JsonWriter writer, global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentAntiScatterSlitOptions value)
    {
      // Same null guard as the goniometer handler, so a null slit slot is written as JSON null.
      if (value is null)
      {
        // Writes the null token in place of an object.
        writer.WriteNullValue();
        // Leaves before any object is opened.
        return;
      }

      // The four keys written below must match the PropertyName values in
      // IncidentAntiScatterSlitOptionsPropInit.
      writer.WriteStartObject();
      // IsOn goes out first as a literal true or false, at slot 0.
      writer.WriteBoolean(PropName_IsOn, value.IsOn);
      // ApertureDeg keeps its key and slot 1; moving it would need the same move in the property
      // list and in the creator.
      writer.WriteNumber(PropName_ApertureDeg, value.ApertureDeg);
      // HasDistance is written just before the distance it pairs with.
      writer.WriteBoolean(PropName_HasDistance, value.HasDistance);
      // DistanceToAxisMm is written even when HasDistance is false, and ApertureDeg even when IsOn
      // is false. A reload therefore returns the exact values that were stored.
      writer.WriteNumber(PropName_DistanceToAxisMm, value.DistanceToAxisMm);
      // Closes the slit object; only the non-null path reaches this point.
      writer.WriteEndObject();
    }

    /// <summary>
    /// The Position of each entry is the index into the args array passed to the creator above:
    /// IsOn is 0, ApertureDeg 1, HasDistance 2, DistanceToAxisMm 3. IsMemberInitializer marks these
    /// as object-initializer members rather than real constructor parameters, since the creator
    /// calls the parameterless constructor.
    /// </summary>
    private static JsonParameterInfoValues[] IncidentAntiScatterSlitOptionsCtorParamInit() => [
      new JsonParameterInfoValues
            {
                // Renaming IsOn on the record means changing this Name, its PropertyName, the
                // getter and the initializer in the creator together, or that key no longer
                // reaches its slot.
                Name = "IsOn",
                ParameterType = typeof(bool),
                Position = 0,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "ApertureDeg",
                ParameterType = typeof(double),
                Position = 1,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "HasDistance",
                ParameterType = typeof(bool),
                Position = 2,
                IsNullable = false,
                IsMemberInitializer = true
            },
      new JsonParameterInfoValues
            {
                Name = "DistanceToAxisMm",
                ParameterType = typeof(double),
                Position = 3,
                IsNullable = false,
                IsMemberInitializer = true
            },
    ];
    /// <summary>
    /// Public accessor for IncidentOpticsOptions. The cast holds because GetTypeInfo for that type
    /// yields a type info typed to it. The ??= is not synchronised, so two first reads at once may
    /// each call GetTypeInfo, and either result is stored.
    /// </summary>
    public JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions> IncidentOpticsOptions
    {
      // Cached the same way as IncidentAntiScatterSlitOptions; the first access resolves it
      // through Options.
      get => _IncidentOpticsOptions ??= (JsonTypeInfo<global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions>)Options.GetTypeInfo(typeof(global::Brivirel.ViewModels.Tools.Diffractometer.Options.IncidentOpticsOptions));
    }
  }
}

/*
 * Sets up the serializer settings and a table of JSON key names for reading and writing saved
 * diffractometer setups. A private options object holds the shared settings, and the public
 * Default instance is built from a copy of it. Static initializers in one file run from top to
 * bottom, so those options already exist when Default copies them. The remaining fields hold each
 * JSON key as pre-escaped JsonEncodedText. Each is created once at type initialization, so a key
 * can be written without being escaped again each time. The string passed to Encode is the exact
 * key text that appears in the JSON.
 */
using System.CodeDom.Compiler;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using Brivirel.ViewModels.Tools.Diffractometer.Options;
using Brivirel.ViewModels.Tools.Diffractometer.Scene;
using Pelrenia.Diffractometer;

namespace Brivirel.ViewModels.Tools.Diffractometer.Library;

sealed partial class SavedDiffractometerJsonContext
{
    /// <summary>
    /// Shared settings from which instances are built. This field is declared before Default
    /// because static initializers in this file run in textual order. If it were moved below
    /// Default, Default would pass a null reference to the JsonSerializerOptions copy constructor,
    /// which throws, and the failure would surface as a type initialization error on first use.
    /// </summary>
    private static readonly JsonSerializerOptions s_defaultOptions = new()
    {
        Converters = { new GoniometerModeNameConverter() },
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
        WriteIndented = true
    };

    /// <summary>
    /// Created once, when the type is first initialized, and then shared. A copy of the options is
    /// passed because an options instance can be attached to only one context. Copying leaves
    /// s_defaultOptions free to seed further instances with the same settings. The copy is also
    /// independent, so later changes to s_defaultOptions do not reach Default.
    /// </summary>
    public static SavedDiffractometerJsonContext Default { get; } = new(new JsonSerializerOptions(s_defaultOptions));

    /// <summary>
    /// Each key is encoded once here rather than on every write. With the default encoder, ASCII
    /// letters and digits pass through unchanged, so the stored text equals the literal; for
    /// example, "SchemaVersion" stays as its 13 characters. Changing a literal changes the key that
    /// appears in the JSON, and so changes the saved format.
    /// </summary>
    private static readonly JsonEncodedText PropName_SchemaVersion = JsonEncodedText.Encode("SchemaVersion");
    /// <summary>
    /// Every field name is PropName_ followed by the exact key text it encodes, so the field for a
    /// key can be found from the literal alone.
    /// </summary>
    private static readonly JsonEncodedText PropName_Brand = JsonEncodedText.Encode("Brand");
    private static readonly JsonEncodedText PropName_Model = JsonEncodedText.Encode("Model");
    private static readonly JsonEncodedText PropName_Tag = JsonEncodedText.Encode("Tag");
    private static readonly JsonEncodedText PropName_Options = JsonEncodedText.Encode("Options");
    private static readonly JsonEncodedText PropName_IsOn = JsonEncodedText.Encode("IsOn");
    private static readonly JsonEncodedText PropName_Crystal = JsonEncodedText.Encode("Crystal");
    private static readonly JsonEncodedText PropName_AcceptanceDeg = JsonEncodedText.Encode("AcceptanceDeg");
    private static readonly JsonEncodedText PropName_WidthMm = JsonEncodedText.Encode("WidthMm");
    private static readonly JsonEncodedText PropName_DistanceToAxisMm = JsonEncodedText.Encode("DistanceToAxisMm");
    private static readonly JsonEncodedText PropName_DiameterMm = JsonEncodedText.Encode("DiameterMm");
    private static readonly JsonEncodedText PropName_LengthMm = JsonEncodedText.Encode("LengthMm");
    private static readonly JsonEncodedText PropName_HasDistance = JsonEncodedText.Encode("HasDistance");
    private static readonly JsonEncodedText PropName_Kind = JsonEncodedText.Encode("Kind");
    private static readonly JsonEncodedText PropName_ActiveLengthMm = JsonEncodedText.Encode("ActiveLengthMm");
    private static readonly JsonEncodedText PropName_ByChannelPitch = JsonEncodedText.Encode("ByChannelPitch");
    private static readonly JsonEncodedText PropName_ChannelCount = JsonEncodedText.Encode("ChannelCount");
    private static readonly JsonEncodedText PropName_ChannelPitchMm = JsonEncodedText.Encode("ChannelPitchMm");
    private static readonly JsonEncodedText PropName_IsCurved = JsonEncodedText.Encode("IsCurved");
    private static readonly JsonEncodedText PropName_SensorThicknessMm = JsonEncodedText.Encode("SensorThicknessMm");
    private static readonly JsonEncodedText PropName_SensorMuPerMm = JsonEncodedText.Encode("SensorMuPerMm");
    /// <summary>
    /// A JsonEncodedText holds only the encoded text and is not tied to any type. A key used by
    /// several saved types therefore needs just one field.
    /// </summary>
    private static readonly JsonEncodedText PropName_HasUsedWindow = JsonEncodedText.Encode("HasUsedWindow");
    private static readonly JsonEncodedText PropName_UsedWindowMm = JsonEncodedText.Encode("UsedWindowMm");
    private static readonly JsonEncodedText PropName_MaskedInnerAngleDeg = JsonEncodedText.Encode("MaskedInnerAngleDeg");
    private static readonly JsonEncodedText PropName_AxialHeightMm = JsonEncodedText.Encode("AxialHeightMm");
    private static readonly JsonEncodedText PropName_ScanMode = JsonEncodedText.Encode("ScanMode");
    private static readonly JsonEncodedText PropName_AntiScatterSlit = JsonEncodedText.Encode("AntiScatterSlit");
    private static readonly JsonEncodedText PropName_Soller = JsonEncodedText.Encode("Soller");
    private static readonly JsonEncodedText PropName_Filter = JsonEncodedText.Encode("Filter");
    private static readonly JsonEncodedText PropName_ReceivingSlit = JsonEncodedText.Encode("ReceivingSlit");
    private static readonly JsonEncodedText PropName_Monochromator = JsonEncodedText.Encode("Monochromator");
    private static readonly JsonEncodedText PropName_Analyzer = JsonEncodedText.Encode("Analyzer");
    private static readonly JsonEncodedText PropName_Goniometer = JsonEncodedText.Encode("Goniometer");
    private static readonly JsonEncodedText PropName_Source = JsonEncodedText.Encode("Source");
    private static readonly JsonEncodedText PropName_IncidentOptics = JsonEncodedText.Encode("IncidentOptics");
    private static readonly JsonEncodedText PropName_Sample = JsonEncodedText.Encode("Sample");
    private static readonly JsonEncodedText PropName_DiffractedOptics = JsonEncodedText.Encode("DiffractedOptics");
    private static readonly JsonEncodedText PropName_Detector = JsonEncodedText.Encode("Detector");
    private static readonly JsonEncodedText PropName_Scan = JsonEncodedText.Encode("Scan");
    private static readonly JsonEncodedText PropName_Schematic = JsonEncodedText.Encode("Schematic");
    private static readonly JsonEncodedText PropName_ApertureDeg = JsonEncodedText.Encode("ApertureDeg");
    private static readonly JsonEncodedText PropName_IlluminatedLengthMm = JsonEncodedText.Encode("IlluminatedLengthMm");
    private static readonly JsonEncodedText PropName_MaxApertureDeg = JsonEncodedText.Encode("MaxApertureDeg");
    private static readonly JsonEncodedText PropName_ReferenceFixedApertureDeg = JsonEncodedText.Encode("ReferenceFixedApertureDeg");
    private static readonly JsonEncodedText PropName_Material = JsonEncodedText.Encode("Material");
    private static readonly JsonEncodedText PropName_ThicknessMm = JsonEncodedText.Encode("ThicknessMm");
    private static readonly JsonEncodedText PropName_MuKAlphaPerMm = JsonEncodedText.Encode("MuKAlphaPerMm");
    private static readonly JsonEncodedText PropName_MuKBetaPerMm = JsonEncodedText.Encode("MuKBetaPerMm");
    /// <summary>
    /// Matching is on the whole key. Mode and ScanMode are distinct entries, as are LengthMm,
    /// ActiveLengthMm, AxialLengthMm and FocusLengthMm, and no key stands in for another through a
    /// shared suffix.
    /// </summary>
    private static readonly JsonEncodedText PropName_Mode = JsonEncodedText.Encode("Mode");
    private static readonly JsonEncodedText PropName_PrimaryRadiusMm = JsonEncodedText.Encode("PrimaryRadiusMm");
    private static readonly JsonEncodedText PropName_HasSecondaryRadius = JsonEncodedText.Encode("HasSecondaryRadius");
    private static readonly JsonEncodedText PropName_SecondaryRadiusMm = JsonEncodedText.Encode("SecondaryRadiusMm");
    private static readonly JsonEncodedText PropName_HasFixedOmega = JsonEncodedText.Encode("HasFixedOmega");
    private static readonly JsonEncodedText PropName_FixedOmegaDeg = JsonEncodedText.Encode("FixedOmegaDeg");
    private static readonly JsonEncodedText PropName_TwoThetaDeg = JsonEncodedText.Encode("TwoThetaDeg");
    private static readonly JsonEncodedText PropName_DivergenceSlit = JsonEncodedText.Encode("DivergenceSlit");
    private static readonly JsonEncodedText PropName_Mask = JsonEncodedText.Encode("Mask");
    private static readonly JsonEncodedText PropName_Mirror = JsonEncodedText.Encode("Mirror");
    private static readonly JsonEncodedText PropName_Collimator = JsonEncodedText.Encode("Collimator");
    private static readonly JsonEncodedText PropName_AxialWidthMm = JsonEncodedText.Encode("AxialWidthMm");
    private static readonly JsonEncodedText PropName_ExitWidthMm = JsonEncodedText.Encode("ExitWidthMm");
    private static readonly JsonEncodedText PropName_ResidualDivergenceDeg = JsonEncodedText.Encode("ResidualDivergenceDeg");
    private static readonly JsonEncodedText PropName_DSpacingA = JsonEncodedText.Encode("DSpacingA");
    private static readonly JsonEncodedText PropName_ByTwoTheta = JsonEncodedText.Encode("ByTwoTheta");
    private static readonly JsonEncodedText PropName_AxialLengthMm = JsonEncodedText.Encode("AxialLengthMm");
    private static readonly JsonEncodedText PropName_Shape = JsonEncodedText.Encode("Shape");
    private static readonly JsonEncodedText PropName_HasThickness = JsonEncodedText.Encode("HasThickness");
    private static readonly JsonEncodedText PropName_Attenuation = JsonEncodedText.Encode("Attenuation");
    private static readonly JsonEncodedText PropName_MuPerMm = JsonEncodedText.Encode("MuPerMm");
    /// <summary>
    /// Digits inside a key, such as the 2 in Cm2 and the 3 in Cm3, are kept exactly as written.
    /// Only characters that the encoder treats as needing escapes, such as quotes or angle
    /// brackets, would change.
    /// </summary>
    private static readonly JsonEncodedText PropName_MassAttenuationCm2PerG = JsonEncodedText.Encode("MassAttenuationCm2PerG");
    private static readonly JsonEncodedText PropName_DensityGPerCm3 = JsonEncodedText.Encode("DensityGPerCm3");
    private static readonly JsonEncodedText PropName_HeightDisplacementMm = JsonEncodedText.Encode("HeightDisplacementMm");
    private static readonly JsonEncodedText PropName_TiltDeg = JsonEncodedText.Encode("TiltDeg");
    private static readonly JsonEncodedText PropName_HolderCavityDepthMm = JsonEncodedText.Encode("HolderCavityDepthMm");
    private static readonly JsonEncodedText PropName_PenetrationFraction = JsonEncodedText.Encode("PenetrationFraction");
    /// <summary>
    /// JsonEncodedText is a readonly struct, so each field stores the encoded value itself. Marking
    /// the field static readonly stops it from being reassigned after initialization.
    /// </summary>
    private static readonly JsonEncodedText PropName_StartDeg = JsonEncodedText.Encode("StartDeg");
    private static readonly JsonEncodedText PropName_EndDeg = JsonEncodedText.Encode("EndDeg");
    private static readonly JsonEncodedText PropName_StepDeg = JsonEncodedText.Encode("StepDeg");
    private static readonly JsonEncodedText PropName_IsTrueScale = JsonEncodedText.Encode("IsTrueScale");
    private static readonly JsonEncodedText PropName_AngleFactor = JsonEncodedText.Encode("AngleFactor");
    private static readonly JsonEncodedText PropName_ShowR1 = JsonEncodedText.Encode("ShowR1");
    private static readonly JsonEncodedText PropName_ShowR2 = JsonEncodedText.Encode("ShowR2");
    private static readonly JsonEncodedText PropName_ShowAlpha = JsonEncodedText.Encode("ShowAlpha");
    private static readonly JsonEncodedText PropName_ShowIlluminatedLength = JsonEncodedText.Encode("ShowIlluminatedLength");
    private static readonly JsonEncodedText PropName_ShowApparentFocus = JsonEncodedText.Encode("ShowApparentFocus");
    private static readonly JsonEncodedText PropName_ShowSollerAperture = JsonEncodedText.Encode("ShowSollerAperture");
    private static readonly JsonEncodedText PropName_ShowThetaAngle = JsonEncodedText.Encode("ShowThetaAngle");
    private static readonly JsonEncodedText PropName_ShowOmegaAngle = JsonEncodedText.Encode("ShowOmegaAngle");
    /// <summary>
    /// The options leave PropertyNameCaseInsensitive unset, so property matching on read is
    /// case-sensitive. A key must therefore appear in a file with exactly the casing written here;
    /// for example, "frontMapQuantity" would not match "FrontMapQuantity".
    /// </summary>
    private static readonly JsonEncodedText PropName_FrontMapQuantity = JsonEncodedText.Encode("FrontMapQuantity");
    private static readonly JsonEncodedText PropName_Layout = JsonEncodedText.Encode("Layout");
    private static readonly JsonEncodedText PropName_IsHeaderExpanded = JsonEncodedText.Encode("IsHeaderExpanded");
    private static readonly JsonEncodedText PropName_ByBlades = JsonEncodedText.Encode("ByBlades");
    private static readonly JsonEncodedText PropName_SpacingMm = JsonEncodedText.Encode("SpacingMm");
    private static readonly JsonEncodedText PropName_TubeKind = JsonEncodedText.Encode("TubeKind");
    private static readonly JsonEncodedText PropName_Anode = JsonEncodedText.Encode("Anode");
    private static readonly JsonEncodedText PropName_Focus = JsonEncodedText.Encode("Focus");
    private static readonly JsonEncodedText PropName_FocusWidthMm = JsonEncodedText.Encode("FocusWidthMm");
    private static readonly JsonEncodedText PropName_FocusLengthMm = JsonEncodedText.Encode("FocusLengthMm");
    private static readonly JsonEncodedText PropName_TakeOffAngleDeg = JsonEncodedText.Encode("TakeOffAngleDeg");
    private static readonly JsonEncodedText PropName_HasManualWavelengths = JsonEncodedText.Encode("HasManualWavelengths");
    private static readonly JsonEncodedText PropName_KAlpha1A = JsonEncodedText.Encode("KAlpha1A");
    private static readonly JsonEncodedText PropName_HasKAlpha2 = JsonEncodedText.Encode("HasKAlpha2");
    private static readonly JsonEncodedText PropName_KAlpha2A = JsonEncodedText.Encode("KAlpha2A");
    private static readonly JsonEncodedText PropName_KAlpha2Ratio = JsonEncodedText.Encode("KAlpha2Ratio");
    private static readonly JsonEncodedText PropName_HasKBeta = JsonEncodedText.Encode("HasKBeta");
    private static readonly JsonEncodedText PropName_KBetaA = JsonEncodedText.Encode("KBetaA");
    private static readonly JsonEncodedText PropName_KBetaRatio = JsonEncodedText.Encode("KBetaRatio");
    private static readonly JsonEncodedText PropName_HasTubeBandwidth = JsonEncodedText.Encode("HasTubeBandwidth");
    private static readonly JsonEncodedText PropName_TubeRelativeBandwidth = JsonEncodedText.Encode("TubeRelativeBandwidth");
    private static readonly JsonEncodedText PropName_HasTails = JsonEncodedText.Encode("HasTails");
    private static readonly JsonEncodedText PropName_LeftTailMm = JsonEncodedText.Encode("LeftTailMm");
    private static readonly JsonEncodedText PropName_RightTailMm = JsonEncodedText.Encode("RightTailMm");
    private static readonly JsonEncodedText PropName_TailRelativeHeight = JsonEncodedText.Encode("TailRelativeHeight");
    private static readonly JsonEncodedText PropName_SynchrotronByEnergy = JsonEncodedText.Encode("SynchrotronByEnergy");
    private static readonly JsonEncodedText PropName_EnergyKeV = JsonEncodedText.Encode("EnergyKeV");
    private static readonly JsonEncodedText PropName_WavelengthA = JsonEncodedText.Encode("WavelengthA");
    private static readonly JsonEncodedText PropName_BeamHorizontalMm = JsonEncodedText.Encode("BeamHorizontalMm");
    private static readonly JsonEncodedText PropName_BeamVerticalMm = JsonEncodedText.Encode("BeamVerticalMm");
    private static readonly JsonEncodedText PropName_DivergenceHorizontalDeg = JsonEncodedText.Encode("DivergenceHorizontalDeg");
    private static readonly JsonEncodedText PropName_DivergenceVerticalDeg = JsonEncodedText.Encode("DivergenceVerticalDeg");
    private static readonly JsonEncodedText PropName_SynchrotronRelativeBandwidth = JsonEncodedText.Encode("SynchrotronRelativeBandwidth");
    private static readonly JsonEncodedText PropName_LinearPolarizationFraction = JsonEncodedText.Encode("LinearPolarizationFraction");
    /// <summary>
    /// No initializer in this file reads any of these key fields, so their order carries no
    /// meaning. A new key can be added anywhere in the list, as long as it stays below nothing that
    /// depends on it.
    /// </summary>
    private static readonly JsonEncodedText PropName_DiffractionPlane = JsonEncodedText.Encode("DiffractionPlane");
}

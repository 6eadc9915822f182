namespace Brivirel.Business.DiffractogramProcessing;

/// <summary>
/// Persisted choices of the diffractogram-processing module.
/// </summary>
public sealed class DiffractogramProcessingSettings
{
	/// <summary>
	/// Anode material label (e.g. <c>Cu</c>).
	/// </summary>
	public string AnodeLabel
	{
		// No default is assigned, so this is null until it is set.
		get;
		set;
	}

	/// <summary>
	/// First wavelength (CuKα1 by default).
	/// </summary>
	public double Lambda1
	{
		get;
		// The Cu default carries seven decimals here; BackgroundRequest.Wavelength uses 1.540593.
		set;
	} = 1.5405929;

	/// <summary>
	/// Second wavelength (CuKα2 by default).
	/// </summary>
	public double Lambda2
	{
		get;
		set;
	} = 1.54441;

	/// <summary>
	/// True for a monochromatic diffractometer, false for bichromatic.
	/// </summary>
	public bool IsMonochromatic
	{
		// Defaults to false, so a new settings object describes a bichromatic instrument even
		// though two Cu wavelengths are already filled in.
		get;
		set;
	}

	/// <summary>
	/// Peak-shape parameter τ. Default is 0.5.
	/// </summary>
	public double Tau
	{
		get;
		set;
	} = 0.5;

	/// <summary>
	/// Experimental-diffractogram denoising method.
	/// </summary>
	public DenoiseMethod DenoiseMethod
	{
		get;
		set;
	}

	/// <summary>
	/// Wavelet family used for denoising.
	/// </summary>
	public WaveletDenoiseFamily WaveletFamily
	{
		get;
		set;
	} = WaveletDenoiseFamily.Daubechies;

	/// <summary>
	/// Wavelet order.
	/// </summary>
	public int WaveletOrder
	{
		get;
		set;
	} = 5;

	/// <summary>
	/// Wavelet decomposition levels.
	/// </summary>
	public int WaveletLevels
	{
		get;
		set;
	} = 3;

	/// <summary>
	/// Wavelet threshold mode.
	/// </summary>
	public WaveletThresholdMode WaveletThresholdMode
	{
		get;
		set;
	}

	/// <summary>
	/// Use per-level noise in wavelet denoising.
	/// </summary>
	public bool WaveletPerLevelNoise
	{
		get;
		set;
	}

	/// <summary>
	/// Background extraction method.
	/// </summary>
	public BackgroundMethod BackgroundMethod
	{
		get;
		set;
	}

	/// <summary>
	/// Use the Lorch window for the aperiodic Fourier-DFT background.
	/// </summary>
	public bool BackgroundUseLorch
	{
		get;
		set;
	}

	/// <summary>
	/// Automatically choose the penalized-likelihood smoothing weight.
	/// </summary>
	public bool PenalizedAutoLambda
	{
		get;
		// While this is true PenalizedLambda is kept but not used for the automatic choice.
		set;
	} = true;

	/// <summary>
	/// Manual penalized-likelihood smoothing weight.
	/// </summary>
	public double PenalizedLambda
	{
		get;
		set;
	} = 100;

	/// <summary>
	/// Savitzky-Golay window length.
	/// </summary>
	public int SavitzkyGolayWindow
	{
		get;
		// An odd default window of nine points; the service receives the stored value as is.
		set;
	} = 9;

	/// <summary>
	/// Savitzky-Golay polynomial order.
	/// </summary>
	public int SavitzkyGolayPolynomialOrder
	{
		get;
		set;
	} = 2;

	/// <summary>
	/// K&alpha;2 removal method ("K-alpha-2 stripping").
	/// </summary>
	public KStripMethod KStripMethod
	{
		get;
		set;
	} = KStripMethod.Pclm;

	/// <summary>
	/// Choose the P-C-L-M roughness penalty automatically.
	/// </summary>
	public bool KStripAutoPenalty
	{
		get;
		// While this is true KStripPenalty is kept but not used.
		set;
	} = true;

	/// <summary>
	/// Manual P-C-L-M roughness penalty k.
	/// </summary>
	public double KStripPenalty
	{
		get;
		set;
	} = 1000.0;

	/// <summary>
	/// Arpls background exponent (lambda = 10^exponent).
	/// </summary>
	public double BackgroundArplsLambdaExponent
	{
		get;
		// A stored exponent rather than the weight itself: 5 stands for 10⁵ = 100000, the default
		// of BackgroundRequest.ArplsLambda.
		set;
	} = 5;

	/// <summary>
	/// SNIP window.
	/// </summary>
	public double BackgroundSnipWindow
	{
		get;
		// Held as a double although BackgroundRequest.SnipMaxHalfWindow is an int, so it must be
		// converted when copied over.
		set;
	} = 40;

	/// <summary>
	/// Polynomial background degree.
	/// </summary>
	public double BackgroundPolynomialDegree
	{
		get;
		// Held as a double although BackgroundRequest.PolynomialDegree is an int, so it must be
		// converted when copied over.
		set;
	} = 5;

	/// <summary>
	/// aFT-DFT background: maximum distance <c>R</c>.
	/// </summary>
	public double BackgroundRCut
	{
		get;
		set;
	} = 1.0;

	/// <summary>
	/// Last-applied background function fit (Chebyshev, or a custom fit).
	/// </summary>
	public string BackgroundChebyshevFunction
	{
		get;
		// Despite the name, this also holds custom fits; no default is assigned, so it starts
		// null.
		set;
	}

	/// <summary>
	/// Function family of the last custom background function fit.
	/// </summary>
	public CustomBackgroundFunction BackgroundCustomFunction
	{
		get;
		// The default enum value is used until a custom fit is stored.
		set;
	}

	/// <summary>
	/// Abscissa values of the marked custom-background points.
	/// </summary>
	public double[] BackgroundCustomPointsX
	{
		get;
		// Starts null; it is paired by index with BackgroundCustomPointsY, and a fit uses only the
		// shorter of the two lengths.
		set;
	}

	/// <summary>
	/// Ordinate values of the marked custom-background points.
	/// </summary>
	public double[] BackgroundCustomPointsY
	{
		get;
		set;
	}

	/// <summary>
	/// Text of the last custom background function fit.
	/// </summary>
	public string BackgroundCustomFunctionText
	{
		get;
		set;
	}

	/// <summary>
	/// Raw inscription text of the last applied custom inscription.
	/// </summary>
	public string BackgroundCustomInscription
	{
		get;
		set;
	}

	/// <summary>
	/// Target count of marked points in an automatic custom-background estimate.
	/// </summary>
	public int BackgroundCustomAutoPointCount
	{
		get;
		set;
	} = 15;

	/// <summary>
	/// Peak detection method.
	/// </summary>
	public PeakDetectionMethod PeakMethod
	{
		get;
		set;
	}

	/// <summary>
	/// Peak-to-noise discrimination threshold of the noise-adaptive method.
	/// </summary>
	public double Zeta1
	{
		get;
		// No default is assigned, so this threshold starts at zero, unlike the other
		// noise-adaptive parameters.
		set;
	}

	/// <summary>
	/// Noise scaling ratio of the noise-adaptive method.
	/// </summary>
	public double ScaleRatio
	{
		get;
		set;
	} = 1.18;

	/// <summary>
	/// Noise-threshold factor of the noise-adaptive method.
	/// </summary>
	public double NoiseThresholdFactor
	{
		get;
		set;
	} = 1;

	/// <summary>
	/// Ridge gap factor of the noise-adaptive method.
	/// </summary>
	public double RidgeGapFactor
	{
		get;
		set;
	} = 1.5;

	/// <summary>
	/// Convolution point count of the noise-adaptive method.
	/// </summary>
	public double ConvolutePoints
	{
		get;
		set;
	} = 15;

	/// <summary>
	/// Noise factor of the noise-adaptive method.
	/// </summary>
	public double NoiseFactor
	{
		get;
		set;
	} = 4;

	/// <summary>
	/// Detect overlapping peaks. Enabled by default.
	/// </summary>
	public bool DetectOverlaps
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the Y axis zooms automatically.
	/// </summary>
	public bool IsYZoomAuto
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Background polynomial order.
	/// </summary>
	public double ProfileBackgroundOrder
	{
		get;
		// Held as a double although it is an order; it must be converted when an integer is
		// needed.
		set;
	} = 5;

	/// <summary>
	/// Separable least-squares iteration cycles.
	/// </summary>
	public double ProfileCycles
	{
		get;
		// Held as a double although it counts cycles.
		set;
	} = 20;

	/// <summary>
	/// Jointly refine peak positions.
	/// </summary>
	public bool ProfileRefinePositions
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Profile model used by the profile fit.
	/// </summary>
	public ProfileFitProfileModel ProfileModel
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the denoise section is expanded.
	/// </summary>
	public bool DenoiseExpanded
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the background section is expanded.
	/// </summary>
	public bool BackgroundExpanded
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the K&alpha;2 removal section is expanded.
	/// </summary>
	public bool KStripExpanded
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the peak detection section is expanded.
	/// </summary>
	public bool PeakDetectionExpanded
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the profile fitting section is expanded.
	/// </summary>
	public bool ProfileFitExpanded
	{
		get;
		set;
	}

	/// <summary>
	/// Whether the experimental pattern curve is visible.
	/// </summary>
	public bool ShowExperimental
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the denoised curve is visible.
	/// </summary>
	public bool ShowDenoised
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the K&alpha;1 strip curve is visible.
	/// </summary>
	public bool ShowKAlpha1
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the K&alpha;2 strip curve is visible.
	/// </summary>
	public bool ShowKAlpha2
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the background curve is visible.
	/// </summary>
	public bool ShowBackground
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the background-subtracted curve is visible.
	/// </summary>
	public bool ShowCorrected
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether detected-peak ticks are visible.
	/// </summary>
	public bool ShowPeaks
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Whether the profile-fit curves are visible.
	/// </summary>
	public bool ShowProfileFit
	{
		get;
		set;
	} = true;

	/// <summary>
	/// Constructor.
	/// </summary>
	public DiffractogramProcessingSettings()
	{
	}
}

using System;
using System.Collections.Generic;
using BaseLibrary.Numbers;

namespace Pelrenia.SearchMatch.Contracts;

/// <summary>
/// O pedido do refinamento: perfil, base do fundo e seus pontos, comprimentos de onda,
/// quantos ciclos o assistente roda, se reavalia a lista de picos entre os passos, e o
/// modelo de assimetria.
/// </summary>
public sealed class ProfileFitRequest
{
	/// <summary>
	/// Profile, background function and shape have no defaults here, so a new request leaves the
	/// string null and the enums at their zero members.
	/// </summary>
	public ProfileFitProfileModel Profile { get; set; }
	public string BackgroundFunction { get; set; }
	public int BackgroundOrder { get; set; } = 5;
	public bool IsMonochromatic { get; set; } = false;
	/// <summary>
	/// Lambda1 and Lambda2 form a doublet; with IsMonochromatic set, presumably only Lambda1
	/// matters, but nothing in this class enforces that.
	/// </summary>
	public double Lambda1 { get; set; } = 1.5405929;
	public double Lambda2 { get; set; } = 1.54441;

	public ProfileFitProfileShape ProfileShape { get; set; }
	/// <summary>
	/// Cycles counts assistant passes, separate from MaxRefinementSteps, which caps refinement
	/// steps; RefinementSteps on the result reports the steps actually run.
	/// </summary>
	public int Cycles { get; set; } = 20;
	public bool RefinePositions { get; set; } = true;
	public bool ReevaluatePeakList { get; set; } = true;

	public double Tau { get; set; } = 0.5;

	public ProfileFitAsymmetryModel Asymmetry { get; set; }
	public int MaxRefinementSteps { get; set; } = 200;
}

/// <summary>
/// O ajuste de um pico individual: uma posicao e uma intensidade.
/// </summary>
public sealed class FittedPeak
{
	public FittedPeak(double position, double intensity)
	{
		Position = position;
		Intensity = intensity;
	}

	public double Position { get; }
	public double Intensity { get; }
}

/// <summary>
/// Um pico ajustado: posicao, intensidade e FWHM, cada uma com a incerteza que o ajuste reportou.
/// </summary>
public sealed class FittedReflection
{
	public FittedReflection(NumberESD twoTheta, NumberESD intensity, NumberESD fwhm)
	{
		TwoTheta = twoTheta;
		Intensity = intensity;
		Fwhm = fwhm;
	}

	public NumberESD TwoTheta { get; }
	public NumberESD Intensity { get; }
	public NumberESD Fwhm { get; }
}

/// <summary>
/// O que um refinamento entrega de volta para plotar: a curva calculada, o fundo refinado e o
/// R-perfil. Cada serie leva seu vetor x.
/// </summary>
public sealed class ProfileFitDataset
{
	/// <summary>
	/// The arrays are kept as given, not copied, so the caller should give X, YCalc and Background
	/// the same length, one point per x.
	/// </summary>
	public ProfileFitDataset(double[] x, double[] yCalc, double[] background, double rwp)
	{
		X = x;
		YCalc = yCalc;
		Background = background;
		Rwp = rwp;
	}

	public double[] X { get; }
	public double[] YCalc { get; }
	public double[] Background { get; }
	public double Rwp { get; }
}

/// <summary>
/// O que o refinamento devolve: as series de intensidade, os picos, o chi^2, o script em que
/// rodou, e os erros reportados, um por entrada, ou vazio.
/// </summary>
public sealed class ProfileFitResult
{
	/// <summary>
	/// Errors holds one message per reported entry; an empty list means success, and HasErrors
	/// reads Count, so errors must not be null.
	/// </summary>
	public ProfileFitResult(
		IReadOnlyList<ProfileFitDataset> datasets,
		IReadOnlyList<FittedPeak> peaks,
		double chi2,
		string script,
		IReadOnlyList<string> errors)
	{
		Datasets = datasets;
		Peaks = peaks;
		Chi2 = chi2;
		Script = script;
		Errors = errors;
	}

	public IReadOnlyList<ProfileFitDataset> Datasets { get; }
	public IReadOnlyList<FittedPeak> Peaks { get; }
	public double Chi2 { get; }
	public string Script { get; }
	public IReadOnlyList<string> Errors { get; }
	public bool HasErrors => Errors.Count > 0;

	/// <summary>
	/// Os picos refinados com suas incertezas. Vazio quando o ajuste nao trouxe picos.
	/// </summary>
	public IReadOnlyList<FittedReflection> Reflections { get; init; } = Array.Empty<FittedReflection>();

	/// <summary>
	/// Quantos passos o refinamento rodou antes de parar.
	/// </summary>
	public int RefinementSteps { get; init; }
}

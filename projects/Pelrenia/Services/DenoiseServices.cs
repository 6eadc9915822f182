using BaseLibrary.Math;

namespace Pelrenia.Services;

public static class DenoiseServices
{
	public static double[] WaveletDenoise(double[] intensities,
										  WaveletFamily family = WaveletFamily.Daubechies,
										  int order = 5,
										  int levels = 3,
										  ThresholdMode mode = ThresholdMode.Soft,
										  bool perLevelNoise = false)
	{
		ArgumentNullException.ThrowIfNull(intensities);
		int n = intensities.Length;
		// Fewer than 2 points returns a copy, so the result never shares the input array.
		if (n < 2)
			return (double[])intensities.Clone();
		//  Wavelet padrão da biblioteca
		double[] h = NumericMethods.GetWaveletScalingFilter(family, order), g = NumericMethods.WaveletDetailFilter(h);
		//  Precisamos de pelo menos 1 nível de decomposição.
		int maxLvl = NumericMethods.MaxWaveletLevels(n);
		// The lower clamp runs last, so levels ends up at least 1 even if MaxWaveletLevels returns
		// less than 1.
		if (levels > maxLvl)
			levels = maxLvl;
		if (levels < 1)
			levels = 1;
		//  Padding do PADRÃO (antes da transformada). A decomposição exige
		//  comprimento múltiplo de 2^levels; se não for, estendemos a intensidade
		//  EXISTENTE — não introduzimos contagens sintéticas como o elemento final
		//  em direção a zero. Reflexão (o último ponto é rebatido) preserva a
		//  continuidade da borda, para que o pico de contorno na borda direita não
		//  seja artificialmente atenuado. O padding é invertido logo em seguida.
		int mult = 1 << levels;
		int rem = n % mult;
		// The outer % mult makes pad 0, not mult, when n is already a multiple. For example, n =
		// 1001 with levels = 3 gives mult = 8, rem = 1 and pad = 7, so 1008 points are
		// transformed.
		int pad = (mult - rem) % mult;
		double[] work = pad == 0 ? intensities : ReflectPad(intensities, pad);
		double[][] decomp = NumericMethods.WaveletDecompose(work, h, g, levels);
		// This estimate is taken before the loop below thresholds the coefficients in place, so it
		// sees the raw detail values.
		double globalSigma = NumericMethods.EstimateNoiseStandardDeviation(decomp[levels]);
		//  Soft/hard-threshold cada nível de detalhe (1..levels). O limiar
		//  universal usa o comprimento bruto do padrão, na escala do sinal original.
		for (int l = 1; l <= levels; l++)
		{
			// This thresholds decomp's own arrays, so the reconstruction below uses the
			// thresholded values.
			double[] detail = decomp[l];
			double sigma = perLevelNoise ? NumericMethods.EstimateNoiseStandardDeviation(detail) : globalSigma,
				   threshold = NumericMethods.UniversalThreshold(sigma, n);
			if (mode == ThresholdMode.Soft)
			{
				for (int i = 0; i < detail.Length; i++)
					detail[i] = NumericMethods.SoftThreshold(detail[i], threshold);
			}
			else
			{
				for (int i = 0; i < detail.Length; i++)
					detail[i] = NumericMethods.HardThreshold(detail[i], threshold);
			}
		}
		double[] recon = NumericMethods.WaveletReconstruct(decomp, h, g);
		if (pad == 0)
			return recon;
		//  Remove o padding, restaurando o comprimento original.
		double[] result = new double[n];
		// Padding was appended on the right, so keeping the first n values removes it.
		Array.Copy(recon, result, n);
		return result;
	}

	/// <summary>Estende <paramref name="signal"/> com <paramref name="pad"/> pontos por reflexão do final (o último valor é rebatido), preservando a
	/// continuidade na borda de todo o padrão.</summary>
	private static double[] ReflectPad(double[] signal, int pad)
	{
		int n = signal.Length;
		double[] extended = new double[n + pad];
		Array.Copy(signal, extended, n);
		for (int i = 0; i < pad; i++)
		{
			// The last point is not repeated. For example, n = 5 and pad = 3 appends s3, s2, s1.
			// If pad exceeds n − 1, src is clamped to 0 and the first value repeats.
			int src = n - 2 - i;
			if (src < 0)
				src = 0;
			extended[n + i] = signal[src];
		}
		return extended;
	}

	/// <summary>Faixa default de log10(λ) para o caminho com busca automática de λ: de 0.1 a 1e9.</summary>
	private const double DefaultLogLambdaMin = -1.0;
	/// <summary>Faixa default de log10(λ) para o caminho com busca automática de λ: de 0.1 a 1e9.</summary>
	private const double DefaultLogLambdaMax = 9.0;

	/// <summary>Número de pontos da grade de busca de λ no caminho com busca automática.</summary>
	private const int DefaultLambdaGridSize = 40;
	/// <summary>Filtro de Savitzky−Golay (média móvel ponderada pelo ajuste polinomial): a janela e a ordem precisam
	/// ser ajustadas ao padrão de resolução do difratograma.</summary>
	public static double[] SavitzkyGolayDenoise(double[] intensities, int windowLength = 9, int polynomialOrder = 2)
	{
		ArgumentNullException.ThrowIfNull(intensities);
		int n = intensities.Length;
		if (n < 3)
			return (double[])intensities.Clone();
		if (windowLength < 3)
			windowLength = 3;
		//  Força o comprimento da janela a ser ímpar (exigência do filtro).
		if ((windowLength & 1) == 0)
			windowLength++;
		if (windowLength > n)
			windowLength = n % 2 == 1 ? n : n - 1;
		//  Ordem do polinômio deve ser menor que o comprimento da janela.
		if (polynomialOrder < 0)
			polynomialOrder = 0;
		// The order is clamped after the window, so it is checked against the final window length.
		if (polynomialOrder >= windowLength)
			polynomialOrder = windowLength - 1;
		return NumericMethods.SavitzkyGolaySmooth(intensities, windowLength, polynomialOrder);
	}

	/// <summary>Suavização Tikhonov−Poisson com λ fixo.</summary>
	public static double[] PenalizedLikelihoodDenoise(double[] counts,
													   double lambda,
													   int order = 2,
													   int maxIterations = 20,
													   double tolerance = 1e-6)
	{
		ArgumentNullException.ThrowIfNull(counts);
		// A negative λ throws even for inputs short enough to be returned unchanged. λ = 0 is
		// accepted.
		if (lambda < 0)
			throw new ArgumentOutOfRangeException(nameof(lambda), "A penalidade λ deve ser não negativa.");
		if (counts.Length < 3)
			return (double[])counts.Clone();
		return SmoothPoisson(counts, lambda, order, maxIterations, tolerance);
	}

	/// <summary>Suavização Tikhonov−Poisson com λ escolhido automaticamente por AIC+EDF, sobre uma grade log‑espaçada. Devolve o λ selecionado em
	/// <paramref name="lambda"/>.</summary>
	public static double[] PenalizedLikelihoodDenoise(double[] counts,
													   out double lambda,
													   int order = 2,
													   int maxIterations = 15,
													   double tolerance = 1e-5)
	{
		ArgumentNullException.ThrowIfNull(counts);
		int n = counts.Length;
		if (n < 3)
		{
			// Short input reports λ = 0, which is not a grid value.
			lambda = 0;
			return (double[])counts.Clone();
		}
		//  Banda da matriz de penalidade K = D_order' * D_order, guardada DIRETAMENTE na forma banda pela
		//  NumericMethods.DifferencePenaltyBand; a EDF tr[(M + λK)^(−1) M] é recuperada por inversão banda
		//  seletiva de A = M + λK: tr[A^(−1) M] = Σ_i μ̂_i · (A^(−1))_ii.
		var (pDiag, pSup) = NumericMethods.DifferencePenaltyBand(n, order);
		const int gridSize = DefaultLambdaGridSize;
		double best = double.MaxValue, bestLambda = 1.0;
		double[] bestMu = null!;
		for (int k = 0; k < gridSize; k++)
		{
			// k = 0 gives 10^−1 and k = 39 gives 10^9, about 0.256 decades per step.
			double logLambda = DefaultLogLambdaMin + (DefaultLogLambdaMax - DefaultLogLambdaMin) * k / (gridSize - 1), lam = System.Math.Pow(10.0, logLambda);
			double[] mu = SmoothPoisson(counts, lam, order, maxIterations, tolerance);
			double deviance = NumericMethods.PoissonDeviance(counts, mu), edf = SmootherEffectiveDimension(mu,
																											lam,
																											pDiag,
																											pSup);
			double aic = deviance + 2.0 * edf;
			// Strict comparison keeps the smallest λ when AIC values tie.
			if (aic < best)
			{
				best = aic;
				bestLambda = lam;
				bestMu = mu;
			}
		}
		lambda = bestLambda;
		// bestMu stays null only if no AIC beats double.MaxValue, for example when all are NaN.
		// Then the fallback λ = 1.0 is refitted.
		return bestMu ?? SmoothPoisson(counts, bestLambda, order, maxIterations, tolerance);
	}

	/// <summary>EDF do suavizador Tikhonov−Poisson: tr[(M + λK)^(−1) M], calculado sem formar a inversa densa.</summary>
	private static double SmootherEffectiveDimension(double[] mu, double lambda, double[] pDiag, double[][] pSup)
	{
		int n = mu.Length;
		//  A = M + λK: mesma banda de K, com λK pré-multiplicado por λ a partir de pDiag/pSup.
		double[] diag = new double[n];
		for (int i = 0; i < n; i++)
			diag[i] = mu[i] + lambda * pDiag[i];
		// λ is applied to copies, so the shared pSup arrays stay unscaled for later grid points.
		double[][] sup = new double[pSup.Length][];
		for (int j = 0; j < pSup.Length; j++)
		{
			var row = pSup[j];
			var scaled = new double[row.Length];
			for (int t = 0; t < row.Length; t++)
				scaled[t] = lambda * row[t];
			sup[j] = scaled;
		}
		//  Inversão banda seletiva de A entrega o vetor diagonal de A^(−1).
		double[] invDiagonalA = NumericMethods.BandedSelectedInverse(diag, sup)
												  .Item1;
		double edf = 0.0;
		for (int i = 0; i < n; i++)
			edf += invDiagonalA[i] * mu[i];
		return edf;
	}

	/// <summary>Caminho compartilhado de suavização Tikhonov−Poisson, com λ fixo.</summary>
	private static double[] SmoothPoisson(double[] y, double lambda, int order, int maxIterations, double tolerance)
	{
		int n = y.Length;
		//  Banda da matriz de penalidade K; a diagonal do sistema A = M + λK não é constante (M = μ),
		//  então é recalculada a cada iteração e o sistema é resolvido na forma banda.
		var (pDiag, pSup) = NumericMethods.DifferencePenaltyBand(n, order);
		int bw = pSup.Length;
		//  λK é constante nas iterações de Newton: pré-multiplica uma única vez.
		double[][] lambdaKsup = new double[bw][];
		for (int j = 0; j < bw; j++)
		{
			var row = pSup[j];
			var scaled = new double[row.Length];
			for (int t = 0; t < row.Length; t++)
				scaled[t] = lambda * row[t];
			lambdaKsup[j] = scaled;
		}
		//  Inicialização: η = log(y + 1); Newton convergirá de qualquer inicialização razoável.
		double[] eta = new double[n];
		for (int i = 0; i < n; i++)
			eta[i] = System.Math.Log(y[i] + 1.0);
		double[] diag = new double[n], rhs = new double[n];
		for (int iter = 0; iter < maxIterations; iter++)
		{
			//  Score e Informação de Fisher (Poisson, link log): μ_i = exp(η_i), ∂ℓ/∂η_i = y_i − μ_i ; Fisher_i = μ_i.
			//  Resolve (F + λK) η_new = score + F η_old como sistema simétrico banda.
			for (int i = 0; i < n; i++)
			{
				double evali = System.Math.Exp(eta[i]);
				diag[i] = evali + lambda * pDiag[i];
				// This is the Newton step in working form: score plus Fisher times the old η.
				rhs[i] = y[i] - evali + evali * eta[i];
			}
			var newEta = NumericMethods.SolveSymmetricBanded(diag, lambdaKsup, rhs);
			//  Critério de parada: |max(|eta_new[i] − eta_old[i]|)| < tolerance.
			double delta = 0.0;
			for (int i = 0; i < n; i++)
			{
				double d = System.Math.Abs(newEta[i] - eta[i]);
				if (d > delta)
					delta = d;
			}
			// η is replaced before the test, so the last solve is kept. With maxIterations ≤ 0 the
			// loop never runs and μ = y + 1.
			eta = newEta;
			if (delta < tolerance)
				break;
		}
		//  Devolve em escala original: μ_i = exp(η_i).
		double[] mu = new double[n];
		for (int i = 0; i < n; i++)
			mu[i] = System.Math.Exp(eta[i]);
		return mu;
	}
}

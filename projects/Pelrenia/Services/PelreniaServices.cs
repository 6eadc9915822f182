using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrenia.Services;

public class PelreniaServices : IPelreniaServices
{
    private FileTools.DataTXTProcess TXTProcess = new FileTools.DataTXTProcess();

    public PelreniaServices() { }


    /// <summary>
    /// CifMethods fills the supplied list, and that list is what is returned.
    /// </summary>
    public List<CIF.DBCrystal> GetCrystalInfoFromCIF(string CIFFile)
    {
        string strXYE = BaseLibrary.FileMethods.ReadTXT(CIFFile);
        List<CIF.DBCrystal> crystals = new List<CIF.DBCrystal>();
        int counter = CIF.CifMethods.GetCrystalInfoFromCIF(strXYE, crystals).Count;
        if (crystals != null)
        {
            counter = crystals.Count;
        }

        return crystals;
    }

    /// <summary>
    /// This rescales the intensities linearly so that their minimum becomes min and their maximum
    /// becomes max, and overwrites the file in place.
    /// </summary>
    public BaseLibrary.GOSResult NormaliseXYE(string fileXYE, double min, double max, out double mult)
    {
        List<Error> errors = new List<Error>();

        string strXYE = BaseLibrary.FileMethods.ReadTXT(fileXYE);
        TXTProcess.ReadXYE(strXYE, out var x, out var y, out var e, errors);

        // mult is 1 whenever the file cannot be read or parsed.
        mult = 1;
        if (x == null || x.Length == 0 || errors.Count > 0)
        {
            return new BaseLibrary.GOSResult("Error to normalize XYE: " + fileXYE);
        }


        double desMax = max;
        double desMin = min;
        double maxY = double.MinValue;
        double minY = double.MaxValue;
        string buffer = null;


        for (int i = 0; i < y.Length; i++)
        {
            if (y[i] < minY)
            {
                minY = y[i];
            }
            if (y[i] > maxY)
            {
                maxY = y[i];
            }
        }
        // The scale factor is set before the early return, so callers receive it even when the
        // file is left unchanged. For example, with min 0, max 100 and y spanning 20 to 70, mult
        // is 2 and a value of 45 becomes 50. If every y is equal, the denominator is zero, mult is
        // infinity or NaN, and the file is refused below.
        mult = (desMax - desMin) / (maxY - minY);
        // The file is rewritten only when the range actually differs. An exact match skips the
        // write.
        if (minY == desMin && maxY == desMax)
        {
            return new BaseLibrary.GOSResult(true);
        }
        if (maxY == minY)
        {
            return new BaseLibrary.GOSResult("Error to normalize XYE: " + fileXYE);
        }
        for (int i = 0; i < y.Length; i++)
        {
            // Values are rounded to 5 decimals before they are written.
            y[i] = System.Math.Round(desMin + ((y[i] - minY) * mult), 5);
        }
        errors.Clear();
        TXTProcess.WriteXYE(ref buffer, ref x, ref y, ref e, errors);
        if (errors.Count > 0)
        {
            return new BaseLibrary.GOSResult(false);
        }
        if (!BaseLibrary.FileMethods.WriteTXT(fileXYE, ref buffer))
        {
            return new BaseLibrary.GOSResult(false);
        }
        return new BaseLibrary.GOSResult(true);
    }

    /// <summary>
    /// This shifts every x by horizontal and every y by vertical, and rewrites the file in place.
    /// The error column is written back unchanged.
    /// </summary>
    public BaseLibrary.GOSResult CorrectXYE(string fileXYE, double horizontal, double vertical)
    {
        List<Error> errors = new List<Error>();

        string strXYE = BaseLibrary.FileMethods.ReadTXT(fileXYE);
        TXTProcess.ReadXYE(strXYE, out var x, out var y, out var e, errors);

        // The message text is shared with NormaliseXYE.
        if (x == null || x.Length == 0 || errors.Count > 0)
        {
            return new BaseLibrary.GOSResult("Error to normalize XYE: " + fileXYE);
        }

        string buffer = null;
        for (int i = 0; i < y.Length; i++)
        {
            y[i] += vertical;
        }

        for (int i = 0; i < x.Length; i++)
        {
            x[i] += horizontal;
        }

        errors.Clear();
        TXTProcess.WriteXYE(ref buffer, ref x, ref y, ref e, errors);
        // Write failures return a plain false result with no message.
        if (errors.Count > 0)
        {
            return new BaseLibrary.GOSResult(false);
        }
        if (!BaseLibrary.FileMethods.WriteTXT(fileXYE, ref buffer))
        {
            return new BaseLibrary.GOSResult(false);
        }
        return new BaseLibrary.GOSResult(true);
    }

    /// <summary>
    /// Devuelve el array suavizado (misma longitud que <paramref name="y"/>) envuelto
    /// en un <see cref="BaseLibrary.GOSResult"/> con <c>Success=true</c>.
    /// </summary>
    /// <param name="y">Intensidades.</param>
    /// <param name="family">Familia de wavelet.</param>
    /// <param name="order">Orden de la wavelet.</param>
    /// <param name="levels">Niveles de descomposición.</param>
    /// <param name="mode">Estrategia de umbral.</param>
    /// <param name="perLevelNoise">true para σ por nivel.</param>
    public BaseLibrary.GOSResult DenoiseWavelet(
        double[] y, 
        BaseLibrary.Math.WaveletFamily family = BaseLibrary.Math.WaveletFamily.Daubechies,
        int order = 5, 
        int levels = 3, 
        BaseLibrary.Math.ThresholdMode mode = BaseLibrary.Math.ThresholdMode.Auto, 
        bool perLevelNoise = false)
    {
        // Only null or empty input is rejected here. Other invalid parameters surface as
        // exceptions, which are wrapped in the error result.
        if (y == null || y.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to denoise: empty or null intensity array");
        }
        try
        {
            double[] result = DenoiseServices.WaveletDenoise(y, family, order, levels, mode, perLevelNoise);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Suaviza <paramref name="y"/> vía optimizador penalized-likelihood.
    /// El array devuelto va envuelto en
    /// <see cref="BaseLibrary.GOSResult"/> con <c>Success=true</c>.
    /// </summary>
    /// <param name="y">Intensidades.</param>
    /// <param name="lambda">
    /// Peso del suavizado. <c>null</c> activa el lambda automático.
    /// </param>
    /// <param name="order">
    /// Orden de diferencia para la penalización del suavizado (por defecto 2).
    /// </param>
    public BaseLibrary.GOSResult DenoisePenalizedLikelihood(
        double[] y,
        Nullable<double> lambda = null,
        int order = 2)
    {
        if (y == null || y.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to denoise: empty or null intensity array");
        }
        try
        {
            // A given lambda and the automatic-lambda overload each pass their own fixed pair of
            // trailing arguments. The automatic overload discards the lambda it selects.
            double[] result = lambda.HasValue
                ? DenoiseServices.PenalizedLikelihoodDenoise(y, lambda.Value, order, 20, 1e-06)
                : DenoiseServices.PenalizedLikelihoodDenoise(y, out _, order, 15, 1e-05);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Suaviza <paramref name="y"/> por Savitzky–Golay.
    /// </summary>
    /// <param name="windowLength">
    /// Anchura de la ventana en puntos.
    /// </param>
    /// <param name="polynomialOrder">
    /// Grado del polinomio ajustado dentro de la ventana.
    /// </param>
    public BaseLibrary.GOSResult DenoiseSavitzkyGolay(
        double[] y,
        int windowLength = 9,
        int polynomialOrder = 2)
    {
        if (y == null || y.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to denoise: empty or null intensity array");
        }
        try
        {
            // windowLength and polynomialOrder are passed through unchecked. Any exception from
            // the service becomes an error result.
            double[] result = DenoiseServices.SavitzkyGolayDenoise(y, windowLength, polynomialOrder);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Resta el background a un patrón XRD. El resultado va
    /// envuelto en <see cref="BaseLibrary.GOSResult"/> con <c>Success=true</c>.
    /// </summary>
    /// <param name="twoTheta">Ángulos 2θ del difractograma.</param>
    /// <param name="intensity">Intensidades del difractograma.</param>
    /// <param name="options">
    /// Método y parámetros.
    /// </param>
    public BaseLibrary.GOSResult RemoveBackground(
        double[] twoTheta,
        double[] intensity,
        BackgroundOptions options)
    {
        // The two arrays are not checked against each other's length here.
        if (twoTheta == null || twoTheta.Length == 0 ||
            intensity == null || intensity.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to remove background: empty or null arrays");
        }
        try
        {
            BackgroundResult result = BackgroundServices.RemoveBackground(twoTheta, intensity, options);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Elimina la componente Kα2 del XRD usando el algoritmo
    /// de Rachinger con las líneas dadas.
    /// </summary>
    /// <param name="x">Posiciones angulares (2θ o energía).</param>
    /// <param name="y">Intensidades.</param>
    /// <param name="lambda1">λ₁ (Kα1).</param>
    /// <param name="lambda2">λ₂ (Kα2).</param>
    /// <param name="intensityRatio">Ratio I(Kα2)/I(Kα1).</param>
    public BaseLibrary.GOSResult StripKAlpha2Rachinger(
        double[] x,
        double[] y,
        double lambda1,
        double lambda2,
        double intensityRatio = 0.5)
    {
        // Only x is checked for being empty. y is passed as given.
        if (x == null || y == null || x.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to strip Kα2: empty or null arrays");
        }
        try
        {
            KStripServices.RachingerResult result =
                KStripServices.StripKAlpha2Rachinger(x, y, lambda1, lambda2, intensityRatio);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Elimina la componente Kα2 del XRD usando un ajuste polinomial
    /// adaptativo entre segmentos.
    /// </summary>
    /// <param name="x">Posiciones angulares.</param>
    /// <param name="y">Intensidades.</param>
    /// <param name="lambda1">λ₁ (Kα1).</param>
    /// <param name="lambda2">λ₂ (Kα2).</param>
    /// <param name="tau">
    /// Factor de intensidad entre líneas (I₀₂ / I₀₁).
    /// </param>
    /// <param name="degree">Grado del polinomio de ajuste.</param>
    /// <param name="segments">
    /// Número de segmentos. null lo deja al algoritmo.
    /// </param>
    /// <param name="penalty">
    /// Penalización para la partición. null lo deja al algoritmo.
    /// </param>
    public BaseLibrary.GOSResult StripKAlpha2(
        double[] x,
        double[] y,
        double lambda1,
        double lambda2,
        double tau = 0.5,
        int degree = 3,
        Nullable<int> segments = null,
        Nullable<double> penalty = null)
    {
        if (x == null || y == null || x.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to strip Kα2: empty or null arrays");
        }
        try
        {
            // The trailing 30 and 1e-05 are fixed values that this method does not expose.
            KStripServices.KAlpha2Result result = KStripServices.StripKAlpha2(
                x, y, lambda1, lambda2, tau, degree, segments, penalty, 30, 1e-05);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Detecta picos en el espacio de escala mediante cadenas crecientes.
    /// </summary>
    /// <param name="x">Posiciones angulares.</param>
    /// <param name="y">Intensidades ya denoised, fondo-sustraído y sin Kα2.</param>
    /// <param name="minScale">Escala mínima del análisis.</param>
    /// <param name="maxScale">Escala máxima.</param>
    /// <param name="scaleRatio">Ratio geométrico entre escalas consecutivas (1.18).</param>
    /// <param name="noiseSigma">
    /// σ del ruido blanco gaussiano. null → estimación automática.
    /// </param>
    /// <param name="noiseThresholdFactor">Factor τ_ns.</param>
    /// <param name="ridgeGapFactor">Factor τ_y que escala el SigmaJump adaptativo.</param>
    /// <param name="minRidgeCumulative">Tamaño mínimo del ridge acumulado.</param>
    /// <param name="zeta1">Tolerancia para escalas intermedias sin conexión directa.</param>
    /// <param name="maxScaleSkip">
    /// Cantidad de escalas consecutivas que se pueden saltar sin cerrar la cadena (0 = asíncrono estricto).
    /// </param>
    public BaseLibrary.GOSResult DetectPeaksWavelet(
        double[] x,
        double[] y,
        Nullable<double> minScale = null,
        Nullable<double> maxScale = null,
        double scaleRatio = 1.18,
        Nullable<double> noiseSigma = null,
        double noiseThresholdFactor = 1.0,
        double ridgeGapFactor = 1.5,
        Nullable<double> minRidgeCumulative = null,
        double zeta1 = 0,
        int maxScaleSkip = 0)
    {
        if (x == null || y == null || x.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to detect peaks: empty or null arrays");
        }
        try
        {
            // Null noiseSigma and minRidgeCumulative become NaN, which is what the service
            // receives when automatic estimation is wanted. minScale and maxScale stay nullable.
            WaveletPeakDetectionServices.WaveletPeakResult result = WaveletPeakDetectionServices.DetectPeaks(
                x, y,
                minScale, maxScale, scaleRatio,
                noiseSigma ?? double.NaN, noiseThresholdFactor,  
                ridgeGapFactor, minRidgeCumulative?? double.NaN,
                zeta1: zeta1,
                maxScaleSkip: maxScaleSkip);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Estima el FWHM de cada posición 2θ.
    /// </summary>
    public BaseLibrary.GOSResult EstimateFwhmAtPositions(
        double[] x,
        double[] y,
        IReadOnlyList<double> positions,
        Nullable<double> minScale = null,
        Nullable<double> maxScale = null,
        double scaleRatio = 1.18)
    {
        // positions may be empty. The result then holds one FWHM per entry of positions.
        if (x == null || y == null || positions == null || x.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to estimate FWHM: empty or null arrays");
        }
        try
        {
            double[] result = WaveletPeakDetectionServices.EstimateFwhmAtPositions(
                x, y, positions, minScale, maxScale, scaleRatio);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    /// <summary>
    /// Detecta picos a partir de las derivadas del difractograma.
    /// </summary>
    /// <param name="x">Posiciones angulares.</param>
    /// <param name="y">Intensidades del difractograma.</param>
    /// <param name="convolutePoints">
    /// Semianchura del promedio local. null deja que el algoritmo la calcule.
    /// </param>
    /// <param name="noiseSigma">
    /// Desviación estándar del ruido. null deja que el algoritmo la estime.
    /// </param>
    /// <param name="noiseFactor">Factor de ruido para aceptar un pico.</param>
    /// <param name="detectOverlaps">
    /// true incluye solapamientos resueltos como subpicos.
    /// </param>
    /// <param name="overlapMergeFactor">
    /// Escala de la prueba de mínimo del overlap (por defecto 0.5).
    /// </param>
    public BaseLibrary.GOSResult DetectPeaksDerivative(
        double[] x,
        double[] y,
        Nullable<int> convolutePoints = null,
        Nullable<double> noiseSigma = null,
        double noiseFactor = 4.0,
        bool detectOverlaps = true,
        double overlapMergeFactor = 0.5)
    {
        if (x == null || y == null || x.Length == 0)
        {
            return new BaseLibrary.GOSResult("Error to detect peaks: empty or null arrays");
        }
        try
        {
            // The trailing 3, 3 are positional after named arguments. This compiles only because
            // every named argument sits in its own parameter position, so reordering the named
            // arguments breaks the call.
            DerivativePeakDetectionServices.DerivativePeakResult result = DerivativePeakDetectionServices.DetectPeaks(
                x, y,
                convolutePoints: convolutePoints,
                noiseSigma: noiseSigma ?? double.NaN,
                noiseFactor: noiseFactor,
                detectOverlaps: detectOverlaps,
                overlapMergeFactor: overlapMergeFactor,
                3, 3);
            return new BaseLibrary.GOSResult(true, null, null, 0, result);
        }
        catch (Exception ex)
        {
            return new BaseLibrary.GOSResult(ex);
        }
    }

    public void StripExtraRadiationLines(double[] x, double[] y, double[][] lines, Func<double, double> background)
    {
        // Each entry of lines must be a pair: [0] is the line position and [1] is its relative
        // intensity. Any other length aborts the method before y is touched.
        if (lines.Any(x => x.Length != 2))
        {
            throw new IndexOutOfRangeException(nameof(lines));
        }

        // The strongest line (largest [1]) is the reference. Every other line is stripped relative
        // to it, and it is later matched by reference, not by value.
        double[]? main = lines.MaxBy(enty => enty[1]);
        // The default background is the constant minimum of y. It is captured here, before any
        // subtraction changes y.
        if (background == null)
        {
            double yMin = y.Min();
            background = x => yMin;
        }

        // MaxBy returns null only when lines is empty, so an empty array leaves y unchanged.
        if (main == null)
        {
            return;
        }

        for (int k = 0; k < lines.Length; k++)
        {
            if (lines[k] == main)
            {
                continue;
            }
            // A line at a larger position than the main line is scanned from the low end of x.
            // Points whose mapped position falls below x[0] cannot be interpolated, so they are
            // deferred to the loop after this one.
            if (lines[k][0] > main[0])
            {
                int index = 0;
                int indexB = -1;
                for (int i = 0; i < x.Length; i++)
                {
                    // This maps x[i] through the ratio of the two line positions to the point
                    // whose main-line signal appears at x[i] for line k.
                    double lambda = Pelrenia.Math.DiffractionMethods.GetEquivalentXRadiationLine(x[i], main[0], lines[k][0]);

                    if (lambda < x[0])
                    {
                        // indexB keeps the last such out-of-range point. The fallback loop below
                        // corrects every point from 0 to indexB.
                        indexB = i;
                        continue;
                    }

                    BaseLibrary.Math.NumericMethods.GetIndexX(ref x, ref lambda, ref index);
                    // The interpolation reads index + 1, so the scan stops once the mapped point
                    // reaches the last sample.
                    if (index >= x.Length - 1)
                        break;
                    double iLambda = BaseLibrary.Math.NumericMethods.Interpolation(ref x[index], ref y[index], ref x[index + 1], ref y[index + 1], ref lambda);
                    // The interpolated main-line signal above background is scaled by the
                    // intensity ratio and subtracted, and the background is added back. For
                    // example, with a ratio of 0.5, iLambda 100 and a background of 10, y[i] drops
                    // by (90·0.5) − 10 = 35.
                    y[i] -= ((iLambda - background(lambda)) * lines[k][1] / main[1]) - background(lambda);
                }
                // Points with no mapped sample inside x fall back to their own intensity as the
                // main-line estimate.
                for (int i = 0; i <= indexB; i++)
                {
                    y[i] -= ((y[i] - background(x[i])) * lines[k][1] / main[1] - background(x[i]));
                }
                continue;
            }

            // A line at a smaller position than the main line mirrors the branch above. It scans
            // from the high end, and points mapped beyond the last x are deferred to the loop that
            // follows.
            if (lines[k][0] < main[0])
            {
                // index starts at the end so that GetIndexX searches from the high side, matching
                // the descending scan.
                int index = x.Length - 1;
                int indexA = x.Length;
                for (int i = x.Length - 1; i > 0; i--)
                {
                    double lambda = Pelrenia.Math.DiffractionMethods.GetEquivalentXRadiationLine(x[i], main[0], lines[k][0]);

                    if (lambda > x[x.Length - 1])
                    {
                        // indexA keeps the lowest such out-of-range point. The fallback loop
                        // corrects everything from indexA to the end.
                        indexA = i;
                        continue;
                    }

                    BaseLibrary.Math.NumericMethods.GetIndexX(ref x, ref lambda, ref index);
                    // A negative index means the mapped point lies before the data, so the scan
                    // stops.
                    if (index < 0)
                        break;
                    double iLambda = BaseLibrary.Math.NumericMethods.Interpolation(ref x[index], ref y[index], ref x[index + 1], ref y[index + 1], ref lambda);
                    y[i] -= ((iLambda - background(lambda)) * lines[k][1] / main[1]) - background(lambda);
                }
                // The same fallback as above applies, using each point's own intensity.
                for (int i = x.Length - 1; i >= indexA; i--)
                {
                    y[i] -= ((y[i] - background(x[i])) * lines[k][1] / main[1]) - background(x[i]);
                }
                continue;
            }
        }
    }


}

using System;
using System.Collections.Generic;
using ReactiveUI.SourceGenerators;
using Brivirel.Models.DiffractogramProcessing;
using Brivirel.ViewModels.Base;
using SkiaSharp;

namespace Brivirel.ViewModels.DiffractogramProcessing;

/// <summary>
/// Состояние обработки дифрактограммы: исходник, сглаженный вариант, артефакт отсечки
/// Kα₂ и разделённый Kα₁.
/// </summary>
public sealed partial class DiffractogramProcessingFileViewModel : ViewModelBase
{
    /// <summary>
    /// Идентификатор файла в состоянии сессии.
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Абсолютный путь к исходному файлу.
    /// </summary>
    public string FilePath { get; }

    /// <summary>
    /// Сетка углов 2θ.
    /// </summary>
    public double[] X { get; }

    /// <summary>
    /// Интенсивность исходного сигнала.
    /// </summary>
    public double[] Y { get; }

    /// <summary>
    /// Цвет линий процесса.
    /// </summary>
    public SKColor Color { get; }

    /// <summary>
    /// Текстовое представление <see cref="Color"/> в формате <c>#RRGGBB</c>.
    /// </summary>
    public string ColorHex => $"#{Color.Red:X2}{Color.Green:X2}{Color.Blue:X2}";

    //------------------------------------- Reactive-слоты результата ---------------------------

    [Reactive] public partial double[]? DenoisedY { get; set; }
    [Reactive] public partial bool HasDenoised { get; set; }

    [Reactive] public partial double[]? KAlpha1Y { get; set; }
    [Reactive] public partial double[]? KAlpha2Y { get; set; }
    [Reactive] public partial bool HasKStripped { get; set; }

    [Reactive] public partial double[]? BackgroundY { get; set; }
    [Reactive] public partial double[]? CorrectedY { get; set; }
    [Reactive] public partial bool HasBackground { get; set; }

    /// <summary>
    /// Найденные пики.
    /// Не путать с <see cref="PeakX"/>, который включает и пики, добавленные вручную.
    /// </summary>
    [Reactive] public partial IReadOnlyList<DetectedPeak>? Peaks { get; set; }

    /// <summary>
    /// 2θ пиков (авто + добавленные вручную).
    /// </summary>
    [Reactive] public partial double[]? PeakX { get; set; }

    /// <summary>
    /// Высоты, соответствующие <see cref="PeakX"/>.
    /// </summary>
    [Reactive] public partial double[]? PeakHeights { get; set; }

    /// <summary>
    /// Фон, на котором измерялись высоты пиков.
    /// </summary>
    public double[]? PeakInputBackgroundY { get; set; }

    /// <summary>
    /// FWHM пиков в единицах 2θ; NaN если не измерено для конкретного пика (напр. при AddPeak).
    /// </summary>
    [Reactive] public partial double[]? PeakFwhm { get; set; }

    [Reactive] public partial bool HasPeaks { get; set; }

    /// <summary>
    /// Сетка 2θ для отображения результата Le Bail; null — подгонки ещё не было.
    /// </summary>
    [Reactive] public partial double[]? FitX { get; set; }

    /// <summary>
    /// Рассчитанный профиль подгонки.
    /// </summary>
    [Reactive] public partial double[]? FitYc { get; set; }

    /// <summary>
    /// Фон на сетке <see cref="FitX"/>.
    /// </summary>
    [Reactive] public partial double[]? FitBackgroundY { get; set; }

    /// <summary>
    /// 2θ-позиции пиков подгонки.
    /// </summary>
    [Reactive] public partial double[]? FitPeakX { get; set; }

    /// <summary>
    /// Интенсивности пиков подгонки в том же порядке, что и <see cref="FitPeakX"/>.
    /// </summary>
    [Reactive] public partial double[]? FitPeakI { get; set; }

    /// <summary>
    /// Отрендеренный скрипт подгонки.
    /// </summary>
    [Reactive] public partial string? FitScript { get; set; }

    /// <summary>
    /// Rwp подгонки; NaN пока не подгоняли.
    /// </summary>
    [Reactive] public partial double FitRwp { get; set; } = Double.NaN;

    /// <summary>
    /// χ² подгонки; NaN — нет данных.
    /// </summary>
    [Reactive] public partial double FitChi2 { get; set; } = Double.NaN;

    /// <summary>
    /// True после успешного Le Bail — «мы подогнали» (НЕ качество).
    /// </summary>
    [Reactive] public partial bool HasProfileFit { get; set; }

    /// <summary>
    /// Выделен ли файл для Apply (действия применяются только к выделенным файлам).
    /// </summary>
    [Reactive] public partial bool IsSelected { get; set; }

    /// <summary>
    /// The x and y arrays are stored as passed. Every result slot starts null or false, and the fit
    /// statistics start as NaN.
    /// </summary>
    public DiffractogramProcessingFileViewModel(
        string displayName,
        string filePath,
        double[] x,
        double[] y,
        SKColor color)
    {
        DisplayName = displayName;
        FilePath = filePath;
        X = x;
        Y = y;
        Color = color;
    }

    /// <summary>
    /// Удаляет пики по их индексам в массивах <see cref="PeakX"/> / <see cref="PeakHeights"/> / <see cref="PeakFwhm"/>.
    /// </summary>
    public void RemovePeaksAt(IReadOnlyList<Int32> indices)
    {
        double[]? positions = PeakX;
        double[]? heights = PeakHeights;
        // Without both arrays there is nothing to remove, and Peaks is left as it was.
        if (positions is null || heights is null)
            return;

        // Duplicate indices collapse in the set. For example, indices [1, 1, 3] on 5 peaks give
        // {1, 3}, a new length of 3, and keep old entries 0, 2 and 4.
        HashSet<Int32> removed = new HashSet<Int32>(indices);
        // Only entries present in both position and height arrays are kept, so any tail of the
        // longer array is dropped.
        Int32 total = Math.Min(positions.Length, heights.Length);
        removed.RemoveWhere(i => i < 0 || i >= total);
        Int32 newLength = total - removed.Count;
        // Clamped so a removal list longer than the peak list cannot produce a negative array
        // size.
        if (newLength < 0)
            newLength = 0;

        double[]? widths = PeakFwhm;
        double[] newPositions = new double[newLength];
        double[] newHeights = new double[newLength];
        double[] newWidths = new double[newLength];

        Int32 j = 0;
        for (Int32 i = 0; i < total; i++)
        {
            if (removed.Contains(i))
                continue;

            newPositions[j] = positions[i];
            newHeights[j] = heights[i];
            // FWHM may be absent or shorter than the positions. A missing width becomes NaN, the
            // same marker used for a hand-added peak.
            newWidths[j] = widths is not null && i < widths.Length ? widths[i] : Double.NaN;
            j++;
        }

        IReadOnlyList<DetectedPeak>? existingDetected = Peaks;
        if (existingDetected is not null)
        {
            List<DetectedPeak> kept = new List<DetectedPeak>(newLength);
            // Peaks is matched to PeakX by index, so detected entries beyond the kept range are
            // dropped.
            Int32 detectedCount = Math.Min(existingDetected.Count, total);
            for (Int32 i = 0; i < detectedCount; i++)
            {
                if (!removed.Contains(i))
                    kept.Add(existingDetected[i]);
            }

            Peaks = kept.AsReadOnly();
        }

        // New arrays are assigned instead of editing in place, so each reactive setter sees a
        // changed reference and notifies.
        PeakX = newPositions;
        PeakHeights = newHeights;
        PeakFwhm = newWidths;

        // Follows the count actually kept, so it turns false when every peak is removed.
        HasPeaks = j > 0;
    }

    /// <summary>
    /// Добавляет пик в заданную 2θ-позицию с заданной высотой. FWHM нового пика — NaN.
    /// </summary>
    public void AddPeak(double position, double height)
    {
        // With no peaks yet this builds a one-element list.
        Int32 oldLength = PeakX?.Length ?? 0;
        double[] newPositions = new double[oldLength + 1];
        double[] newHeights = new double[oldLength + 1];
        double[] newWidths = new double[oldLength + 1];

        // A hand-added peak goes only into the PeakX, PeakHeights and PeakFwhm arrays. Peaks still
        // lists detected peaks only.
        double[]? existingPositions = PeakX;
        if (existingPositions is not null)
            Array.Copy(existingPositions, newPositions, oldLength);

        double[]? existingHeights = PeakHeights;
        if (existingHeights is not null)
            Array.Copy(existingHeights, newHeights, oldLength);

        double[]? existingWidths = PeakFwhm;
        if (existingWidths is not null)
            Array.Copy(existingWidths, newWidths, Math.Min(oldLength, existingWidths.Length));

        newPositions[oldLength] = position;
        newHeights[oldLength] = height;
        // NaN marks a width that was never measured for this peak.
        newWidths[oldLength] = Double.NaN;

        PeakX = newPositions;
        PeakHeights = newHeights;
        PeakFwhm = newWidths;
        HasPeaks = true;
    }
}

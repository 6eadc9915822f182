using Brivirel.ViewModels.Tools.Diffractometer.Scene;

namespace Brivirel.ViewModels.Tools.Diffractometer.Options;

/// <summary>
/// Параметры дифрактометра, переживающие перезапуск приложения: те, что редактируются
/// из интерфейса в реальном времени и сохраняются вместе с настройками.
/// </summary>
public sealed class DiffractometerOptionsState
{
    /// <summary>
    /// Перемещение по всему пути в схеме.
    /// </summary>
    public bool LargeScaleView { get; set; }

    /// <summary>
    /// Множитель перехода от линейных размеров схемы к угловым.
    /// </summary>
    public double AngleFactor { get; set; }

    /// <summary>
    /// Условный режим коллиматоров: единый контур фокусировки для обеих ветвей
    /// или два независимых.
    /// </summary>
    public CollimatorMode CollimatorMode { get; set; }

    /// <summary>
    /// Полный угол Соллера на выходе рентгеновской трубки, градусы. Положительная величина.
    /// </summary>
    public double SollerFullSpread { get; set; }

    /// <summary>
    /// Полный угол Соллера горизонтального коллиматора, градусы. Положительная величина.
    /// </summary>
    public double PrimarySollerFullSpread { get; set; }

    /// <summary>
    /// Диаметр щели, миллиметры. Положительная величина.
    /// </summary>
    public double SlitDiameter { get; set; }

    /// <summary>
    /// Шаблон настроек рабочего пространства схемы вне расчётного окна.
    /// </summary>
    public SchematicOptions SchematicOptions { get; set; }

    /// <summary>
    /// Параметры сканирования: <see cref="Options.ScanOptions.StartDeg"/>,
    /// <see cref="Options.ScanOptions.EndDeg"/>,
    /// <see cref="Options.ScanOptions.StepDeg"/>.
    /// </summary>
    public ScanOptions ScanOptions { get; set; }

    /// <summary>
    /// Величина передней плоскости в сцене.
    /// </summary>
    public FrontMapQuantity FrontMapQuantity { get; set; }
}
